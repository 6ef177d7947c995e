/*
 * Seeds the MQTT broker form from stored settings at construction; CurrentlyConnected and
 * LastConnectionError are left for the caller to fill.
 */
namespace EslCoreWebApplication.Models
{
    using Mivanix.EslControl.Properties;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    public class MqttBrokerModel
    {
        /// <summary>
        /// Shows as enabled only when the setting is on and a broker host is stored.
        /// </summary>
        public bool Enabled { get; set; } =
            Settings.Default.MqttEnabled && !string.IsNullOrWhiteSpace(Settings.Default.MqttBrokerHost);

        /// <summary>
        /// A blank stored host is shown as localhost.
        /// </summary>
        [DisplayName("Broker host")]
        [Required]
        public string BrokerHost { get; set; } = string.IsNullOrWhiteSpace(Settings.Default.MqttBrokerHost)
            ? "localhost"
            : Settings.Default.MqttBrokerHost;

        [DisplayName("Use TLS")]
        public bool UseTls { get; set; } = Settings.Default.MqttUseTls;

        [Range(1, 65535)]
        public int Port { get; set; } = Settings.Default.MqttBrokerPort;

        public string Username { get; set; } = Settings.Default.MqttUsername;

        /// <summary>
        /// The stored password is never copied into Password; the form only learns whether one
        /// exists, so Password stays empty unless the user types one.
        /// </summary>
        public bool PasswordConfigured { get; } = !string.IsNullOrEmpty(Settings.Default.DecryptedMqttPassword);

        public string ClientId { get; set; } = Settings.Default.MqttClientId;

        [DataType(DataType.Password)]
        public string? Password { get; set; }

        public bool CurrentlyConnected { get; set; }
        public string? LastConnectionError { get; set; }
    }
}
