using System.Data;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivanix.EslControl
{
    /// <summary>
    /// A table that the API sends or takes as JSON: WrappedData is an array of rows, each an
    /// object of column name and value (the DataTable form of Newtonsoft.Json).
    /// </summary>
    public class SerializableDataTable
    {
        public SerializableDataTable()
        {
        }

        public SerializableDataTable(DataTable table)
        {
            WrappedData = table;
        }

        [JsonConverter(typeof(DataTableConverter))]
        public DataTable WrappedData { get; set; }

        private sealed class DataTableConverter : JsonConverter<DataTable>
        {
            public override DataTable Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using JsonDocument document = JsonDocument.ParseValue(ref reader);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<DataTable>(document.RootElement.GetRawText());
            }

            public override void Write(Utf8JsonWriter writer, DataTable value, JsonSerializerOptions options)
            {
                writer.WriteRawValue(Newtonsoft.Json.JsonConvert.SerializeObject(value));
            }
        }
    }
}
