/*
 * System.Text.Json converter that reads and writes DateTime as invariant-culture text in one fixed
 * pattern.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace XBRLCoreDomain.Serialization;

public class DateTimeJsonConverter : JsonConverter<DateTime>
{
    private const string format = "yyyy-MM-dd HH:mm:ss";

    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // ParseExact throws if the text differs from the pattern in any way, or if the token is
        // null.
        return DateTime.ParseExact(reader.GetString(), format, CultureInfo.InvariantCulture);
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        // No offset or fractional seconds are written, so Kind and sub-second precision are lost
        // on a round trip.
        writer.WriteStringValue(value.ToString(format, CultureInfo.InvariantCulture));
    }
}
