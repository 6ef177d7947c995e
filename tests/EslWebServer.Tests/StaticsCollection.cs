namespace EslWebServer.Tests
{
    /// <summary>
    /// Tests that use the static settings instances or EWS_PERSISTENT_DATA_DIR run one after another.
    /// </summary>
    [CollectionDefinition("Statics")]
    public class StaticsCollection
    {
    }
}
