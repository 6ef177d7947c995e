namespace Mivanix.EslControl
{
    /// <summary>
    /// The link table (labels linked to products) on the logging connection.
    /// </summary>
    public static class LinkTableHelper
    {
        public static readonly object LinkTableLockObject = new();
        private static bool? _linkTableOK;

        /// <summary>
        /// True when the link table exists on the logging connection; checked once until
        /// ResetStagingAndTriggerCheck.
        /// </summary>
        public static bool LinkStagingAndTriggersOK
        {
            get
            {
                return _linkTableOK ??= LogTableHelper.LoggingConnectionOK &&
                    DatabaseHelper.TableExists(DatabaseSettings.Default.Settings.Tables.Link, DatabaseSettings.Default.LoggingConnection);
            }
        }

        public static void ResetStagingAndTriggerCheck()
        {
            _linkTableOK = null;
        }
    }
}
