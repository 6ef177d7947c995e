using System.ComponentModel.DataAnnotations;

namespace Mivanix.EslControl
{
    /// <summary>
    /// A kind of database: how to connect (Sql.SqlConnectionFormat) and which SQL dialect (Sql.SqlFormat).
    /// </summary>
    public enum DBaseType
    {
        None,
        Generic,
        ODBC,
        SQLServer,
        Oracle,
        Db2,
        SQLite,
        CSV_File,
    }

    public enum ConnectionMethod
    {
        NoSSH,
        OverSSH,
    }

    /// <summary>
    /// How the product data is refreshed. NONE, SQL and IMPORT are the older names of Disabled, Sql and Sftp.
    /// </summary>
    public enum DataRefreshMethod
    {
        [Display(Name = "None (manual / CMS)")]
        Disabled,
        [Display(Name = "SQL database")]
        Sql,
        [Display(Name = "CSV file over SFTP")]
        Sftp,
        [Display(Name = "CSV file upload")]
        Csv,
        [Display(Name = "CSV file over HTTP")]
        Api,
        NONE = Disabled,
        SQL = Sql,
        IMPORT = Sftp,
    }

    [Flags]
    public enum DataOption
    {
        None = 0,
        /// <summary>Only the linked products are held in memory (no caching).</summary>
        LoadOnlyLinked = 1,
        /// <summary>Changes reach the product table through a staging table and triggers.</summary>
        PermissionStaging = 2,
    }

    /// <summary>
    /// What a reload of a read-only product source does with local changes; Disabled when the
    /// source is writeable.
    /// </summary>
    public enum OverwriteLocalChanges
    {
        Disabled,
        IfChanged,
        Never,
        Always,
    }
}
