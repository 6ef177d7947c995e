/*
 * Accepts a zip upload on the CMS route, stores it with UploadFile.Upload and passes the stored
 * path to EslImageGenerator.ProcessZipFile. Every outcome comes back as an EslServerApiObject
 * whose Result is "OK" or starts with "ERROR:", not as an HTTP error status. The checks run in
 * this order: missing file, zero-length file, storage failure, then processing failure.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using Mivanix.EslControl.SharedDrawing;
using EslCoreWebApplication.General;
using System;
using System.Threading.Tasks;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Controller for CMS features
    /// </summary>
    [Microsoft.AspNetCore.Mvc.Route("api/CMS")]
    [Microsoft.AspNetCore.Mvc.Route("api/v{version:apiVersion}/CMS")]
    [Microsoft.AspNetCore.Mvc.ApiController]
    [Asp.Versioning.ApiVersion("1.0")]
    [Microsoft.AspNetCore.Mvc.FormatFilter]
    public class CMSV1Controller : ControllerBase
    {
        /// <summary>
        /// Upload zip file
        /// </summary>
        [ApiKey(Permission.Api)]
        [Microsoft.AspNetCore.Mvc.HttpPost("uploadzip")]
        [Microsoft.AspNetCore.Mvc.Consumes("application/zip", "multipart/form-data")]
        public async Task<EslServerApiObject> UploadZip(IFormFile zipFile)
        {
            if (zipFile == null)
            {
                return new EslServerApiObject() { Result = $"ERROR: No file provided."};
            }

            if (zipFile.Length <= 0)
            {
                return new EslServerApiObject() { Result = $"ERROR: Empty file provided." };
            }

            string resultPath;
            try
            {
                // Only an ArgumentException from the upload becomes an ERROR result; any other
                // exception leaves the action unhandled.
                resultPath = await UploadFile.Upload(zipFile);
            }
            catch (ArgumentException e)
            {
                return new EslServerApiObject() { Result = $"ERROR: {e.Message}" };
            }

            // Processing reads the stored copy on disk, so it runs only after the upload has
            // succeeded.
            if (EslImageGenerator.ProcessZipFile(resultPath))
                return new EslServerApiObject(){Result = "OK"};

            return new EslServerApiObject() { Result = "ERROR: Zip file could not be processed. Check the logs" };
        }
    }
}
