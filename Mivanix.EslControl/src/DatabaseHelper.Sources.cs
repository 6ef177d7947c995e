using System.Data;
using System.Data.Common;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The product sources of the database wizard: testing an SQL connection, listing its tables,
    /// reading CSV files, and switching the server over to the settings in DatabaseSettings.Default.
    /// </summary>
    public static partial class DatabaseHelper
    {
        /// <summary>Opens the connection; false with the database's reason when it cannot be opened.</summary>
        public static bool SqlTestConnection(Connection connection, out string error)
        {
            error = null;
            try
            {
                using DbConnection opened = OpenConnection(connection);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>Dialects whose tables are found by schema as well as by database.</summary>
        public static bool RequiresSchema(DBaseType format)
        {
            return format == DBaseType.SQLServer || format == DBaseType.Oracle || format == DBaseType.Db2;
        }

        /// <summary>The schema tables land in when none is named: dbo on SQL Server, the user's own on Oracle and Db2.</summary>
        public static string DefaultSchema(Connection connection)
        {
            return connection.Sql.SqlFormat switch
            {
                DBaseType.SQLServer => "dbo",
                DBaseType.Oracle or DBaseType.Db2 => (connection.Sql.UserName ?? "").ToUpperInvariant(),
                _ => ""
            };
        }

        /// <summary>
        /// The tables ("Tables") or views ("Views") of the connection's database: TABLE_NAME, with
        /// TABLE_SCHEMA and TABLE_TYPE where the database tells them.
        /// </summary>
        public static DataTable GetSqlSchemaCollection(Connection connection, string collection)
        {
            bool views = string.Equals(collection, "Views", StringComparison.OrdinalIgnoreCase);
            string sql = Dialect(connection.Sql) switch
            {
                DBaseType.SQLite => "SELECT name AS TABLE_NAME, UPPER(type) AS TABLE_TYPE FROM sqlite_master WHERE type = @p0 AND name NOT LIKE 'sqlite_%' ORDER BY name",
                DBaseType.Oracle => views ? "SELECT VIEW_NAME FROM USER_VIEWS ORDER BY VIEW_NAME" : "SELECT TABLE_NAME FROM USER_TABLES ORDER BY TABLE_NAME",
                DBaseType.Generic => "SELECT TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE " +
                    (views ? "= 'VIEW'" : "<> 'VIEW'") + " ORDER BY TABLE_NAME",
                _ => "SELECT TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE " + (views ? "= 'VIEW'" : "<> 'VIEW'") + " ORDER BY TABLE_NAME"
            };
            return Query(connection, sql, views ? "view" : "table");
        }

        /// <summary>
        /// Puts DatabaseSettings.Default to work: opens the system database on its logging connection
        /// (making the missing system tables) and schedules the next product synchronisation.
        /// </summary>
        public static void ApplyConnectionSettings()
        {
            OpenSystemDatabase();
            EslDatabaseWatcher.TimeToUpdate = EslDatabaseWatcher.NextUpdateTime();
        }

        /// <summary>Reads the product table and the link table anew; false when the products could not be read.</summary>
        public static bool ReloadProductsAndLinks()
        {
            bool products = ProductTableHelper.ReloadProducts();
            LinkTableHelper.ReloadLinks(true);
            return products;
        }

        /// <summary>True when both connections reach the same database (kind, server, port, database, schema, SSH server).</summary>
        public static bool SameServer(Connection a, Connection b)
        {
            if (a?.Sql == null || b?.Sql == null)
            {
                return a?.Sql == b?.Sql;
            }
            static string Text(string s) => (s ?? "").Trim().ToLowerInvariant();
            return a.Sql.SqlConnectionFormat == b.Sql.SqlConnectionFormat && a.Sql.SqlFormat == b.Sql.SqlFormat &&
                Text(a.Sql.Host) == Text(b.Sql.Host) && a.Sql.Port == b.Sql.Port && a.Sql.InitPort == b.Sql.InitPort &&
                Text(a.Sql.Database) == Text(b.Sql.Database) && Text(a.Sql.Schema) == Text(b.Sql.Schema) &&
                a.Sql.ConnectionMethod == b.Sql.ConnectionMethod &&
                (a.Sql.ConnectionMethod == ConnectionMethod.NoSSH || Text(a.Ssh?.Host) == Text(b.Ssh?.Host) && a.Ssh?.Port == b.Ssh?.Port);
        }

        /// <summary>Deletes the key file of the current data connection when the wizard's new one no longer uses it.</summary>
        public static void RemoveOldSSHKeyFilesIfNeeded()
        {
            string old = DatabaseSettings.Default.DataConnection?.Ssh?.KeyFilePath;
            string next = DatabaseSettings.Test.DataConnection?.Ssh?.UseKeyFile == true ? DatabaseSettings.Test.DataConnection.Ssh.KeyFilePath : null;
            if (!string.IsNullOrWhiteSpace(old) && !string.Equals(old, next, StringComparison.Ordinal) && File.Exists(old))
            {
                File.Delete(old);
            }
        }

        /// <summary>
        /// Reads the start of a CSV file for a preview: the field separator (, ; tab or |, whichever the
        /// first line holds most of), whether the first line is a header (its fields are distinct, not
        /// empty and not numbers, or forceFirstRowAsHeader), and at most maxRows rows as text.
        /// </summary>
        public static DataObject LoadCsvDataTableRaw(string path, string tableName, int maxRows, bool forceFirstRowAsHeader = false)
        {
            string firstLine = File.ReadLines(path).FirstOrDefault(l => !string.IsNullOrWhiteSpace(l)) ?? "";
            char delimiter = new[] { ',', ';', '\t', '|' }.OrderByDescending(c => firstLine.Count(x => x == c)).First();
            var info = new CsvInfo { FileName = path, Delimiter = delimiter };
            List<string[]> records = ReadCsv(path, delimiter, maxRows + 1);
            string[] first = records.FirstOrDefault() ?? Array.Empty<string>();
            info.HasHeader = forceFirstRowAsHeader || first.Length > 0 && first.All(f => !string.IsNullOrWhiteSpace(f) && !decimal.TryParse(f, NumberStyles.Any, CultureInfo.InvariantCulture, out _)) &&
                first.Distinct(StringComparer.OrdinalIgnoreCase).Count() == first.Length;
            int width = records.Count == 0 ? 0 : records.Max(r => r.Length);
            info.ParsedHeaders = Enumerable.Range(0, width).Select(i => info.HasHeader.Value && i < first.Length && !string.IsNullOrWhiteSpace(first[i]) ? first[i].Trim() : "Column" + (i + 1)).ToArray();
            info.FirstDataRow = info.HasHeader.Value ? 1 : 0;
            var table = new DataTable(tableName);
            foreach (string name in info.ParsedHeaders)
            {
                table.Columns.Add(table.Columns.Contains(name) ? name + "_" + table.Columns.Count : name, typeof(string));
            }
            foreach (string[] record in records.Skip(info.FirstDataRow).Take(maxRows))
            {
                table.Rows.Add(Enumerable.Range(0, width).Select(i => i < record.Length ? (object)record[i] : DBNull.Value).ToArray());
            }
            return new DataObject(table, info);
        }

        /// <summary>
        /// Reads a whole product CSV file: a first line equal to parsedNames is a header and skipped
        /// (requireHeader: a file without it is refused). The columns are named displayNames (else
        /// parsedNames); strictValidation refuses a line with another number of fields or an empty
        /// idColumn, otherwise missing fields stay empty. The key columns must be unique (ConstraintException).
        /// </summary>
        public static DataObject LoadCsvDataTable(string path, string tableName, char delimiter, string[] primaryKey, string[] displayNames, string[] parsedNames,
            bool requireHeader, bool strictValidation, string idColumn)
        {
            List<string[]> records = ReadCsv(path, delimiter, -1);
            string[] names = displayNames != null && displayNames.Length > 0 ? displayNames : parsedNames ?? Array.Empty<string>();
            bool header = records.Count > 0 && parsedNames != null && records[0].Length == parsedNames.Length &&
                records[0].Select(f => f.Trim()).SequenceEqual(parsedNames, StringComparer.OrdinalIgnoreCase);
            if (requireHeader && !header)
            {
                throw new FormatException("The CSV file does not start with the header line " + string.Join(delimiter, parsedNames ?? Array.Empty<string>()) + ".");
            }
            var table = new DataTable(tableName);
            foreach (string name in names)
            {
                table.Columns.Add(name, typeof(string));
            }
            int line = header ? 1 : 0;
            foreach (string[] record in records.Skip(line))
            {
                line++;
                if (strictValidation && record.Length != names.Length)
                {
                    throw new FormatException("Line " + line + " has " + record.Length + " fields instead of " + names.Length + ".");
                }
                DataRow row = table.Rows.Add(names.Select((n, i) => i < record.Length ? (object)record[i] : DBNull.Value).ToArray());
                if (strictValidation && table.Columns.Contains(idColumn) && string.IsNullOrWhiteSpace(row[idColumn] as string))
                {
                    throw new FormatException("Line " + line + " has no " + idColumn + ".");
                }
            }
            if (primaryKey != null && primaryKey.Length > 0)
            {
                table.PrimaryKey = primaryKey.Select(k => table.Columns[k] ?? throw new FormatException("The CSV file has no column " + k + ".")).ToArray();
            }
            return new DataObject(table, new CsvInfo { FileName = path, Delimiter = delimiter, HasHeader = header, FirstDataRow = header ? 1 : 0, ParsedHeaders = parsedNames });
        }

        private static List<string[]> ReadCsv(string path, char delimiter, int maxRecords)
        {
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = delimiter.ToString(), HasHeaderRecord = false, BadDataFound = null, MissingFieldFound = null, DetectColumnCountChanges = false
            };
            var records = new List<string[]>();
            using var reader = new StreamReader(path);
            using var csv = new CsvReader(reader, config);
            while ((maxRecords < 0 || records.Count < maxRecords) && csv.Read())
            {
                string[] record = csv.Parser.Record ?? Array.Empty<string>();
                if (record.Length > 1 || record.Length == 1 && !string.IsNullOrWhiteSpace(record[0]))
                {
                    records.Add(record);
                }
            }
            return records;
        }
    }
}
