using System.Text.RegularExpressions;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Conditions as stored text: terms joined by " AND " (all must hold) or " OR " (any), each
    /// "%FIELD%=value" or "%FIELD%&lt;&gt;value", followed by " @Ns" when it must hold for N seconds
    /// (e.g. "%BUTTON%=1 @3s AND %MAC%&lt;&gt;%UNLINKED%"). The pages post a condition as rows
    /// { field, operator, value, seconds }.
    /// </summary>
    public static class Condition
    {
        /// <summary>The comparisons of a term; a selection's condition is an index in here.</summary>
        public static readonly string[] Operators = { "=", "<>" };

        private static readonly Regex Joiner = new(" (AND|OR) ");
        private static readonly Regex Hold = new(@" @(\d+)s$");
        private static readonly Regex Field = new(@"^[^%\s]+$");
        private static readonly Regex Term = new(@"^%(?<field>[^%\s]+)%(?<op><>|=)(?<value>.*?)(?: @(?<seconds>\d{1,9})s)?$", RegexOptions.Singleline);

        /// <summary>
        /// The fields a template condition can test and a template draw: those of a calendar-linked
        /// label (its link id, the calendar, its current event and the next one), or the product table's.
        /// </summary>
        public static List<string> GetColumns(bool isCalendar)
        {
            if (isCalendar)
            {
                return new List<string> { "ID", "UID", "NAME", "URL", "LASTSYNC", "SYNCERROR", "SUMMARY", "LOCATION", "START", "END",
                    "NEXT_SUMMARY", "NEXT_LOCATION", "NEXT_START", "NEXT_END" };
            }
            return TableHelper.Products?.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Checks the posted rows (rows without field and value are skipped) and returns one term per row: negative
        /// for "&lt;&gt;", held when it must hold for seconds &gt; 0. Throws ArgumentException on a bad row.
        /// </summary>
        public static List<(bool negative, string field, bool held, string value, int seconds)> ParseConditions(ICollection<string[]> rows)
        {
            var terms = new List<(bool negative, string field, bool held, string value, int seconds)>();
            foreach (string[] row in rows ?? Array.Empty<string[]>())
            {
                if (row == null || row.Where((cell, i) => i != 1 && i != 3).All(string.IsNullOrWhiteSpace))
                {
                    continue;
                }
                string field = row[0]?.Trim() ?? string.Empty;
                int op = row.Length > 1 ? Array.IndexOf(Operators, row[1]?.Trim()) : -1;
                string value = row.Length > 2 ? row[2] ?? string.Empty : string.Empty;
                string seconds = row.Length > 3 ? row[3]?.Trim() : null;
                if (!Field.IsMatch(field))
                {
                    throw new ArgumentException("Invalid condition field '" + field + "'.");
                }
                if (op < 0)
                {
                    throw new ArgumentException("Invalid operator in the condition on " + field + ".");
                }
                if (Joiner.IsMatch(value) || Hold.IsMatch(value) || value.IndexOfAny(new[] { '\r', '\n' }) >= 0)
                {
                    throw new ArgumentException("The value of the condition on " + field + " may not hold ' AND ', ' OR ', ' @Ns' or line breaks.");
                }
                int hold = 0;
                if (!string.IsNullOrEmpty(seconds) && (!int.TryParse(seconds, out hold) || hold < 0))
                {
                    throw new ArgumentException("Invalid number of seconds in the condition on " + field + ".");
                }
                terms.Add((op == 1, field, hold > 0, value, hold));
            }
            return terms;
        }

        /// <summary>
        /// The condition text of the terms, joined by OR when or is set, else by AND; empty without terms.
        /// </summary>
        public static string GetCondition(bool or, List<(bool negative, string field, bool held, string value, int seconds)> terms)
        {
            return string.Join(or ? " OR " : " AND ", terms.Select(t =>
                "%" + t.field + "%" + Operators[t.negative ? 1 : 0] + t.value + (t.held ? " @" + t.seconds + "s" : string.Empty)));
        }

        /// <summary>
        /// The rows of a condition text for the pages: logic joins the row to the previous one
        /// (0 = first row, 1 = AND, 2 = OR), condition is the index in Operators. Throws
        /// ArgumentException on a malformed term.
        /// </summary>
        public static List<(int logic, string field, int condition, string value, int seconds)> GetSelectionsList(string raw)
        {
            var rows = new List<(int logic, string field, int condition, string value, int seconds)>();
            if (string.IsNullOrWhiteSpace(raw))
            {
                return rows;
            }
            // Split keeps the captured joiners: term, joiner, term, ...
            string[] parts = Joiner.Split(raw);
            for (int i = 0; i < parts.Length; i += 2)
            {
                Match term = Term.Match(parts[i]);
                if (!term.Success)
                {
                    throw new ArgumentException("Malformed condition '" + parts[i] + "'.");
                }
                int logic = i == 0 ? 0 : parts[i - 1] == "AND" ? 1 : 2;
                int seconds = term.Groups["seconds"].Success ? int.Parse(term.Groups["seconds"].Value) : 0;
                rows.Add((logic, term.Groups["field"].Value, Array.IndexOf(Operators, term.Groups["op"].Value), term.Groups["value"].Value, seconds));
            }
            return rows;
        }
    }
}
