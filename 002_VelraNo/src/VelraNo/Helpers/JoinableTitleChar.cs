namespace VelraNo.Helpers;

// Separators that join a title and its text in exported logs.
public static class JoinableTitleChar
{
    // "Key: value"
    public const string WIDE_ASCII_COLON = ": ";
}
