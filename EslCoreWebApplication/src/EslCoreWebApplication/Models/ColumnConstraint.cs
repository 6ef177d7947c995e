using System.Text.Json.Serialization;

namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// A column as an editor or an API client needs it: name, type and greatest length (-1 for
    /// none); in a row editor also the row's value.
    /// </summary>
    public class ColumnConstraint
    {
        public ColumnConstraint(Type dataType, string name, int maxChars)
        {
            DataType = dataType;
            Name = name;
            MaxChars = maxChars;
        }

        public string Name { get; }

        [JsonIgnore]
        public Type DataType { get; }

        /// <summary>The name of the column's .NET type (String, Int64, Decimal, ...).</summary>
        public string TypeName => DataType?.Name;

        public int MaxChars { get; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string CurrentValue { get; set; }
    }
}
