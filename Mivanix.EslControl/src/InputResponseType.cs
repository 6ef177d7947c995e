namespace Mivanix.EslControl
{
    /// <summary>
    /// The answer to a label's button/input event: ack or nak, an optional action and the LED
    /// colours for success and failure.
    /// </summary>
    public class InputResponseType
    {
        public byte Event { get; set; }
        public byte AckNak { get; set; }
        public uint SeqNumber { get; set; }
        public uint Control { get; set; }
        public byte? Action { get; set; }
        public EslLedColor? SuccessColor { get; set; }
        public EslLedColor? FailColor { get; set; }
    }
}
