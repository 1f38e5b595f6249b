namespace VelraNo.Models;

/// <summary>
/// Provides extension methods for <see cref="string"/> type.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Ensures the first character of the string is given in <b>Upper Case</b> and the rest in lower case.<br/>
    /// <b>Example</b>: "hello World!" becomes "Hello world!".
    /// </summary>
    /// <param name="str">The input <see cref="string"/> to capitalize. A <see langword="null"/> or empty value is returned as it is.</param>
    /// <returns>A <see cref="string"/> with the first letter upper.</returns>
    public static string Capitalize(this string str)
    {
        if (string.IsNullOrEmpty(str)) return str;
        // A single-character string yields just that character in upper case, because str[1..] is
        // empty. Both case changes use the current culture.
        return char.ToUpper(str[0]) + str[1..].ToLower();
    }
}
