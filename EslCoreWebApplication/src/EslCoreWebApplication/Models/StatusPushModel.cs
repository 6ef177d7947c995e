using Mivanix.EslControl;

namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The full status posted to the Cloud Dashboard (api/status), taken when it is made: the
    /// dashboard counts, the system's addresses and software, and the client metadata.
    /// </summary>
    public class StatusPushModel
    {
        public Dictionary<string, object> OverView { get; } = DictionaryHelper<OverViewModel>.ObjectAsDictionary(new OverViewModel());
        public Dictionary<string, object> ExtraMetaData { get; } = DictionaryHelper<ExtraMetaData>.ObjectAsDictionary(new ExtraMetaData());
        public ClientMetaData ClientMetaData { get; } = new ClientMetaData();
    }
}
