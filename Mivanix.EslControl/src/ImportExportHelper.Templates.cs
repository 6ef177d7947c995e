using System.IO.Compression;
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Import of templates: the template files (*.xml), the selector (selector.json), pictures and fonts.
    /// </summary>
    public static partial class ImportExportHelper
    {
        private static readonly string[] TemplateExtensions = { ".xml", ".json", ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".ttf", ".otf" };

        /// <summary>
        /// The template folder's files (templates, selector, pictures, fonts) as a zip; they are first
        /// copied into exportDirectory, which the caller removes.
        /// </summary>
        public static byte[] ExportTemplates(string exportDirectory)
        {
            Directory.CreateDirectory(exportDirectory);
            string source = Settings.Default.NormalizedTemplateFolder;
            foreach (string file in Directory.Exists(source) ? Directory.GetFiles(source) : Array.Empty<string>())
            {
                if (TemplateExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                {
                    File.Copy(file, Path.Combine(exportDirectory, Path.GetFileName(file)), true);
                }
            }
            using var memory = new MemoryStream();
            ZipFile.CreateFromDirectory(exportDirectory, memory);
            return memory.ToArray();
        }

        /// <summary>
        /// Copies the template files of a folder (or zip file, at any depth) into the template folder,
        /// overwriting files of the same name. Returns true when fonts came in (a restart makes them
        /// known); message is empty on success, else it says what was wrong and nothing is copied.
        /// </summary>
        public static bool ImportTemplates(string path, out string message)
        {
            string folder = path;
            bool extracted = File.Exists(path);
            if (extracted)
            {
                folder = Path.Combine(Settings.GetTempPath(), Path.GetRandomFileName());
                ZipFile.ExtractToDirectory(path, folder);
            }
            try
            {
                List<string> files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .Where(f => TemplateExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).ToList();
                if (!files.Any(f => Path.GetExtension(f).Equals(".xml", StringComparison.OrdinalIgnoreCase)))
                {
                    message = "ERROR: No template files found.";
                    return false;
                }
                foreach (string file in files.Where(f => Path.GetExtension(f).Equals(".xml", StringComparison.OrdinalIgnoreCase)))
                {
                    try
                    {
                        _ = new EslImgLayout(file);
                    }
                    catch (Exception ex)
                    {
                        message = "ERROR: " + Path.GetFileName(file) + " is not a valid template (" + ex.Message + ")";
                        return false;
                    }
                }
                string target = Settings.Default.NormalizedTemplateFolder;
                Directory.CreateDirectory(target);
                foreach (string file in files)
                {
                    File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
                }
                message = "";
                return files.Any(f => Path.GetExtension(f) is ".ttf" or ".otf" or ".TTF" or ".OTF");
            }
            finally
            {
                if (extracted)
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
