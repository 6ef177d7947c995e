using System.Text.Json.Serialization;
using Mivanix.EslControl.JsonConverters;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The SSH part of a connection: an SFTP server, or the tunnel to an SQL server.
    /// </summary>
    public class Ssh
    {
        public string Host { get; set; } = "";

        public int Port { get; set; } = 22;

        public string UserName { get; set; } = "";

        [JsonConverter(typeof(EncryptedStringConverter))]
        public string Password { get; set; }

        public bool UseKeyFile { get; set; }

        public string KeyFilePath { get; set; }

        [JsonConverter(typeof(EncryptedStringConverter))]
        public string KeyFilePassword { get; set; }

        public bool VerifyHostKey { get; set; }

        public string HostKeyFingerprint { get; set; }
    }
}
