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
            /// <summary>
            /// Every column is text (a JSON number as written), so each row's value is read by the
            /// taker as the others are, whatever the first row held; a value left out or null is DBNull.
            /// </summary>
            public override DataTable Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using JsonDocument document = JsonDocument.ParseValue(ref reader);
                if (document.RootElement.ValueKind != JsonValueKind.Array || document.RootElement.EnumerateArray().Any(e => e.ValueKind != JsonValueKind.Object))
                {
                    throw new JsonException("A table is an array of rows, each an object of column name and value.");
                }
                var table = new DataTable();
                foreach (JsonElement item in document.RootElement.EnumerateArray())
                {
                    List<JsonProperty> properties = item.EnumerateObject().ToList();
                    properties.Where(p => !table.Columns.Contains(p.Name)).ToList().ForEach(p => table.Columns.Add(p.Name, typeof(string)));
                    DataRow row = table.NewRow();
                    foreach (JsonProperty property in properties)
                    {
                        row[property.Name] = property.Value.ValueKind switch
                        {
                            JsonValueKind.Null => DBNull.Value,
                            JsonValueKind.String => property.Value.GetString(),
                            _ => property.Value.GetRawText(),
                        };
                    }
                    table.Rows.Add(row);
                }
                return table;
            }

            public override void Write(Utf8JsonWriter writer, DataTable value, JsonSerializerOptions options)
            {
                writer.WriteRawValue(Newtonsoft.Json.JsonConvert.SerializeObject(value));
            }
        }
    }
}
