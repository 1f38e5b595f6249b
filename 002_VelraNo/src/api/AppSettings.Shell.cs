namespace VelraNo.Services
{
    public partial class AppSettings
    {
        public static partial class Constant
        {
            /// <summary>The app's data root under the program folder; the app database sits in it (Library/etc).</summary>
            public const string VelraNoAppName = "Apps/VelraNo";
        }
    }
}
