namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// A Cloud Dashboard answer: its status, and its body as one string or, for 302 and 410, as
    /// the parts of its string array (system key, system name, message).
    /// </summary>
    public class SimpleHttpResponse
    {
        public bool IsSuccesResponse { get; set; }
        public int ResponseCode { get; set; }
        public string ContentStringOne { get; set; }
        public string ContentStringTwo { get; set; }
        public string ContentStringThree { get; set; }
    }
}
