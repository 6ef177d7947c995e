namespace Mivanix.EslControl
{
    /// <summary>
    /// The lowest and highest number of labels a base station takes on (65535: not set).
    /// </summary>
    public class EslLoadVars
    {
        public int MinLoad { get; set; }
        public int MaxLoad { get; set; }
    }
}
