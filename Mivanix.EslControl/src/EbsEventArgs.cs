namespace Mivanix.EslControl
{
    /// <summary>
    /// What happened to a base station; data starts with the command id the event is about.
    /// </summary>
    public class EbsEventArgs : EventArgs
    {
        public EslBaseStation ebs { get; set; }
        public byte[] data { get; set; }
        public EslCmdError error { get; set; } = EslCmdError.UNKNOWN;
        public bool Connected { get; set; }
        public bool CommandCompleted { get; set; }
        public bool CommandTimeout { get; set; }
        public bool InfoChanged { get; set; }
        public bool FatalError { get; set; }
        public bool ScheduledReset { get; set; }
    }
}
