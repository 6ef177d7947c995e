namespace Mivanix.EslControl
{
    /// <summary>
    /// The security keys of BLE labels in the system table ESLKEYS (MAC, ESLKEY encrypted with the
    /// settings key, TIME of the download); BLE_Label reads them through its key resolver.
    /// </summary>
    public static class EslKeysTableHelper
    {
        public static int GetEslKeyCount()
        {
            return Convert.ToInt32(DatabaseHelper.Query("SELECT COUNT(*) FROM ESLKEYS").Rows[0][0]);
        }

        /// <summary>The label's key, or null when none is stored (or the database is closed).</summary>
        public static string GetEslKey(MAC_Address mac)
        {
            if (mac == null || !LogTableHelper.LoggingConnectionOK)
                return null;
            var rows = DatabaseHelper.Query("SELECT ESLKEY FROM ESLKEYS WHERE MAC = @p0", mac.ToString()).Rows;
            return rows.Count == 0 ? null : Convert.ToString(rows[0][0]).DecryptString().ToInsecureString();
        }

        /// <summary>Stores or replaces the label's key; false when the same key was stored already.</summary>
        public static bool StoreEslKey(MAC_Address mac, string key)
        {
            if (GetEslKey(mac) == key)
                return false;
            DatabaseHelper.ExecuteNonQuery("DELETE FROM ESLKEYS WHERE MAC = @p0", mac.ToString());
            DatabaseHelper.ExecuteNonQuery("INSERT INTO ESLKEYS (MAC, ESLKEY, TIME) VALUES (@p0, @p1, @p2)",
                mac.ToString(), key.ToSecureString().EncryptString(), DateTime.Now.ToString("s"));
            return true;
        }
    }
}
