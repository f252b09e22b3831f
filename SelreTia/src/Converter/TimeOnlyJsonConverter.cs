/*
 * Reads nullable TimeOnly values from JSON in any of the listed formats and writes them back as
 * HH:mm. A null or unparseable value gives null rather than an error, and writing drops seconds,
 * so "14:30:15" comes back as "14:30" and "9.05" as "09:05".
 */
using System.Globalization;
using Newtonsoft.Json;

namespace SelreTia.Converter;

public class TimeOnlyJsonConverter : JsonConverter<TimeOnly?>
{
    /// <summary>
    /// Scanned documents write the time as "14:30", "14:30:15" or "14.30".
    /// </summary>
    private static readonly string[] Formats = ["HH:mm", "H:mm", "HH:mm:ss", "H:mm:ss", "HH.mm", "H.mm"];

    public override TimeOnly? ReadJson(JsonReader reader, Type objectType, TimeOnly? existingValue, bool hasExistingValue,
                                       JsonSerializer serializer)
    {
        if (reader.Value == null) return null;

        return TimeOnly.TryParseExact(reader.Value.ToString(), Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out TimeOnly time)
            ? time
            : null;
    }

    public override void WriteJson(JsonWriter writer, TimeOnly? value, JsonSerializer serializer)
    {
        writer.WriteValue(value?.ToString("HH:mm"));
    }
}
