namespace VelraNo.Models;

/// <summary>
/// Kind of one line of a configuration file, as ConfEditor classifies it.
/// </summary>
public enum ConfItemType
{
    Empty,
    Comment,
    SectionStart,
    SectionEnd,
    Common
}
