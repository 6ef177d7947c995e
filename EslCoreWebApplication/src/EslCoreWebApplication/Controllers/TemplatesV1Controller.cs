using Asp.Versioning;
using EslCoreWebApplication.General;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// API controller for template management, including preview image generation and import.
    /// </summary>
    [Route("api/Templates")] // Backward compatibility
    [Route("api/v{version:apiVersion}/Templates")]
    [ApiController]
    [ApiVersion("1.0")]
    [FormatFilter]
    public class TemplatesV1Controller : ControllerBase
    {
        /// <summary>
        /// Shares the process-wide service instance instead of taking one through dependency
        /// injection.
        /// </summary>
        private readonly EslService MainService = Program.MainService;

        /// <summary>
        /// Returns a preview PNG image for the template associated with the given ESL MAC address or product.
        /// </summary>
        /// <param name="macAddress">The MAC address of the ESL.</param>
        /// <param name="productDescription">Optional. The product unique ID or product description. If specified, it takes priority over the MAC address and products file.</param>
        /// <param name="pageId">Optional page number for template preview (default: 1).</param>
        /// <returns>PNG image file result.</returns>
        [ApiKey(Permission.ProductDataView)]
        [HttpGet("preview/{macAddress}/{productDescription?}")]
        public IActionResult GetPreviewByMac(string macAddress, string productDescription = null, int pageId = 1)
        {
            try
            {
                // Parsing the MAC first makes a malformed address fail as 400 before any lookup is
                // done.
                MAC_Address mac = new(macAddress);

                // try stored render from image table if possible
                if (string.IsNullOrEmpty(productDescription))
                {
                    if (ImageTableHelper.GetImageFromDatabase(mac, out DataRow imageRow))
                    {
                        byte[] imageData = (byte[])imageRow["Image"];
                        // A stored row with an empty image is treated as missing, and a fresh
                        // render is produced instead.
                        if (imageData.Length > 0)
                            return File(imageData, "image/png");
                    }
                }

                // The inner catch turns a missing product into 404. Any other failure falls
                // through to the outer catch as 400.
                try
                {
                    // create the template
                    (List<EslTemplate> tmpl, object[] prodData) = CreateTemplate(macAddress, pageId, productDescription);

                    // generate preview image
                    byte[] image = Mivanix.EslControl.Template.Preview(tmpl, prodData);

                    return File(image, "image/png");
                }
                catch (KeyNotFoundException ex)
                {
                    return NotFound(ex.Message);
                }
            }
            catch (Exception ex)
            {
                return BadRequest($"Error creating preview image: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns detailed preview payload information for the template associated with the given ESL MAC address or product.
        /// </summary>
        /// <remarks>
        /// This endpoint first attempts to retrieve a pre-rendered image from the database for the specified MAC address.
        /// If no image is found, it generates a preview using the template and product data.
        /// The response includes the image bytes, MD5 hash, image ID, and LED settings if available.
        /// 
        /// Example usage:
        /// 
        /// curl -k -H "ApiKey: YOUR_API_KEY" -X GET http://localhost:8080/api/v1.0/Templates/preview-details/12-5F-F3-13-15-AE/
        /// 
        /// Response example:
        /// 
        /// {
        ///   "mac": "12-5F-F3-13-15-AE",
        ///   "md5": "7b2f0e1c9e7b6c7d8e8f1a2b3c4d5e6f",
        ///   "image": "iVBORw0KGgoAAAANSUhEUgAAAEAAAAASCAIAAADE2j73AAAACXBIWXMAAAsTAAALEwEAmpwYAAAEuklEQVRYR6"... // (base64-encoded PNG, may be large!)
        ///   "imageId": 123,
        ///   "ledSettings": {
        ///     "Brightness": 128,
        ///     "PulseCount": 1,
        ///     "PulseOnDuration": 500,
        ///     "PulseOffDuration": 200
        ///   }
        /// }
        /// 
        /// Notes:
        /// - The "image" field is a base64-encoded PNG and may be large.
        /// - "md5" and "imageId" fields may be null if not available.
        /// - "ledSettings" may be null if not available.
        /// - If no template or product data is found, a 404 error is returned.
        /// - If an image is generated on-the-fly, the "imageId" field will be null.
        /// - The response is a JSON object with the fields described above.
        /// </remarks>
        /// <param name="macAddress">The MAC address of the ESL.</param>
        /// <param name="productDescription">Optional. The product unique ID or product description. If specified, it takes priority over the MAC address and products file.</param>
        /// <param name="pageId">Optional page number for template preview (default: 1).</param>
        /// <returns>JSON object with MAC, MD5, image bytes, image ID, and LED settings.</returns>
        [ApiKey(Permission.ProductDataView)]
        [HttpGet("preview-details/{macAddress}/{productDescription?}")]
        public IActionResult GetPreviewDetails(string macAddress, string productDescription = null, int pageId = 1)
        {
            try
            {
                MAC_Address mac = new(macAddress);

                // try stored render from image table if possible
                if (string.IsNullOrEmpty(productDescription))
                {
                    // Read under the image table lock because this path reads several columns from
                    // the same row. GetPreviewByMac reads only the image and does not take the
                    // lock.
                    lock (ImageTableHelper.ImageTableLockObject)
                    {
                        if (ImageTableHelper.GetImageFromDatabase(mac, out DataRow imageRow))
                        {
                            // Copies the bytes while the lock is held, so the response does not
                            // share the array held by the row.
                            byte[] imageData = ((byte[])imageRow["Image"]).ToArray();
                            if (imageData.Length > 0)
                            {
                                // Extract MD5 and IMAGE_ID if present
                                string md5 = null;
                                int? imageId = null;
                                // MD5, IMAGE_ID and LED are optional columns. Each is checked
                                // before it is read, so a table without them still yields a
                                // result, with those fields left null.
                                if (imageRow.Table.Columns.Contains("MD5"))
                                {
                                    object md5Val = imageRow["MD5"];
                                    if (md5Val != null && md5Val != DBNull.Value)
                                        md5 = Convert.ToString(md5Val, CultureInfo.InvariantCulture);
                                }
                                if (imageRow.Table.Columns.Contains("IMAGE_ID"))
                                {
                                    object idVal = imageRow["IMAGE_ID"];
                                    if (idVal != null && idVal != DBNull.Value)
                                        imageId = Convert.ToInt32(idVal, CultureInfo.InvariantCulture);
                                }

                                var result = new PreviewDetailsDto
                                {
                                    Mac = mac.ToString(),
                                    Md5 = md5,
                                    Image = imageData,
                                    ImageId = imageId,
                                    LedSettings = imageRow.Table.Columns.Contains("LED") && imageRow["LED"] != DBNull.Value
                                        ? EslLedSettings.FromXml(imageRow["LED"].ToString())
                                        : null
                                };

                                return Ok(result);
                            }
                        }
                    }
                }

                // create the template
                (List<EslTemplate> tmpl, object[] prodData) = CreateTemplate(macAddress, pageId, productDescription);

                // generate preview image
                byte[] image = Mivanix.EslControl.Template.Preview(tmpl, prodData);

                // Generated images have no stored MD5, image ID or LED settings, so those fields
                // are left null.
                var generatedResult = new PreviewDetailsDto
                {
                    Mac = mac.ToString(),
                    Image = image
                };

                return Ok(generatedResult);
            }
            catch (KeyNotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return BadRequest($"Error generating preview details: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns only the template filename for the given ESL MAC address.
        /// </summary>
        /// <param name="macAddress">The MAC address of the ESL.</param>
        /// <param name="pageId">Optional page number (default: 1).</param>
        /// <returns>Template filename as a string.</returns>
        [ApiKey(Permission.ProductDataView)]
        [HttpGet("templatefilename/{macAddress}")]
        public IActionResult GetTemplateFilename(string macAddress, int pageId = 1)
        {
            try
            {
                (List<EslTemplate> tmpl, _) = CreateTemplate(macAddress, pageId);

                // check if template is valid
                if (tmpl == null || tmpl.Count == 0 || tmpl[0].Width == 0 || tmpl[0].Height == 0)
                    return NotFound("No valid template found for this ESL.");

                string templateFilename = tmpl.First().FileName;

                // Return only the filename as a simple string
                return Ok(templateFilename);
            }
            catch (Exception ex)
            {
                return BadRequest($"Error retrieving template filename: {ex.Message}");
            }
        }

        /// <summary>
        /// Imports templates from a provided zip file.<br />
        /// 
        /// Example usage:
        /// 
        /// curl -k -X POST http://localhost:8080/api/v1.0/Templates/uploadzip -F "zipFile=@./MyTemplates.zip"
        /// 
        /// </summary>
        /// <param name="zipFile">Zip File.</param>
        /// <returns>EslServerApiObject Result is OK if successful or ERROR: on failure.<br />
        /// Param1 is "Restart required" if restart is required for changes to take effect.</returns>
        [ApiKey(Permission.ProductDataModify)]
        [HttpPost("uploadzip")]
        [Consumes("application/zip", "multipart/form-data")]
        public async Task<EslServerApiObject> ImportTemplates(IFormFile zipFile)
        {
            // Rejects a missing or zero-length upload before anything is written to disk.
            if (zipFile == null) return new EslServerApiObject() { Result = "ERROR: No file provided." };

            if (zipFile.Length <= 0) return new EslServerApiObject() { Result = "ERROR: Empty file provided." };

            string templatesFolder;

            try
            {
                string extractDir = await UploadFile.Upload(zipFile);
                templatesFolder = extractDir;
            }
            catch (ArgumentException ex)
            {
                return new EslServerApiObject() { Result = $"ERROR: {ex.Message}" };
            }

            try
            {
                // The return value says whether a restart is needed. A non-empty errorMessage
                // marks failure whatever that value is.
                bool result = ImportExportHelper.ImportTemplates(templatesFolder, out string errorMessage);

                // Clean up: delete the extracted folder after import
                if (Directory.Exists(templatesFolder))
                {
                    Directory.Delete(templatesFolder, true);
                }

                // Returned as given; the ERROR: prefix is not added here.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    return new EslServerApiObject() { Result = errorMessage };
                }

                return new EslServerApiObject() { Result = "OK", Param1 = result ? "Restart required" : "" };
            }
            catch (Exception)
            {
                // The exception detail is not passed to the client.
                return new EslServerApiObject() { Result = $"ERROR: Zip file could not be processed. Check the logs" };
            }
        }

        /// <summary>
        /// Create template and (optionally) product data
        /// </summary>
        /// <param name="macAddress">Mac Address (optional)</param>
        /// <param name="pageId">Page Number (optional)</param>
        /// <param name="productDescription">ProductDescription/UniqueId (optional)</param>
        /// <returns>Templates and product data</returns>
        private (List<EslTemplate> templates, object[] productData) CreateTemplate(string macAddress, int pageId, string productDescription = null)
        {
            // Parsed only for the variant lookup. GetLink receives the raw string.
            MAC_Address mac = new(macAddress);

            // find corresponding ESLs
            EslLink link;
            try
            {
                List<EslLink> links = MainService.GetLink(macAddress);
                link = links?.FirstOrDefault();

                // A MAC with no stored link still gets a preview: a bare link is built from the
                // variant derived from the address. Only an unknown variant stops the request.
                if (link is null)
                {
                    EslVariant eslVariant = Mivanix.EslControl.EslNetworkController.EslVariantByAddress(mac);
                    if (eslVariant == EslVariant.UNKNOWN)
                    {
                        throw new InvalidOperationException($"No known ESL Variant found for MAC address {macAddress}.");
                    }

                    link = new EslLink(eslVariant);
                }
            }
            catch (Exception ex)
            {
                // Wraps lookup failures in a plain Exception so they reach the callers' generic
                // handler as 400, not 404.
                throw new Exception($"Error looking up ESL link(s) for MAC address {macAddress}: {ex.Message}", ex);
            }

            // find product data
            object[] prodData = [];
            try
            {
                // An explicit product description wins over the product linked to the label. When
                // both are empty, the template is rendered with no product data.
                string productKey = productDescription ?? link.UniqueId;
                if (!string.IsNullOrEmpty(productKey))
                {
                    List<DataRow> prod = ProductTableHelper.GetProductData(productKey);
                    if (prod.Count == 0)
                        throw new KeyNotFoundException($"Product with ID '{productKey}' was not found.");

                    prodData = prod.First().ItemArray;
                }
            }
            catch (Exception ex)
            {
                // Every failure in the product lookup, including a database error, becomes a
                // KeyNotFoundException, so the preview endpoints answer 404 instead of 400 for it.
                throw new KeyNotFoundException($"Error retrieving product data for product ID {productDescription ?? link.UniqueId}: {ex.Message}", ex);
            }

            List<EslTemplate> tmpl;
            try
            {
                // create the template using the file path
                string templateFilePath = Path.Combine(Mivanix.EslControl.Properties.Settings.Default.NormalizedTemplateFolder, Mivanix.EslControl.Properties.Settings.Default.DefaultTemplateFile);
                // Zero-based page index: pageId 1 maps to 0, and 0 or a negative value is clamped
                // to 0 rather than passed through. An empty product row is passed as null, so the
                // layout is parsed without product data.
                tmpl = EslImgLayout.ParseTemplateFile(
                    templateFilePath,
                    prodData.Length == 0 ? null : prodData,
                    link,
                    Math.Max(0, pageId - 1)) ?? [];

                // check if template is valid
                if (tmpl.Count == 0 || tmpl.First().Width == 0 || tmpl.First().Height == 0)
                    throw new InvalidOperationException("No valid template found for this product.");
            }
            catch (Exception ex)
            {
                throw new Exception($"Error creating image layout: {ex.Message}", ex);
            }

            return (tmpl, prodData);
        }

        /// <summary>
        /// Data Transfer Object for template preview details.
        /// </summary>
        public sealed class PreviewDetailsDto
        {
            /// <summary>
            /// MAC address of the ESL.
            /// </summary>
            public string Mac { get; set; }
            /// <summary>
            /// MD5 hash of the image, if available.
            /// </summary>
            public string Md5 { get; set; }
            /// <summary>
            /// Raw image data as a byte array.
            /// </summary>
            public byte[] Image { get; set; }
            /// <summary>
            /// Database image ID, if available.
            /// </summary>
            public int? ImageId { get; set; }
            /// <summary>
            /// LED settings for the template, if available.
            /// </summary>
            public EslLedSettings LedSettings { get; set; }
        }
    }
}
