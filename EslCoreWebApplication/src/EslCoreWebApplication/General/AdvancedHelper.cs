namespace EslCoreWebApplication.General
{
    public static class AdvancedHelper
    {
        /// <summary>The logging settings as the logging page shows them.</summary>
        public class LogSettings
        {
            public bool HasLogSettingsEditPermission { get; set; }

            public bool LogExceptions { get; set; }

            public bool LogMessages { get; set; }

            public decimal MaxLogRecords { get; set; }

            /// <summary>Empty the label and base-station status tables at the next start.</summary>
            public bool DeleteStatusTables { get; set; }

            /// <summary>Empty the log tables at the next start.</summary>
            public bool DeleteLogTables { get; set; }
        }
    }
}
