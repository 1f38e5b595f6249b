namespace VelraNo.Services;

/// <summary>
/// Settings that hold a runtime's default version: the names SettingViewModel.GetDefaultVersionNameByServiceName
/// gives (default_&lt;service&gt;_version).
/// </summary>
public static class SettingNameConstants
{
    public const string ProjectPhp = "default_php_version";
    public const string ProjectNodejs = "default_nodejs_version";
    public const string ProjectPython = "default_python_version";
    public const string ProjectRuby = "default_ruby_version";
    public const string ProjectJava = "default_java_version";
}
