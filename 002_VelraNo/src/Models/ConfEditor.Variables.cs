namespace VelraNo.Models;

// Literals of ConfEditor (nginx.conf-style files: `key value;`, `# comment`, `section {` … `}`).
internal static class Variables
{
    // nginx.conf -> nginx.edit.conf while the user edits it
    public const string EDIT_CONF_FILE_CHAR = ".edit";
    public const string CONF_NO_VALUE = "";

    public const string INI_LINE_END = ";";
    public const string NOTE_CHAR = "#";
    public const string NGINX_SECTION_START = "{";
    public const string NGINX_SECTION_END = "}";
    public const string CONF_WRAP_CHAR1 = "'";
    public const string CONF_WRAP_CHAR3 = "\"";
    public const string CONF_SPLIT_CHAR = " ";

    // DebugLog file-path slot used as a level tag
    public const string LogLevelError = "Error";
}
