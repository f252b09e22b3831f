/*
 * Reads a JSON value as a nullable date by trying several formats, and writes it back as
 * yyyy-MM-dd.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace SelreTia.Converter;

public class DateOnlyJsonConverter : JsonConverter<DateOnly?>
{
    private static readonly string[] Formats = ["dd-MMM-yy", "yyyy-MM-dd", "dd/MM/yyyy", "dd.MM.yyyy", "dd.MM.yy"];

    public override DateOnly? ReadJson(JsonReader     reader, Type objectType, DateOnly? existingValue, bool hasExistingValue,
                                          JsonSerializer serializer)
    {
        if (reader.Value == null) return null;

        // The formats are tried with invariant month names, so "05-Mar-24" and "2024-03-05" both
        // give 5 March 2024. Text that matches none of them yields null instead of throwing.
        return !DateOnly.TryParseExact(reader.Value.ToString(), Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly date)
            ? null
            : date;
    }

    public override void WriteJson(JsonWriter writer, DateOnly? value, JsonSerializer serializer)
    {
        writer.WriteValue(value?.ToString("yyyy-MM-dd"));
    }
}
