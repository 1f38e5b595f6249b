namespace VelraNo.Utils.Constants
{
    public static class Prohibited
    {
        // empty value (no major version, no message)
        public const string None = "";
    }
}
