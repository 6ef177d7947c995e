using Renci.SshNet;

namespace Mivanix.EslControl
{
    public static partial class SftpHelper
    {
        /// <summary>Why the latest product file import failed or was rejected; null when it succeeded.</summary>
        public static string LastImportError { get; internal set; }

        /// <summary>The time (UTC) the imported product file had on the server; default forces the next import.</summary>
        public static DateTime LatestDbaseDownload { get; set; }

        /// <summary>A host-key fingerprint as the server check reads it: SHA256 base64 (with or without "SHA256:") or MD5 hex (with or without colons).</summary>
        public static bool IsValidHostKeyFingerprint(string fingerprint)
        {
            string text = (fingerprint ?? "").Trim();
            if (text.StartsWith("SHA256:", StringComparison.Ordinal) || !text.Contains(':') && text.Length != 32)
            {
                string base64 = text.Replace("SHA256:", "").TrimEnd('=');
                base64 += new string('=', (4 - base64.Length % 4) % 4);
                Span<byte> bytes = stackalloc byte[64];
                return Convert.TryFromBase64String(base64, bytes, out int length) && length == 32;
            }
            string hex = text.Replace("MD5:", "").Replace(":", "");
            return hex.Length == 32 && hex.All(Uri.IsHexDigit);
        }

        /// <summary>Copies a remote file into the stream.</summary>
        public static void DownloadFile(SftpClient client, string path, Stream target)
        {
            client.DownloadFile(path, target);
        }
    }
}
