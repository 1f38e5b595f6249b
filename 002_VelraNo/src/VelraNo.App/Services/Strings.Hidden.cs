namespace VelraNo.Services.Entitlement
{
    // Stand-in returning a fixed placeholder for strings that the code hides (their text is not in the tree):
    // the two file-name suffixes that FileLicenseCache appends (degraded marker, temporary file).
    internal static partial class Strings
    {
        public const string F_ban_8 = "?";
        public const string F_Simple_naughty_J_e2c0a6d3db = "?";
    }
}
