namespace VelraNo;

// Names and file names the AI client config stores share.
public static partial class Constants
{
    public const string XdgConfigHomeEnvVar = "XDG_CONFIG_HOME";
    public const string XdgConfigDefaultRelative = ".config";
    public const string OpencodeDirName = "opencode";
    public const string OpencodeConfigFileName = "opencode.json";
    public const string CodeBuddyDirName = ".codebuddy";
    public const string CodeBuddyConfigFileName = "models.json";
    public const string CodeBuddyDisplayNameSuffix = " (VelraNo)";
    public const string CodeBuddySupportsToolCallKey = "supportsToolCall";
    public const string AppShortName = "VelraNo";
    public const string TempFileSuffix = ".velrano.tmp";
}
