/*
 * Carries one label event from a base station; any mix of the flags may be set, and consumers
 * check the combination.
 */
namespace Mivanix.EslControl
{
    /// <summary>
    /// What happened to a label: the flags tell the kind of event, data carries the reply bytes.
    /// </summary>
    public class EslEventArgs : EventArgs
    {
        public EslLabel esl { get; set; }
        public byte[] data { get; set; }
        /// <summary>
        /// Stays UNKNOWN unless the sender sets a command result.
        /// </summary>
        public EslCmdError error { get; set; } = EslCmdError.UNKNOWN;
        /// <summary>
        /// EslNetworkController treats Disassociated without Associated as the label leaving, and
        /// drops it from its label list.
        /// </summary>
        public bool Associated { get; set; }
        public bool Disassociated { get; set; }
        public bool PollReceived { get; set; }
        public bool PollTimeout { get; set; }
        public bool Reactivated { get; set; }
        public bool InputReceived { get; set; }
        public bool InfoChanged { get; set; }
        public bool CommandCompleted { get; set; }
        public bool CommandTimeout { get; set; }
        public bool ImageUpdateQueued { get; set; }
        public bool ImageUpdateVerifying { get; set; }
        public bool ImageUpdateCompleted { get; set; }
        public bool ImageUpdateFailed { get; set; }
        public bool FirmwareUpdateQueued { get; set; }
        public bool FirmwareUpdateCompleted { get; set; }
        public bool FirmwareUpdateFailed { get; set; }
    }
}
