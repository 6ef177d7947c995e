using Mivanix.EslControl;
using Newtonsoft.Json;

namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The changes since the last status the Cloud Dashboard received (api/partialstatus): the
    /// entries whose value differs from the earlier snapshot, and the client metadata.
    /// </summary>
    public class PartialStatusPushModel
    {
        public Dictionary<string, object> OverView { get; }
        public Dictionary<string, object> ExtraMetaData { get; }
        public ClientMetaData ClientMetaData { get; } = new ClientMetaData();

        public PartialStatusPushModel(Dictionary<string, object> previousOverView, Dictionary<string, object> currentOverView,
            Dictionary<string, object> previousExtraMetaData, Dictionary<string, object> currentExtraMetaData)
        {
            OverView = Changes(previousOverView, currentOverView);
            ExtraMetaData = Changes(previousExtraMetaData, currentExtraMetaData);
        }

        /// <summary>
        /// Values are compared as they are sent (JSON), so objects of equal content count as equal.
        /// </summary>
        private static Dictionary<string, object> Changes(Dictionary<string, object> previous, Dictionary<string, object> current)
        {
            return current.Where(entry => !previous.TryGetValue(entry.Key, out object before)
                    || JsonConvert.SerializeObject(before) != JsonConvert.SerializeObject(entry.Value))
                .ToDictionary(entry => entry.Key, entry => entry.Value);
        }
    }
}
