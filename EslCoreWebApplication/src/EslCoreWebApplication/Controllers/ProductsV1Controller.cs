using Asp.Versioning;
using EslCoreWebApplication.Models;
using EslCoreWebApplication.Services;
using Ical.Net;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Provides endpoints for retrieving product information, getting column info and modifying product information
    /// </summary>
    [Route("api/Products")]
    [Route("api/v{version:apiVersion}/Products")]
    [ApiController]
    [ApiVersion("1.0")]
    [FormatFilter]
    public class ProductsV1Controller : SseControllerBase<ProductsHubMethods>
    {
        /// <summary>Maximum number of product articles accepted in one batch request.</summary>
        private const int MaxBatchSize = 500;

        /// <summary>Maximum number of matches returned for a free-text product search.</summary>
        private const int ProductSearchLimit = 20;

        /// <summary>Emits a process-wide product change timestamp.</summary>
        private readonly ChangeEpochStore _changeEpochStore;

        /// <summary>
        /// The service instance is read from the static Program.MainService once per controller
        /// instance, and is not taken from dependency injection.
        /// </summary>
        private readonly EslService MainService = Program.MainService;

        /// <summary>
        /// Creates a <see cref="ProductsV1Controller"/> with a custom hub
        /// </summary>
        /// <param name="productsHubMethods">custom hub</param>
        public ProductsV1Controller(ProductsHubMethods? productsHubMethods, ChangeEpochStore changeEpochStore) : base(productsHubMethods)
        {
            // The epoch store backs GetChangedAt, so clients can poll for the last product change
            // instead of holding an SSE connection open.
            _changeEpochStore = changeEpochStore;
        }

        /// <summary>Gets the human ESL API user behind the request, if any.</summary>
        private static string? ApiUser => ApiClientHelper.SessionUser;

        #region GET

        /// <summary>
        /// Gets the changes through Server Sent Events
        /// <br /> Android example: <see href="https://code.msdn.microsoft.com/windowsdesktop/Simple-JSON-POST-using-HttpResponseMessage-16ca1e3b"/>
        /// <br /> Javascript example: <see cref="!:https://javascript.info/server-sent-events"/>
        /// </summary>
        /// <returns></returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("sse/products-changes")]
        public async Task SubscribeToProductChanges()
        {
            // The channel name must match the key passed to GetLastUpdated in GetChangedAt, or the
            // polled timestamp and the pushed events drift apart.
            await SubscribeToSse("products-changes");
        }

        /// <summary>
        /// Returns the timestamp of the last change on the same "products-changes" channel that the
        /// SSE route streams.
        /// </summary>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("changedat")]
        public IActionResult GetChangedAt() => Ok(_changeEpochStore.GetLastUpdated("products-changes"));

        /// <summary>
        /// Get all products from loaded products onto the server as DataTable
        /// </summary>
        /// <returns>loaded products converted into a serializable DataTable</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet]
        public SerializableDataTable? GetProducts()
        {
            // Every reader and writer of the loaded table takes this lock, so the copy below never
            // sees a half-applied upload.
            lock (ProductTableHelper.DataTableLockObject)
            {
                try
                {
                    if (TableHelper.Products != null)
                    {
                        // The table is copied into the serializable envelope while the lock is
                        // still held; returning the live table would let it change
                        // mid-serialization.
                        return new SerializableDataTable(TableHelper.Products);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are traced and turned into a null body, so a client cannot tell an
                    // error apart from an empty table.
                    Trace.WriteLine($"{DateTime.Now}: {ex.Message}");
                }
                return null;
            }
        }

        /// <summary>
        /// Searches products on article and description using the same storage-backed query as the product manager.
        /// This avoids copying the whole table for product typeaheads and keeps database and CSV behaviour aligned.
        /// </summary>
        /// <param name="query">search text; at least two characters are required for meaningful matches</param>
        /// <returns>up to <see cref="ProductSearchLimit"/> matching products as a serializable DataTable, or null when nothing matches</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("search")]
        public SerializableDataTable? SearchProducts([FromQuery] string query = "")
        {
            // A null query becomes the empty string, so the storage search always gets a value;
            // the limit caps the typeahead at 20 rows.
            DataTable? result = MainService.GetProduct(query ?? string.Empty, ProductSearchLimit);
            return result == null ? null : new SerializableDataTable(result);
        }

        /// <summary>
        /// Retrieve one or more rows from the products table, filtering on the supplied article/ID string. Supports inclusive matching, wildcards (*) and NOT searching
        /// </summary>
        /// <param name="article">filter by articlenr</param>
        /// <param name="limit">Amount of products to fetch at most</param>
        /// <returns>matching rows serialized into a serializable DataTable if at least one row is found, otherwise null</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("{article}")]
        public SerializableDataTable? GetProduct(string article, [FromQuery] int? limit = null)
        {
            // A missing limit is passed on as -1, which this call uses to mean no limit;
            // GetProductInfo passes -1 in the same way.
            DataTable? result = MainService.GetProduct(article, limit ?? -1);
            return result == null ? null : new SerializableDataTable(result);
        }

        /// <summary>
        /// Gets a specific field of a single product
        /// </summary>
        /// <param name="article">filter by articlenr</param>
        /// <param name="field">product field to get value of</param>
        /// <returns>product field value as string, or null if product does not exist</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("{article}/{field}")]
        public string? GetProductInfo(string article, string field)
        {
            var result = MainService.GetProduct(article, -1);
            // The value starts as empty rather than null, so a found product whose field cannot be
            // resolved gives "" while a missing product gives null.
            string? value = "";
            // Only the first matching row is read, even if the article filter matches several
            // products.
            if (result is { Rows.Count: > 0 })
            {
                try
                {
                    // try get value by field/column name
                    value = result.Rows[0][field]?.ToString();
                }
                catch
                {
                    // If the name lookup throws, the field is tried as a column index. For
                    // example, "2" on a 5-column table reads the third column. A negative index
                    // fails the bounds check and throws out of the method.
                    if (int.TryParse(field, out int column) && column < result.Columns.Count)
                    {
                        // try get value by index
                        value = result.Rows[0][column]?.ToString();
                    }
                }
                return value;
            }
            return null;
        }

        /// <summary>
        /// Gets the description field of a single product
        /// </summary>
        /// <param name="article">filter by articlenr</param>
        /// <returns>products description, or null if product does not exist</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("getdescription/{article}")]
        public string? GetProductDescription(string article)
        {
            // The column name comes from the database settings, so it follows whatever column is
            // set up as the description.
            var field = DatabaseSettings.Default.Settings.Data.Columns.Description;
            return GetProductInfo(article, field);
        }

        /// <summary>
        /// Gets the ID field of a single product
        /// </summary>
        /// <param name="article">filter by articlenr</param>
        /// <returns>products id, or null if product does not exist</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("getid/{article}")]
        public string? GetProductId(string article)
        {
            var field = DatabaseSettings.Default.Settings.Data.Columns.Id;
            return GetProductInfo(article, field);
        }

        /// <summary>
        /// Gets the header (name) of the ID field column
        /// </summary>
        /// <returns>ID field name</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("idfield")]
        public string GetProductIdField()
        {
            return DatabaseSettings.Default.Settings.Data.Columns.Id;
        }

        /// <summary>
        /// Gets the header (name) of the description field column
        /// </summary>
        /// <returns>description field name</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("descriptionfield")]
        public string GetProductDescriptionField()
        {
            return DatabaseSettings.Default.Settings.Data.Columns.Description;
        }

        /// <summary>
        /// Gets an files stream containing the custom formatted csv containing the desired rows (excluding headers)
        /// </summary>
        /// <returns>file stream</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("csv")]
        public IActionResult GetProductCsv()
        {
            // The lock covers writing the file. The open stream is returned after the lock is
            // released, and ASP.NET reads it later.
            lock (ProductTableHelper.DataTableLockObject)
            {
                string? tempPath = null;
                try
                {
                    // A GUID in the file name keeps concurrent exports from overwriting each
                    // other's temp files.
                    tempPath = Path.Combine(Mivanix.EslControl.Properties.Settings.GetTempPath(), $"products_{Guid.NewGuid():N}.csv");
                    DatabaseHelper.CreateCSVFile(TableHelper.Products, tempPath);
                    // The lock may only cover file creation. Opening with delete-on-close keeps the response
                    // streamable while leaving no orphaned export file behind once ASP.NET finishes reading it.
                    var stream = new FileStream(tempPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
                    return File(stream, "text/csv");
                }
                catch (Exception ex)
                {
                    // A failed export can leave a partial or in-use temp file behind. Remove it immediately while
                    // preserving the original failure, so repeated failures cannot consume disk space.
                    if (tempPath != null)
                    {
                        try
                        {
                            System.IO.File.Delete(tempPath);
                        }
                        catch (Exception cleanupEx)
                        {
                            EslController.LogException("Could not remove temporary CSV '" + tempPath + "': " + cleanupEx.Message);
                        }
                    }
                    // The export error message is passed through to the client in the 500 body.
                    return StatusCode(500, "Serializing CSV file failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the column headers of the loaded products
        /// </summary>
        /// <returns>column headers of the successfully loaded DataTable</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpGet("columninfo")]
        public ColumnConstraint[] GetHeaders()
        {
            lock (ProductTableHelper.DataTableLockObject)
            {
                // The lock keeps the column count stable between sizing the array and filling it.
                var columns = new ColumnConstraint[TableHelper.Products.Columns.Count];
                for (int i = 0; i < TableHelper.Products.Columns.Count; i++)
                {
                    columns[i] = new ColumnConstraint(
                        TableHelper.Products.Columns[i].DataType,
                        TableHelper.Products.Columns[i].ColumnName,
                        TableHelper.Products.Columns[i].MaxLength);
                }
                return columns;
            }
        }

        /// <summary>
        /// Retrieves multiple products in one request. The chosen product identifiers are matched exactly and
        /// case-sensitively against the configured product ID column, preventing wildcard filters from expanding
        /// or changing the request. Returned rows are cloned from the loaded table, so as returns are resolved
        /// in cache, no database round trips are made for the returned products.
        /// </summary>
        /// <param name="ids">Product identifiers to look up, stored in the configured product ID column. Duplicate identifiers are ignored.</param>
        /// <returns>Products that exist, in the same order as the requested identifiers. Unknown identifiers are omitted.</returns>
        [ApiKey(Permission.ProductInfo)]
        [HttpPost("batch")]
        [Produces("application/json")]
        public IActionResult GetProductsBatch([FromBody] List<string> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return BadRequest("At least one product ID is required.");
            }
            if (ids.Count > MaxBatchSize)
            {
                return BadRequest($"A batch may contain at most {MaxBatchSize} product IDs.");
            }

            // Validate the entire request before touching the loaded table. Trimming and deduplication preserve
            // the client's ordering while still protecting the snapshot from accidental whitespace and repeats.
            List<string> normalizedIds = new();
            // Ordinal comparison matches the case-sensitive ID index, so "A1" and "a1" stay
            // separate requests.
            var seenIds = new HashSet<string>(StringComparer.Ordinal);
            foreach (string? id in ids)
            {
                // IDs are trimmed before the duplicate check, so " A1" and "A1" count as one ID;
                // whitespace-only entries are rejected below.
                string? normalizedId = id?.Trim();
                if (string.IsNullOrEmpty(normalizedId))
                {
                    // One empty ID rejects the whole batch, even if it appears after valid IDs.
                    return BadRequest("Product IDs must not be empty.");
                }
                if (seenIds.Add(normalizedId))
                {
                    normalizedIds.Add(normalizedId);
                }
            }

            try
            {
                lock (ProductTableHelper.DataTableLockObject)
                {
                    // Both the table and its ID index are checked, because lookups go through the
                    // index and rows are imported into a clone of the table.
                    if (TableHelper.Products == null || ProductTableHelper.IndexedIDs == null)
                    {
                        return StatusCode(503, "The products table is not available.");
                    }

                    // Clone copies only the schema, so the result has the same columns as GET
                    // Products and no rows.
                    DataTable result = TableHelper.Products.Clone();
                    foreach (string id in normalizedIds)
                    {
                        // The ID index is already case-sensitive. Taking the first attached row preserves the
                        // normal lookup behaviour, including its handling of duplicate IDs in the loaded table.
                        if (ProductTableHelper.IndexedIDs.TryGetValue(id, out Dictionary<object[], DataRow>? rowsWithId))
                        {
                            foreach (DataRow row in rowsWithId.Values)
                            {
                                // Detached rows can remain in the index after removal; they are
                                // skipped so deleted products are not returned.
                                if (row.RowState != DataRowState.Detached)
                                {
                                    result.ImportRow(row);
                                    break;
                                }
                            }
                        }
                    }

                    // Return the serializable envelope used by GET Products and POST Products.
                    return Ok(new SerializableDataTable(result));
                }
            }
            catch (Exception ex)
            {
                EslController.LogException("Could not read products batch: " + ex.Message);
                // The exception text is only logged, and the client gets a generic 500 title.
                return Problem(statusCode: 500, title: "Could not read the products batch.");
            }
        }

        #endregion GET

        #region PUT

        /// <summary>
        /// Updates a group of products
        /// </summary>
        /// <param name="postedData">DataTable containing only the fields/columns that need to be changed. Must contain the ID field of the target product entry. The DataTable must comply with the format of GET All Products, please use Export.png above to export the file into CSV and edit the ID and changed fields. BE SURE TO REMOVE FIELDS THAT ARE NOT CHANGED. </param>
        /// <returns>A response whether the update was successful or not</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpPut]
        public EslServerApiObject PutProducts([FromBody] SerializableDataTable postedData)
        {
            // A body with no rows is reported in the result object rather than as an HTTP error
            // status, and the same holds in POST and DELETE.
            if (postedData.WrappedData == null || postedData.WrappedData.Rows.Count == 0)
            {
                return new EslServerApiObject()
                { Result = "ERROR: Could not deserialize data. Ensure the formatting matches that of GET Products" };
            }
            else
            {
                try
                {
                    return MainService.PutProducts(postedData.WrappedData);
                }
                catch (Exception ex)
                {
                    return new EslServerApiObject() { Result = ex.Message };
                }
            }
        }

        #endregion PUT

        #region POST

        /// <summary>
        /// Updates the information of products currently on the server, or adds new ones if they do not exist
        /// </summary>
        /// <param name="postedData">DataTable containing at least; articlenr (case sensitive) and name</param>
        /// <returns>A response whether the upload was successful or not</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpPost]
        public EslServerApiObject PostProducts([FromBody] SerializableDataTable postedData)
        {
            if (postedData.WrappedData == null || postedData.WrappedData.Rows.Count == 0)
            {
                return new EslServerApiObject()
                { Result = "ERROR: Could not deserialize data. Ensure the formatting matches that of GET Products" };
            }
            else
            {
                try
                {
                    return MainService.PostProducts(postedData.WrappedData);
                }
                catch (Exception ex)
                {
                    return new EslServerApiObject() { Result = ex.Message };
                }
            }
        }

        /// <summary>
        /// Sets the description of the specified FIRST product. Priorities are to the latest edited product.
        /// </summary>
        /// <param name="article">filter by articlenr</param>
        /// <param name="field">product field to change the value of</param>
        /// <param name="value">new value to overwrite the field with</param>
        /// <returns>description field, or null if product does not exist</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpPost("{article}/{field}/{value}")]
        public string SetProductInfo(string article, string field, string value)
        {
            // The product, field and value come from route segments, so a value containing '/'
            // cannot be sent through this route.
            return MainService.ChangeProduct(article, field, value);
        }

        #endregion POST

        #region DELETE

        /// <summary>
        /// Deletes a single product from memory and the connected database. CSV does not support this feature.
        /// </summary>
        /// <param name="article">filter by articlenr</param>
        /// <returns>A response whether the deletion was successful or not</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpDelete("{article}")]
        public EslServerApiObject DeleteProduct(string article)
        {
            return MainService.DeleteProduct(article);
        }

        /// <summary>
        /// Deletes the the specified products from memory and the connected database. CSV does not support delete functionality.
        /// </summary>
        /// <param name="postedData">DataTable containing the ID fields (column name may vary) and eventually the names of the products.</param>
        /// <returns>A response whether the delete was successful or not</returns>
        [ApiKey(Permission.UploadIds)]
        [HttpDelete]
        public EslServerApiObject DeleteProducts([FromBody] SerializableDataTable postedData)
        {
            if (postedData.WrappedData == null || postedData.WrappedData.Rows.Count == 0)
            {
                return new EslServerApiObject()
                { Result = "ERROR: Could not deserialize data. Ensure the formatting matches that of GET Products" };
            }
            else
            {
                try
                {
                    return MainService.DeleteProducts(postedData.WrappedData);
                }
                catch (Exception ex)
                {
                    return new EslServerApiObject() { Result = ex.Message };
                }
            }
        }

        #endregion DELETE
    }
}
