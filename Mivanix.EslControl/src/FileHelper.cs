using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    public static class FileHelper
    {
        /// <summary>
        /// Writes lines to the file fileName (its name part only) in the temp folder under the data
        /// root, replacing one of that name; false when it cannot be written.
        /// </summary>
        public static bool TryStoreFileInTempFolder(string[] lines, string fileName, out string filePath)
        {
            filePath = null;
            try
            {
                string path = Path.Combine(Settings.GetTempPath(), Path.GetFileName(fileName));
                File.WriteAllLines(path, lines ?? Array.Empty<string>());
                filePath = path;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                EslController.LogException("Could not store " + fileName + " in the temp folder: " + ex.Message);
                return false;
            }
        }
    }
}
