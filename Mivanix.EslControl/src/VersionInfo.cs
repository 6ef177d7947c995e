using System.Reflection;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Version and copyright of this library, from its assembly attributes.
    /// </summary>
    public static class VersionInfo
    {
        private static readonly Assembly Library = typeof(VersionInfo).Assembly;

        public static string AssemblyVersion
        {
            get { return Library.GetName().Version?.ToString() ?? string.Empty; }
        }

        public static string AssemblyCopyright
        {
            get { return Library.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty; }
        }
    }
}
