namespace EslWebServer.Tests
{
    /// <summary>Test classes that change process-wide state (statics, environment) run one at a time.</summary>
    [CollectionDefinition("Statics")]
    public class StaticsCollection
    {
    }
}
