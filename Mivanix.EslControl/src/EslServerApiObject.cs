namespace Mivanix.EslControl
{
    /// <summary>
    /// The answer of an API action: the action, the device it was for, the outcome ("OK...", or
    /// "ERROR: ...") and up to three parameters echoed back.
    /// </summary>
    public class EslServerApiObject
    {
        public string Action { get; set; }
        public string MAC { get; set; }
        public string Result { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }

        public EslServerApiObject()
        {
        }

        public EslServerApiObject(ESL_ACTION action, string mac, string result, params object[] parameters)
        {
            Action = action.ToString();
            MAC = mac;
            Result = result;
            Param1 = parameters?.ElementAtOrDefault(0)?.ToString();
            Param2 = parameters?.ElementAtOrDefault(1)?.ToString();
            Param3 = parameters?.ElementAtOrDefault(2)?.ToString();
        }
    }
}
