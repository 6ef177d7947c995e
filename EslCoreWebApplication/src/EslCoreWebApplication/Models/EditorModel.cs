using System.Data;
using System.Globalization;

namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The row editor of a table: one constraint per column with the row's value (or the column's
    /// default for a new row) and the key the row had (null for a new row).
    /// </summary>
    public class EditorModel
    {
        /// <summary>An editor for a new row.</summary>
        public EditorModel(DataColumnCollection columns, string responseAction, string responseController, string[] originalKey, string responseTablesId)
        {
            EditorConstraints = columns.Cast<DataColumn>().Select(c => Constraint(c, c.DefaultValue)).ToList();
            ResponseAction = responseAction;
            ResponseController = responseController;
            KeyValue = originalKey;
            TableId = responseTablesId;
        }

        /// <summary>An editor for an existing row.</summary>
        public EditorModel(DataRow row, string responseController, string responseAction, string[] originalKey, string responseTablesId)
            : this(row.Table.Columns, responseAction, responseController, originalKey, responseTablesId)
        {
            EditorConstraints = row.Table.Columns.Cast<DataColumn>().Select(c => Constraint(c, row[c])).ToList();
        }

        public List<ColumnConstraint> EditorConstraints { get; }

        /// <summary>Where the edited row is posted.</summary>
        public string ResponseController { get; }
        public string ResponseAction { get; }

        public string[] KeyValue { get; }
        public string TableId { get; }

        private static ColumnConstraint Constraint(DataColumn column, object value)
        {
            return new ColumnConstraint(column.DataType, column.ColumnName, column.MaxLength)
            {
                CurrentValue = value == null || value == DBNull.Value ? "" : Convert.ToString(value, CultureInfo.CurrentCulture)
            };
        }
    }
}
