namespace VelraNo.ViewModels
{
    /// <summary>Texts of a <see cref="VersionItem"/>'s display name and status.</summary>
    public static class Keys
    {
        public static readonly TextKey NotInstalled = new(string.Empty);
        public static readonly TextKey NotInstalledKey = new("Not installed");
        public static readonly TextKey SuffixOpen = new(" (");
        public static readonly TextKey SuffixClose = new(")");
        public static readonly TextKey StopIcon = new("stop");
    }

    public sealed record TextKey(string Value)
    {
        public string Get() => Value;
    }
}
