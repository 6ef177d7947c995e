/*
 * Converts a two-dimensional string array to and from JSON as an array of row arrays. Read first
 * parses the JSON into a jagged list and then copies it into a rectangular array. Write walks the
 * array row by row and emits one inner array per row.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EslCoreWebApplication.General
{
    /// <summary>
    /// JSON for two-dimensional string arrays (EBS/GetOnlineBaseStations answers one): an array
    /// of rows, [["mac", "name"], ...].
    /// </summary>
    public class StringMatrixJsonConverter : JsonConverter<string[,]>
    {
        public override string[,] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            List<string[]> rows = JsonSerializer.Deserialize<List<string[]>>(ref reader, options) ?? new List<string[]>();
            // The matrix is as wide as the longest row, so ragged input is padded:
            // [["a","b"],["c"]] gives a 2×2 matrix whose cell [1,1] stays null. An empty or null
            // array gives a 0×0 matrix.
            int columns = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            var matrix = new string[rows.Count, columns];
            for (int i = 0; i < rows.Count; i++)
            {
                for (int j = 0; j < rows[i].Length; j++)
                {
                    matrix[i, j] = rows[i][j];
                }
            }
            return matrix;
        }

        public override void Write(Utf8JsonWriter writer, string[,] value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            // Every row is written GetLength(1) cells long, so cells padded by Read come back as
            // extra entries in the shorter rows.
            for (int i = 0; i < value.GetLength(0); i++)
            {
                writer.WriteStartArray();
                for (int j = 0; j < value.GetLength(1); j++)
                {
                    writer.WriteStringValue(value[i, j]);
                }
                writer.WriteEndArray();
            }
            writer.WriteEndArray();
        }
    }
}
