/*
 * Reads a nullable DateTime from JSON given as null, a date string, a numeric string or an
 * integer, always yielding UTC or null, and writes it back as a UTC string.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivanix.EslControl.JsonConverters;

/// <summary>
/// Json DateTime to nullable DateTime converter
/// also converts unix to DateTime
/// </summary>
public sealed class FlexibleNullableDateTimeConverter : JsonConverter<DateTime?>
{
    public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        if (reader.TokenType == JsonTokenType.String)
        {
            var raw = reader.GetString();
            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }

            // A date string without an offset is taken as UTC. A string that fails here is tried
            // as a Unix number next.
            if (DateTimeOffset.TryParse(
                    raw,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                    out var parsedDateTimeOffset))
            {
                return parsedDateTimeOffset.UtcDateTime;
            }

            if (long.TryParse(
                    raw,
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out var parsedUnixFromString))
            {
                return FromUnixTime(parsedUnixFromString);
            }

            return null;
        }

        if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt64(out var unixValue))
        {
            return FromUnixTime(unixValue);
        }

        // Any other token, such as a fractional number or an object, is read to its end so that
        // the reader moves past the value, as a converter must, and the result is null.
        using var document = JsonDocument.ParseValue(ref reader);
        return null;
    }

    private static DateTime? FromUnixTime(long value)
    {
        try
        {
            // A magnitude of 12 digits or more counts as milliseconds, so 1700000000000 is read as
            // milliseconds and 1700000000 as seconds. Values outside the DateTimeOffset range give
            // null.
            return Math.Abs(value) >= 100000000000
                ? DateTimeOffset.FromUnixTimeMilliseconds(value).UtcDateTime
                : DateTimeOffset.FromUnixTimeSeconds(value).UtcDateTime;
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
    {
        // ToUniversalTime treats a value of unspecified kind as local time.
        if (value.HasValue)
            writer.WriteStringValue(value.Value.ToUniversalTime());
        else
            writer.WriteNullValue();
    }
}
