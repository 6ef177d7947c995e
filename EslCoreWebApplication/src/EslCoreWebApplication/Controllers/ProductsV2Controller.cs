using Asp.Versioning;
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using System;
using System.Data;
using System.Threading.Tasks;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Provides endpoints for retrieving product information, getting column info and modifying product information
    /// </summary>
    [Route("api/v{version:apiVersion}/Products")]
    [ApiController]
    [ApiVersion("2.0")]
    [FormatFilter]
    public class ProductsV2Controller : ControllerBase
    {
        /// <summary>Handles CSV transport and product import orchestration. No CSV content or retained upload data is logged.</summary>
        private readonly ProductsCsvUploadService _productsCsvUploadService;

        /// <summary>Creates a <see cref="ProductsV2Controller"/> with the dependencies needed by the thin CSV routes.</summary>
        public ProductsV2Controller(ProductsCsvUploadService productsCsvUploadService)
        {
            // CSV parsing and import are left to the service, so each route here only checks the
            // input and passes it on.
            _productsCsvUploadService = productsCsvUploadService;
        }

        /// <summary>
        /// Takes CSV data as a string array and stores it in ESLControl. Each item is one row. Must abide to the CSV format. Fields not in the CSV will not be changed on the server.
        /// </summary>
        /// <param name="csv">CSV in string array format</param>
        /// <returns>A success or failed response</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpPost("changestrings")]
        public EslServerApiObject UploadChangeFileAsStrings([FromBody] string[] csv)
        {
            return _productsCsvUploadService.UploadChangeFile(csv);
        }

        /// <summary>
        /// Takes CSV data as a DataTable and stores it in ESLControl. Fields not in the CSV will not be changed on the server.
        /// </summary>
        /// <param name="csv">CSV in SerializableDataTable format</param>
        /// <returns>A success or failed response</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpPost("changeproducts")]
        public EslServerApiObject? UploadChangeFileAsDataTable([FromBody] SerializableDataTable csv)
        {
            // A null table and a zero-row table both fall through to the error result; the
            // null-conditional comparison is false for null.
            if (csv.WrappedData?.Rows.Count > 0)
            {
                return _productsCsvUploadService.UploadChangeFile(csv);
            }
            else
            {
                return new EslServerApiObject()
                { Result = "ERROR: Could not deserialize data. Ensure the formatting matches that of GET Products" };
            }
        }

        /// <summary>
        /// Takes a CSV file through a form-data and stores it in ESLControl. Fields not in the CSV will not be changed on the server.
        /// </summary>
        /// <param name="csv">CSV in File format</param>
        /// <returns>A success or failed response</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpPost("changefile")]
        public async Task<ActionResult<EslServerApiObject?>> UploadChangeFileAsFileAsync([FromForm] IFormFile csv)
        {
            try
            {
                // Only ArgumentException from the service becomes a 400 response. Any other
                // exception goes to the framework's error handling.
                return await _productsCsvUploadService.UploadChangeFileAsync(csv);
            }
            catch (ArgumentException ex)
            {
                return BadRequest(new EslServerApiObject() { Result = "ERROR: " + ex.Message });
            }
        }

        /// <summary>
        /// Deletes all entries in the database and inserts/replaces the new entries for each in the CSV data provided(Does not create a CSV file)
        ///  Takes CSV data as a string array and stores it in the database. Each item is one row. Must abide to the CSV format. Fields not in the CSV will not be changed on the server.
        /// </summary>
        /// <param name="csv">CSV in string array format</param>
        /// <returns>A success or failed response</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpPost("replacestrings")]
        public EslServerApiObject UploadReplaceDBaseAsStrings([FromBody] string[] csv)
        {
            // Unlike the DataTable routes, the string-array routes pass empty input straight to
            // the service without checking it.
            return _productsCsvUploadService.UploadReplacement(csv);
        }

        /// <summary>
        /// Deletes all entries in the database and inserts/replaces the new entries for each in the CSV data provided. 
        /// </summary>
        /// <param name="csv">CSV in string array format</param>
        /// <returns>A success or failed response</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpPost("replaceproducts")]
        public EslServerApiObject? UploadReplaceDBaseAsDataTable([FromBody] SerializableDataTable csv)
        {
            if (csv.WrappedData?.Rows.Count > 0)
            {
                return _productsCsvUploadService.UploadReplacement(csv);
            }
            else
            {
                return new EslServerApiObject()
                { Result = "ERROR: Could not deserialize data. Ensure the formatting matches that of GET Products" };
            }
        }

        /// <summary>
        /// Deletes all entries in the database and inserts/replaces the new entries for each in the CSV data provided. 
        /// </summary>
        /// <param name="csv">CSV in File format</param>
        /// <returns>A success or failed response</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpPost("replacefile")]
        public async Task<ActionResult<EslServerApiObject?>> UploadReplaceDBaseAsFileAsync([FromForm] IFormFile csv)
        {
            try
            {
                return await _productsCsvUploadService.UploadReplacementAsync(csv);
            }
            catch (ArgumentException ex)
            {
                return BadRequest(new EslServerApiObject() { Result = "ERROR: " + ex.Message });
            }
        }
    }
}
