using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelreTia.Common.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Every line break becomes a space, so words on both sides stay apart.
    /// </summary>
    public static string RemoveLineBreaks(this string text) =>
        text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');

    public static string RemoveMultipleSpaces(this string text) =>
        Regex.Replace(text, " {2,}", " ");

    /// <summary>
    /// Cuts a language model's answer down to the JSON object in it: code fences and any text
    /// before the first '{' or after the last '}' are dropped. Without braces the trimmed text is
    /// returned.
    /// </summary>
    public static string CleanJson(this string text)
    {
        var start = text.IndexOf('{');
        var end = text.LastIndexOf('}');
        return start >= 0 && end > start ? text[start..(end + 1)] : text.Replace("```json", "").Replace("```", "").Trim();
    }

    /// <summary>
    /// Indents valid JSON for display; anything that does not parse is returned unchanged.
    /// </summary>
    public static string FormatJson(this string json)
    {
        try
        {
            return JToken.Parse(json).ToString(Formatting.Indented);
        }
        catch (JsonReaderException)
        {
            return json;
        }
    }
}
