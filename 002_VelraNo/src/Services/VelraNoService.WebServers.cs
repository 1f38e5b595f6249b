namespace VelraNo.Services
{
    // Piece of VelraNoService: the web servers' names (rows' display names; ServiceManager looks names up without case).
    public static partial class VelraNoService
    {
        public const string Nginx = "Nginx";
        public const string Caddy = "Caddy";
    }
}
