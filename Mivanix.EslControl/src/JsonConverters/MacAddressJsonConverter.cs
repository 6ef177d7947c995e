/*
 * Reads a JSON string into a MAC_Address through its string constructor and writes one back as its
 * ToString text; JSON null maps to a null reference both ways.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivanix.EslControl.JsonConverters;

/// <summary>
/// A MAC address as its hex text in JSON.
/// </summary>
public sealed class MacAddressJsonConverter : JsonConverter<MAC_Address>
{
    public override MAC_Address Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.TokenType == JsonTokenType.Null ? null : new MAC_Address(reader.GetString());
    }

    public override void Write(Utf8JsonWriter writer, MAC_Address value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value?.ToString());
    }
}
