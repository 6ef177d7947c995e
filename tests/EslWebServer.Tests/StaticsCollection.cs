namespace EslWebServer.Tests
{
    /// <summary>
    /// Tests that start the app share its static state (settings, system database, controller):
    /// they run one after another.
    /// </summary>
    [CollectionDefinition("Statics")]
    public class StaticsCollection
    {
    }
}
