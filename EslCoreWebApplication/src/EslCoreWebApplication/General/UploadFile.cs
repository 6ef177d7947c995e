using Mivanix.EslControl.Properties;

namespace EslCoreWebApplication.General
{
    /// <summary>
    /// Stores uploaded files in the scratch folder under the data root.
    /// </summary>
    public static class UploadFile
    {
        /// <summary>
        /// Saves the file (under its own name unless one is given) and returns its path; throws
        /// ArgumentException when nothing was sent.
        /// </summary>
        public static async Task<string> Upload(IFormFile file, string fileName = null)
        {
            if (file == null || file.Length == 0)
            {
                throw new ArgumentException("No file was uploaded.");
            }
            string folder = Path.Combine(Settings.GetTempPath(), "Uploads");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, Path.GetFileName(fileName ?? file.FileName));
            await using (FileStream stream = File.Create(path))
            {
                await file.CopyToAsync(stream);
            }
            return path;
        }

        /// <summary>
        /// Saves the files into a new folder of their own and returns the folder; throws
        /// ArgumentException when nothing was sent.
        /// </summary>
        public static async Task<string> Upload(IFormFileCollection files)
        {
            if (files == null || files.Count == 0)
            {
                throw new ArgumentException("No file was uploaded.");
            }
            string folder = Path.Combine(Settings.GetTempPath(), "Uploads", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            foreach (IFormFile file in files)
            {
                await using FileStream stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName)));
                await file.CopyToAsync(stream);
            }
            return folder;
        }
    }
}
