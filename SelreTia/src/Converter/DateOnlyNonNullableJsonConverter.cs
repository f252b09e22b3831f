/*
 * Reads and writes a plain DateOnly with the same formats as the nullable converter, and writes it
 * as yyyy-MM-dd.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace SelreTia.Converter;

public class DateOnlyNonNullableJsonConverter : JsonConverter<DateOnly>
{
    private static readonly string[] Formats = ["dd-MMM-yy", "yyyy-MM-dd", "dd/MM/yyyy", "dd.MM.yyyy", "dd.MM.yy"];

    public override DateOnly ReadJson(JsonReader reader, Type objectType, DateOnly existingValue, bool hasExistingValue,
                                      JsonSerializer serializer)
    {
        // A null token, or text that matches none of the formats, yields default(DateOnly), which
        // is 0001-01-01. WriteJson then emits that as "0001-01-01" rather than null.
        if (reader.Value == null) return default;

        return !DateOnly.TryParseExact(reader.Value.ToString(), Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly date)
            ? default(DateOnly)
            : date;
    }

    public override void WriteJson(JsonWriter writer, DateOnly value, JsonSerializer serializer)
    {
        writer.WriteValue(value.ToString("yyyy-MM-dd"));
    }
}
