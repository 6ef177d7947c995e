using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivanix.EslControl.JsonConverters;

/// <summary>
/// Keeps a secret string property in clear in memory and encrypted (SecureStringExt) in the JSON
/// file; null stays null.
/// </summary>
public sealed class EncryptedStringConverter : JsonConverter<string>
{
    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.GetString().DecryptString().ToInsecureString();
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToSecureString().EncryptString());
    }
}
