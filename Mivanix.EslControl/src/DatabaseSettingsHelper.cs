namespace Mivanix.EslControl
{
    public static class DatabaseSettingsHelper
    {
        /// <summary>
        /// Gives the database wizard a deep copy of the live settings to work on.
        /// </summary>
        public static void InitializeDatabaseSettingsTestForDbWizard()
        {
            DatabaseSettings.Test = DatabaseSettings.FromJson(Serialize.ToJson(DatabaseSettings.Default));
        }
    }
}
