using System.Xml.Serialization;

namespace Mivanix.EslControl
{
    /// <summary>
    /// What a label's button does: an event (ButtonEventAction) and a target page for each kind of
    /// press, the timeout in minutes, and how success or failure is shown.
    /// </summary>
    [Serializable]
    [XmlRoot("Button")]
    public class EslButtonSettings
    {
        public int ShortPressEvent { get; set; }
        public int ShortPage { get; set; }
        public int LongPressEvent { get; set; }
        public int LongPage { get; set; }
        public int VeryLongPressEvent { get; set; }
        public int VLongPage { get; set; }
        public int DoubleClickEvent { get; set; }
        public int DoubleClickPage { get; set; }
        public int TimeoutEvent { get; set; }
        public int TimeoutPage { get; set; }
        public int Timeout { get; set; }
        public int LongPressTime { get; set; }
        public int IndicateOkOptions { get; set; }
        public int IndicateFailOptions { get; set; }
        public bool ExecuteOnSuccess { get; set; }
        public bool ExecuteOnFailure { get; set; }

        public EslButtonSettings Clone() => (EslButtonSettings)MemberwiseClone();

        /// <summary>Empty text means no settings (null).</summary>
        public static EslButtonSettings FromXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            using var reader = new StringReader(xml);
            return (EslButtonSettings)new XmlSerializer(typeof(EslButtonSettings)).Deserialize(reader);
        }
    }
}
