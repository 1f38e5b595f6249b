namespace VelraNo.Services;

/// <summary>Service names of the runtime packages whose default version VersionSwitchService switches.</summary>
public static class PackageConstants
{
    public const string PHP = "php";
    public const string NodeJS = "nodejs";
    public const string Python = "python";
    public const string Ruby = "ruby";
    public const string Java = "java";
}
