namespace Mivanix.EslControl
{
    /// <summary>
    /// The SFTP import of product files.
    /// </summary>
    public static partial class SftpHelper
    {
        /// <summary>True when the latest imported product file was rejected.</summary>
        public static bool LastImportRejected { get; internal set; }
    }
}
