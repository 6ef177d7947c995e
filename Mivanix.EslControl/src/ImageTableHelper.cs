using System.Data;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The images sent to the labels: the system table IMAGES (MAC, Image, MD5, IMAGE_ID, LED, TIME).
    /// </summary>
    public static class ImageTableHelper
    {
        public static readonly object ImageTableLockObject = new();

        public static string[] ImagesColumns => LogTableHelper.ColumnsOf(LogTableHelper.LoggingTables.Images);

        /// <summary>The stored image row of a label; false when there is none.</summary>
        public static bool GetImageFromDatabase(MAC_Address mac, out DataRow row)
        {
            lock (ImageTableLockObject)
            {
                DataTable table = DatabaseHelper.Query("SELECT * FROM IMAGES WHERE MAC = @p0", mac.ToString());
                row = table.Rows.Count > 0 ? table.Rows[0] : null;
                return row != null;
            }
        }
    }
}
