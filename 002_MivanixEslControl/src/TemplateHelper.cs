namespace Mivanix.EslControl
{
    /// <summary>
    /// The templates: the units of the SFTP intervals (template auto-fetch, periodic backup).
    /// </summary>
    public static class TemplateHelper
    {
        public enum IntervalUnits
        {
            Minutes,
            Hours,
            Days,
        }
    }
}
