/*
 * A System.Text.Json converter for nullable DateTime. It reads JSON null or an empty string as
 * null and parses other strings with the invariant culture. It writes a value using a fixed format
 * string, and writes JSON null when there is no value.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelraNo.Converters;

public class NullableDateTimeConverter : JsonConverter<DateTime?>
{
    public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        if (reader.TokenType == JsonTokenType.String)
        {
            var dateString = reader.GetString();
            if (string.IsNullOrEmpty(dateString))
            {
                return null;
            }

            // Parse with the invariant culture, keeping the kind the string encodes.
            if (DateTime.TryParse(dateString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var date))
            {
                return date;
            }
        }

        // Reached when a string fails to parse. The exception message ends with the raw string
        // that was read.
        throw new JsonException(daa.eqy.bgF() + reader.GetString());
    }

    public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value?.ToString(daa.eqy.aej()));
    }
}
