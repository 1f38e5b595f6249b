namespace VelraNo.Models;

/// <summary>
/// One line of a config file. The defaults fit a semicolon-terminated directive with no wrap,
/// indent or separator.
/// </summary>
public class ConfItem
{
    /// <summary>
    /// 原始配置文本行
    /// </summary>
    public string RawText { get; set; }

    /// <summary>
    /// 配置KEY
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// 配置值
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// 配置类型
    /// </summary>
    public ConfItemType Type { get; set; }

    /// <summary>
    /// 包裹字符，指量左边的字符
    /// </summary>
    public string Wrap { get; set; } = "";

    /// <summary>
    /// 结尾字符
    /// </summary>
    public string EndChar { get; set; } = ";";

    /// <summary>
    /// 缩进符，指量左边的字符
    /// </summary>
    public string Indent { get; set; } = string.Empty;

    /// <summary>
    /// 分隔符
    /// </summary>
    public string SplitChar { get; set; } = string.Empty;
}
