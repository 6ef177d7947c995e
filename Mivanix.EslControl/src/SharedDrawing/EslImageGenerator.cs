using System.IO.Compression;
using System.Security.Cryptography;
using Mivanix.EslControl.Properties;
using SkiaSharp;

namespace Mivanix.EslControl.SharedDrawing
{
    /// <summary>
    /// Label images pushed by a CMS (manual mode, no product source). The zip holds one file per label,
    /// at any depth, named by the label's address (4800000000000001.png): a picture (PNG, JPEG, BMP,
    /// GIF, WebP), drawn stretched over the label's panel, or a template file (XML, see EslImgLayout;
    /// its pictures and fonts come from the template folder) drawn for the label's panel without
    /// product data. Each image is stored in IMAGES and handed to the label when it is known on a
    /// base station.
    /// </summary>
    public static class EslImageGenerator
    {
        /// <summary>
        /// Makes and sends the images of the zip (which is removed); false, with the cause in the log,
        /// when it is no zip, holds no file or a file that is not a known label's picture or layout
        /// (then no image is sent).
        /// </summary>
        public static bool ProcessZipFile(string path)
        {
            string folder = Path.Combine(Settings.GetTempPath(), Path.GetRandomFileName());
            try
            {
                ZipFile.ExtractToDirectory(path, folder);
                var images = new List<(MAC_Address mac, byte[] png)>();
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    var mac = new MAC_Address(Path.GetFileNameWithoutExtension(file));
                    EslVariant variant = mac.IsValid && EslNetworkController.EslList.TryGetValue(mac.Int64, out EslLabel label)
                        ? label.Variant : EslNetworkController.EslVariantByAddress(mac);
                    if (variant.DisplayType == null)
                    {
                        throw new InvalidDataException(Path.GetFileName(file) + " is not named by the address of a known label.");
                    }
                    images.Add((mac, Render(file, variant)));
                }
                if (images.Count == 0)
                {
                    throw new InvalidDataException("The zip file is empty.");
                }
                images.ForEach(i => Send(i.mac, i.png));
                return true;
            }
            catch (Exception ex)
            {
                EslController.LogException("CMS zip " + Path.GetFileName(path) + " could not be processed: " + ex.Message);
                return false;
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                File.Delete(path);
            }
        }

        private static byte[] Render(string file, EslVariant variant)
        {
            if (Path.GetExtension(file).Equals(".xml", StringComparison.OrdinalIgnoreCase))
            {
                return Template.Preview(EslImgLayout.ParseTemplateFile(file, null, new EslLink(variant), 0));
            }
            using SKBitmap picture = EslImgLayout.LoadImageFromFile(file);
            using var bitmap = new SKBitmap(variant.Width, variant.Height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                canvas.DrawBitmap(picture, SKRect.Create(variant.Width, variant.Height));
            }
            using SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
        }

        private static void Send(MAC_Address mac, byte[] png)
        {
            string md5 = Convert.ToHexString(MD5.HashData(png));
            lock (ImageTableHelper.ImageTableLockObject)
            {
                DatabaseHelper.ExecuteNonQuery("DELETE FROM IMAGES WHERE MAC = @p0", mac.ToString());
                DatabaseHelper.ExecuteNonQuery("INSERT INTO IMAGES (MAC, Image, MD5, IMAGE_ID, TIME) VALUES (@p0, @p1, @p2, 1, @p3)",
                    mac.ToString(), png, md5, DateTime.Now.ToString("s"));
            }
            if (EslNetworkController.EslList.TryGetValue(mac.Int64, out EslLabel label) && (label is RfEslLabel rf && rf.BaseStation != null || label is BLE_Label)
                && label.AddImage(new EslImage { Id = 1, ImageArray = png, MD5 = md5 }) > 0)
            {
                label.StartImageUpdate();
            }
        }
    }
}
