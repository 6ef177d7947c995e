/*
 * Serves the product table to paginated partial views and edits its rows. Each read action builds
 * a PaginationModel from the full shared TableHelper.Products table, or from a reduced view whose
 * columns GetSelectedColumnsSimpleView picks, and copies the model's TableId into a response
 * header. The toggle actions translate column indices between the full table and the reduced view
 * by column name, so sort and search columns carry over when the view changes. Editing runs
 * through CreatePaginationEditRow, which renders an editor for one row, and PersistRowEdits, which
 * collects additions, deletions and updates in a schema-only clone of the product table and hands
 * that clone to ProductTableHelper.ProcessUpdateTableForDefaultSchema. Actions that read or change
 * the shared table's rows run under ProductTableHelper.DataTableLockObject.
 */
using Mivanix.EslControl;
using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;
using Microsoft.AspNetCore.Mvc;
using System.Data;
using System.Text;

namespace EslCoreWebApplication.Controllers
{
    public class ProductsController : Controller
    {
        [Permissions(Permission.ViewProducts)]
        [HttpGet]
        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Either ViewProducts or EditProducts is enough here; the response is the reduced-column
        /// table wrapper, optionally filtered by searchFilter.
        /// </summary>
        [Permissions(Permission.ViewProducts, Permission.EditProducts, AnyOf=true)]
        [HttpGet]
        public IActionResult GetSimpleViewPagination(string paginationAction = "PaginationRequest", string paginationController = "Products", string searchFilter = "")
        {
            // The lock keeps code holding the same lock from changing the shared product table
            // while its rows are copied into the reduced view.
            lock (ProductTableHelper.DataTableLockObject)
            {
                return CreateSimpleProductViewPagination(paginationAction, paginationController, TableHelper.Products, Response, null, searchFilter);
            }
        }

        /// <summary>
        /// Picks the reduced view's columns in a fixed order: the configured primary key columns,
        /// then the configured Id, barcode and description columns. Each column is added once, and
        /// only if the table has it. For example, with primary key [Id], barcode column Ean and
        /// description column Name on a table that has all three, the result is [Id, Ean, Name],
        /// and Id is not added a second time. A null table gives an empty list.
        /// </summary>
        public static List<string> GetSelectedColumnsSimpleView(DataTable? productTable)
        {
            var selectedColumns = new List<string>();

            var primaryKeys = DatabaseSettings.Default.Settings.Data.PrimaryKey;
            foreach (var key in primaryKeys)
            {
                // Comparing the null-conditional result with true makes a null table count as not
                // containing the column.
                if (productTable?.Columns.Contains(key) == true && !selectedColumns.Contains(key))
                {
                    selectedColumns.Add(key);
                }
            }

            if (!selectedColumns.Contains(DatabaseSettings.Default.Settings.Data.Columns.Id) && productTable?.Columns.Contains(DatabaseSettings.Default.Settings.Data.Columns.Id) == true)
            {
                selectedColumns.Add(DatabaseSettings.Default.Settings.Data.Columns.Id);
            }

            var barcodeColumn = DatabaseSettings.Default.Settings.Data.Columns.Barcode;
            // A blank barcode setting adds no barcode column.
            if (!string.IsNullOrWhiteSpace(barcodeColumn) && !selectedColumns.Contains(barcodeColumn) && productTable?.Columns.Contains(barcodeColumn) == true)
            {
                selectedColumns.Add(barcodeColumn);
            }

            if (!selectedColumns.Contains(DatabaseSettings.Default.Settings.Data.Columns.Description) && productTable?.Columns.Contains(DatabaseSettings.Default.Settings.Data.Columns.Description) == true)
            {
                selectedColumns.Add(DatabaseSettings.Default.Settings.Data.Columns.Description);
            }

            return selectedColumns;
        }

        /// <summary>
        /// Builds the reduced-column pagination wrapper. When requestModel is null, it uses a
        /// default request that carries the search filter and passes paginationAction and
        /// paginationController as the response action and controller.
        /// </summary>
        private IActionResult CreateSimpleProductViewPagination(string paginationAction, string paginationController, DataTable productTable, HttpResponse callResponse, PaginationRequestModel? requestModel = null, string searchFilter = "")
        {
            try
            {
                var selectedColumns = GetSelectedColumnsSimpleView(productTable);
                // ToTable(false, columns) copies every row with only the selected columns, in the
                // list's order, and keeps duplicate rows. A null table, or one without columns,
                // gives the model a null table.
                var simpleTable = productTable?.Columns.Count > 0 ? new DataView(productTable)?.ToTable(false, selectedColumns.ToArray()) : null;

                var correctModel = requestModel ?? new PaginationRequestModel(null, 0, 0, true, -1, searchFilter, paginationController, paginationAction, responseTableType: TableTypeEnum.ProductsTable);
                var model = new PaginationModel(simpleTable, correctModel);

                // The TableId header exposes the model's table id to the client alongside the
                // rendered partial.
                callResponse.Headers["TableId"] = model.TableId;

                return PartialView("Pagination/_PaginationWrapper", model);
            }
            catch
            {
                // Logs the failure and rethrows, so the caller still gets the original exception.
                Trace.WriteLine("Failed to generate pagination");
                throw;
            }
        }


        [Permissions(Permission.ViewProducts, Permission.EditProducts, AnyOf = true)]
        [HttpGet]
        public IActionResult GetViewPagination(string paginationAction = "PaginationRequest", string paginationController = "Products")
        {
           lock (ProductTableHelper.DataTableLockObject)
            {
                // The full table is used with freeze columns on. Where the reduced view passes 0,
                // this passes the id column index from ProductTableHelper, or 0 when that returns
                // null.
                var model = new PaginationModel(TableHelper.Products, new PaginationRequestModel(null, 0, ProductTableHelper.GetProductTableIdColumnIndex() ?? 0, true, -1, responseController: paginationController, responseAction: paginationAction, responseTableType: TableTypeEnum.ProductsTable, withFreezeColumns:true));
                Response.Headers["TableId"] = model.TableId;
                return PartialView("Pagination/_PaginationWrapper", model);

            }
        }

        [Permissions(Permission.ViewProducts)]
        [HttpGet]
        public IActionResult GetEditPagination(string paginationAction= "PaginationRequest", string paginationController= "Products")
        {
            lock (ProductTableHelper.DataTableLockObject)
            {
                // Same as GetViewPagination, but the table type is editable and row retrieval
                // names the PaginationEditRow action together with the controller name. With the
                // default arguments, that is the Products/PaginationEditRow route served by
                // CreatePaginationEditRow.
                var model = new PaginationModel(TableHelper.Products, new PaginationRequestModel(null, 0, ProductTableHelper.GetProductTableIdColumnIndex() ?? 0, true, -1, responseController: paginationController, responseAction: paginationAction, responseActionForRowRetrieval: paginationController, responseTableActionForRowRetrieval: "PaginationEditRow", responseTableType: TableTypeEnum.ProductsTableEditable, withFreezeColumns:true));
                Response.Headers["TableId"] = model.TableId;
                return PartialView("Pagination/_PaginationWrapper", model);

            }
        }

        [Permissions(Permission.ViewProducts, Permission.EditProducts, AnyOf = true)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult PaginationRequest([FromBody] PaginationRequestModel request)
        {
            lock (ProductTableHelper.DataTableLockObject)
            {
                // A missing body falls back to PaginationModel's default request. Only the table
                // contents partial is returned, not the wrapper.
                var model = request != null? new PaginationModel(TableHelper.Products, request) : new PaginationModel(TableHelper.Products);
                Response.Headers["TableId"] = model.TableId;
                return PartialView("Pagination/_PaginationTableContents", model);
            }
        }

        [Permissions(Permission.ViewProducts, Permission.EditProducts, AnyOf = true)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SimplePaginationRequest([FromBody] PaginationRequestModel request)
        {
            lock (ProductTableHelper.DataTableLockObject)
            {
                // Runs under the lock because GetSimpleProductTable copies the shared table's
                // rows.
                return GetSimpleProductTable(request, Response);
            }
        }

        /// <summary>
        /// Maps sort and search column indices from the reduced view to the full product table by
        /// matching column names. Example: with reduced view [Id, Ean, Name] and full table [Id,
        /// Price, Name, Ean], sortColumn 2 is Name and stays 2, and searchColumn 1 is Ean and
        /// becomes 3. An index whose name matches no full-table column keeps its reduced-view
        /// value.
        /// </summary>
        [Permissions(Permission.ViewProducts, Permission.EditProducts, AnyOf = true)]
        [HttpGet]
        public IActionResult GetNormalColumnIndicesAfterToggle(int searchColumn, int sortColumn)
        {
            // Only column names are needed, so the schema-only reduced table is enough.
            var simpleTable = GetSimpleProductTable();
            
            if(sortColumn >= simpleTable.Columns.Count)
            {
                sortColumn = 0; // Reset to default if out of bounds
            }
            var sortColumnName = simpleTable.Columns[sortColumn].ToString();
            // Linear search by name; the first full-table column with the same name wins.
            for (int i = 0; i < TableHelper.Products.Columns.Count; i++)
            {
                if (TableHelper.Products.Columns[i].ToString() == sortColumnName)
                {
                    sortColumn = i;
                    break;
                }
            }
            // A negative search index, for example -1, is returned unchanged.
            if(searchColumn >= 0)
            {
                if (searchColumn >= simpleTable.Columns.Count)
                {
                    searchColumn = 0; // Reset to default if out of bounds
                }
                sortColumnName = simpleTable.Columns[searchColumn].ToString();
                for (int i = 0; i < TableHelper.Products.Columns.Count; i++)
                {
                    if (TableHelper.Products.Columns[i].ToString() == sortColumnName)
                    {
                        searchColumn = i;
                        break;
                    }
                }
            }

            return Json(new { SortColumn = sortColumn, SearchColumn = searchColumn });
        }

        [Permissions(Permission.ViewProducts, Permission.EditProducts, AnyOf = true)]
        [HttpGet]
        public IActionResult GetNormalSearchColumnsAfterToggle(string tableId)
        {
            // Clone copies only the schema, so the selector is built from column definitions
            // without rows. A null product table passes null on.
            var clonedProds = TableHelper.Products?.Clone();
            var requestModel = new PaginationRequestModel(null, 0, 0, true, -1, responseTablesId: tableId, withFreezeColumns: true);
            var model = new PaginationModel(clonedProds, requestModel);
            return PartialView("Pagination/_PaginationSearchColumnsSelector", model);
        }

        /// <summary>
        /// Reverse of GetNormalColumnIndicesAfterToggle: maps full-table indices to the reduced
        /// view by name. A sort column missing from the reduced view becomes 0. A search column
        /// missing from it becomes the Ordinal of the full table's first primary key column.
        /// Example: with full table [Id, Price, Name, Ean] and reduced view [Id, Ean, Name],
        /// sortColumn 3 (Ean) becomes 1 and sortColumn 1 (Price) becomes 0.
        /// </summary>
        [Permissions(Permission.ViewProducts, Permission.EditProducts, AnyOf = true)]
        [HttpGet]
        public IActionResult GetMinimalColumnIndicesAfterToggle(int searchColumn, int sortColumn)
        {
            var simpleTable = GetSimpleProductTable();

            // The name is read before sortColumn is reset, because the reset value is the fallback
            // when no reduced column matches.
            var sortColumnName = TableHelper.Products.Columns[sortColumn].ToString();
            sortColumn = 0;
            for (int i = 0; i < simpleTable.Columns.Count; i++)
            {
                if (simpleTable.Columns[i].ToString() == sortColumnName)
                {
                    sortColumn = i;
                    break;
                }
            }
            if (searchColumn >= 0)
            {
                sortColumnName = TableHelper.Products.Columns[searchColumn].ToString();
                // The fallback is set before the search loop and is kept only when no reduced
                // column has the name.
                searchColumn = TableHelper.Products.PrimaryKey.First().Ordinal;
                for (int i = 0; i < simpleTable.Columns.Count; i++)
                {
                    if (simpleTable.Columns[i].ToString() == sortColumnName)
                    {
                        searchColumn = i;
                        break;
                    }
                }
            }

            return Json(new { SortColumn = sortColumn, SearchColumn = searchColumn });
        }

        [Permissions(Permission.ViewProducts, Permission.EditProducts, AnyOf = true)]
        [HttpGet]
        public IActionResult GetMinimalSearchColumnsAfterToggle(string tableId)
        {
            var clonedProds = TableHelper.Products?.Clone();

            var selectedColumns = GetSelectedColumnsSimpleView(clonedProds);
            // Freeze columns are off here, whereas the full-table selector turns them on.
            var model = new PaginationRequestModel(null, 0, 0, true, -1, responseTablesId: tableId, withFreezeColumns: false);
            var model2 = new PaginationModel(clonedProds != null? new DataView(clonedProds)?.ToTable(false, selectedColumns.ToArray()): null, model);
            return PartialView("Pagination/_PaginationSearchColumnsSelector", model2);
        }

        /// <summary>
        /// Returns through outColumn the index of the first full-table column whose name equals
        /// inColumn, or 0 when no column matches.
        /// </summary>
        static void GetCorrespondingColumnInProductTable(string inColumn, out int outColumn)
        {
            outColumn = 0;
            for (int i = 0; i < TableHelper.Products.Columns.Count; i++)
            {
                if (TableHelper.Products.Columns[i].ToString() == inColumn)
                {
                    outColumn = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the reduced view of an empty schema copy of the product table, i.e. only its
        /// column layout. The overload below copies rows.
        /// </summary>
        private static DataTable GetSimpleProductTable()
        {
            var selectedColumns = GetSelectedColumnsSimpleView(TableHelper.Products);

            var simpleTable = TableHelper.Products.Clone();
            simpleTable = new DataView(simpleTable).ToTable(false, selectedColumns.ToArray());
            return simpleTable;
        }

        /// <summary>
        /// Serves a reduced-view page: the rows of the product table in the reduced columns, as
        /// the first page; the request's indices refer to the reduced view.
        /// </summary>
        private IActionResult GetSimpleProductTable(PaginationRequestModel request,
                             HttpResponse callResponse)
        {
            // Copies all rows of the shared table into the reduced columns; the caller,
            // SimplePaginationRequest, holds DataTableLockObject while this runs.
            var simpleTable = new DataView(TableHelper.Products).ToTable(false, GetSelectedColumnsSimpleView(TableHelper.Products).ToArray());

            var model = request != null ? new PaginationModel(simpleTable, request) : new PaginationModel(simpleTable);
            callResponse.Headers["TableId"] = model.TableId;

            return PartialView("Pagination/_PaginationTableContents", model);
        }

        /// <summary>
        /// Renders the row editor. A single empty key value opens a blank editor for a new row with
        /// no original key. Otherwise, the key values must match the primary key columns in number;
        /// they are converted to the columns' types and locate the row in the cached table or
        /// through ProductTableHelper. The raw key strings go into the model as originalKey, so
        /// PersistRowEdits can find the row again.
        /// </summary>
        [Permissions(Permission.EditProducts)]
        [HttpGet("Products/PaginationEditRow")]
        public IActionResult CreatePaginationEditRow(string[] keyValue, string tableId)
        {
            // Null entries become empty strings, so the empty-key check and the parsing never see
            // null.
            keyValue = keyValue.Select(k => k ?? "").ToArray();
            lock (ProductTableHelper.DataTableLockObject)
            {
                EditorModel model;
                // A request such as keyValue = [""] means adding a new row, so the editor is built
                // from the column definitions only.
                if (keyValue.Length == 1 && string.IsNullOrEmpty(keyValue[0]))
                {
                    model = new EditorModel(TableHelper.Products.Columns,
                        responseAction: "PaginationEditRow",
                        responseController: "Products",
                        originalKey: null, responseTablesId: tableId);
                }
                else
                {
                    // A key count that differs from the number of primary key columns is rejected
                    // before conversion, since SanitizeKeyValues pairs the nth value with the nth
                    // key column.
                    if (TableHelper.Products.PrimaryKey.Length != keyValue.Length)
                    {
                        return BadRequest("There is a mismatch between the number of key columns in your database and the request.");
                    }

                    var keyValues = SanitizeKeyValues(TableHelper.Products.PrimaryKey, keyValue);
                    DataRow? r = null;
                    // With caching enabled, the in-memory table is searched with Rows.Find, which
                    // matches on its primary key; otherwise the row comes from
                    // ProductTableHelper.GetProductDataByKeys.
                    if (Mivanix.EslControl.DatabaseSettings.Default.Settings.Data.CachingEnabled)
                    {
                        r = TableHelper.Products.Rows.Find(keyValues);
                    }
                    else
                    {
                        r = ProductTableHelper.GetProductDataByKeys(keyValues);
                    }

                    // Null means neither the cache nor GetProductDataByKeys has a row with that
                    // key.
                    if (r == null)
                    {
                        return BadRequest("The row you want to edit does not exist (anymore). Is your database connection active and your data up to date?");
                    }
                    model = new EditorModel(r, responseController: "Products", responseAction: "PaginationEditRow", originalKey: keyValue, responseTablesId: tableId);
                }

                

                // The editor's table id goes out in the same TableId header as the table views.
                Response.Headers["TableId"] = model.TableId;
                return PartialView("Pagination/_EditRowPartial", model);
            }
        }

        /// <summary>
        /// Save changed row
        /// </summary>
        [Permissions(Permission.EditProducts)]
        [HttpPost("Products/PaginationEditRow")]
        [ValidateAntiForgeryToken]
        public IActionResult PersistRowEdits(Dictionary<string, string> rowContent, string[] originalKey, bool addRow, bool deleteRow)
        {
            // Null values become empty strings, so the parsing and blank checks below see only
            // text. The dictionary's values are rewritten while iterating over a copied key list.
            originalKey = originalKey.Select(k => k ?? "").ToArray();
            rowContent.Keys.ToList().ForEach(key => { rowContent[key] = rowContent[key] ?? ""; });

            lock (ProductTableHelper.DataTableLockObject)
            {

                DataRow? fetchedRow = null;
                var keyColumns = TableHelper.Products.PrimaryKey;
                // All changes go into newProductTable, a schema-only clone. rowToUpdate belongs to
                // it but is added only after its content has been checked.
                var newProductTable = TableHelper.Products.Clone();
                DataRow rowToUpdate = newProductTable.NewRow();

                object[] sanitizedOriginalKey;
                try
                {
                    // A key parsing error, for example text in an int key column, is returned as a
                    // BadRequest with the exception message.
                    sanitizedOriginalKey = SanitizeKeyValues(keyColumns, originalKey);
                }
                catch (Exception ex)
                {
                    return BadRequest(ex.Message);
                }

                if (addRow)
                {
                    object[] valueInKeyColumns;
                    // Entering new row in edit mode
                    try
                    {
                        // A key column missing from rowContent, or an unparsable key value, throws
                        // here and becomes a BadRequest. All-blank keys give null.
                        valueInKeyColumns = ValueInKeyColumns(rowContent, keyColumns);
                    }
                    catch (Exception ex)
                    {
                        return BadRequest(ex.Message);
                    }

                    // checkNull stays true unless at least one key part is non-blank. When
                    // ValueInKeyColumns returned null, the foreach throws on the null array, the
                    // empty catch swallows that, and checkNull stays true, so the request is
                    // rejected as an empty key.
                    var checkNull = true;
                    try
                    {
                        foreach (var keyV in valueInKeyColumns)
                        {
                            if (keyV != null && !string.IsNullOrWhiteSpace(keyV.ToString()))
                            {
                                checkNull = false;
                            }
                        }
                    }
                    catch
                    {
                    }

                    if (checkNull)
                    {
                        return BadRequest("Key value can not be empty");
                    }

                    // A new key must not exist yet; it is looked up the same way as in
                    // CreatePaginationEditRow.
                    if (Mivanix.EslControl.DatabaseSettings.Default.Settings.Data.CachingEnabled)
                    {
                        fetchedRow = TableHelper.Products.Rows.Find(valueInKeyColumns);
                    }
                    else
                    {
                        fetchedRow = ProductTableHelper.GetProductDataByKeys(valueInKeyColumns);
                    }

                    if (fetchedRow != null)
                    {
                        return BadRequest($"New value for the key ({string.Join(',', valueInKeyColumns)}) is not unique! Check for duplicates in the column(s) {string.Join(',', keyColumns.Select(x=>x.ColumnName).ToArray())}.");
                    }

                    // Fills the new row from the posted values; only a row without errors is added
                    // to the change table. Rows.Add can still throw, for example on a constraint
                    // copied by Clone, and that message is returned.
                    if (TryPersistRowContent(rowContent, rowToUpdate, out string errorList))
                    {
                        try
                        {
                            newProductTable.Rows.Add(rowToUpdate);
                        }
                        catch (Exception ex)
                        {
                            return BadRequest(ex.Message);
                        }
                    }
                    else
                    {
                        return BadRequest("Errors in your input, could not add new product. Please check the following:" + System.Environment.NewLine + errorList);
                    }
                }
                else
                {
                    if (Mivanix.EslControl.DatabaseSettings.Default.Settings.Data.CachingEnabled)
                    {
                        // Rows.Find needs exactly one value per key column, so the lengths are
                        // compared first and a mismatch is reported instead.
                        if (keyColumns.Length == sanitizedOriginalKey.Length)
                        {
                            fetchedRow = TableHelper.Products.Rows.Find(sanitizedOriginalKey);
                        }
                        else
                        {
                            return BadRequest($"The key provided is spread over {keyColumns.Length} columns, but {sanitizedOriginalKey.Length} were provided. Is your database connection working and up to date?");
                        }
                    }
                    else
                    {
                        fetchedRow = ProductTableHelper.GetProductDataByKeys(sanitizedOriginalKey);
                    }

                    if (fetchedRow == null)
                    {
                        return BadRequest(
                            "Can't find a product with unique ID " + string.Join(',', sanitizedOriginalKey)
                            + ". Is your database connection working? Try to reload your product table.");
                    }

                    //Make 'clone' of product table row, called rowToUpdate, to be able to check for changes before overwriting actual product table row
                    rowToUpdate.ItemArray = fetchedRow.ItemArray;
                }

                // With deleteRow, the change table receives a copy of the fetched row marked
                // Deleted and no updated row.
                if (deleteRow)
                {
                    DeleteExistingRow(fetchedRow, newProductTable);
                }


                if (!addRow && !deleteRow)
                {
                    // The posted key values decide whether the key changed; null means every key
                    // field was blank.
                    var newRowKeyValues = ValueInKeyColumns(rowContent, keyColumns);
                    if (newRowKeyValues == null)
                    {
                        return BadRequest(keyColumns.Length > 1 ? "The key columns are empty" : "The key column is empty");
                    }

                    // Both arrays went through SanitizeKeyValues, so they hold the same types, and
                    // SequenceEqual compares values (boxed int 42 equals 42). When the keys
                    // differ, the change table gets the old row as Deleted plus the new row as
                    // Added; when they are equal, only the updated row is added. Example: changing
                    // key 100 to 101 leaves a Deleted row 100 and an Added row 101.
                    if (!newRowKeyValues.SequenceEqual(sanitizedOriginalKey))
                    {
                        //check no duplicates of key column
                        DataRow? dataRow;
                        if (Mivanix.EslControl.DatabaseSettings.Default.Settings.Data.CachingEnabled)
                        {
                            dataRow = TableHelper.Products.Rows.Find(newRowKeyValues);
                        }
                        else
                        {
                            dataRow = ProductTableHelper.GetProductDataByKeys(newRowKeyValues);
                        }

                        if (dataRow != null)
                        {
                            return BadRequest($"New value for the key ({string.Join(',', newRowKeyValues)}) is not unique! Check for duplicates in the column(s) {string.Join(',', keyColumns.Select(x => x.ColumnName).ToArray())}.");
                        }

                        //Existing row is always deleted, in case the change is in a primary key
                        DeleteExistingRow(fetchedRow, newProductTable);
                    }

                    // Posted values overwrite the copy of the fetched row, and columns that were
                    // not posted keep their fetched values.
                    if (TryPersistRowContent(rowContent, rowToUpdate, out string errorList))
                    {
                        try
                        {
                            newProductTable.Rows.Add(rowToUpdate);
                        }
                        catch (Exception ex)
                        {
                            return BadRequest(ex.Message);
                        }
                    }
                    else
                    {
                        return BadRequest("Errors in your input, could not update the row. Please check the following:" + System.Environment.NewLine + errorList);
                    }
                }

                // Hands the collected Added and Deleted rows and the addRow flag to
                // ProductTableHelper.
                ProductTableHelper.ProcessUpdateTableForDefaultSchema(newProductTable, addRow);
                return Json(Ok());
            }
        }

        /// <summary>
        /// Appends a copy of the row and marks it Deleted. AcceptChanges comes first because Delete
        /// on a row still in the Added state removes it from the table instead of keeping it as a
        /// Deleted row. index is taken before the Add so it points at the appended row. Call this
        /// before adding other rows, since AcceptChanges also turns any earlier Added rows into
        /// Unchanged.
        /// </summary>
        private void DeleteExistingRow(DataRow? rowToDelete, DataTable changeTable)
        {
            var index = changeTable.Rows.Count;
            if (rowToDelete.ItemArray != null)
            {
                changeTable.Rows.Add(rowToDelete.ItemArray);
                changeTable.AcceptChanges();
                changeTable.Rows[index].Delete();
            }
        }

        /// <summary>
        /// Writes each posted value into rowToUpdate, converted to its column's type. Unknown
        /// column names are collected as errors while the other values are still written, and the
        /// method returns true only when no error was collected. An unparsable value stores DBNull
        /// in a DateTime column but leaves the previous value in place for double, float, decimal,
        /// int, char and bool. Example: Price (double) posted as "abc" keeps its old value and
        /// produces no error.
        /// </summary>
        private static bool TryPersistRowContent(Dictionary<string, string> rowContent, DataRow rowToUpdate, out string errorList)
        {
            var errorBuilder = new StringBuilder();
            decimal deci = default;
            foreach (var content in rowContent)
            {
                if (!TableHelper.Products.Columns.Contains(content.Key))
                {
                    errorBuilder.AppendLine($"No column named '{content.Key}'.");
                    continue;
                }

                // Read-only columns are made writable on rowToUpdate's table, the clone, so the
                // assignment below does not throw.
                if (rowToUpdate.Table.Columns[content.Key].ReadOnly)
                {
                    rowToUpdate.Table.Columns[content.Key].ReadOnly = false;
                }
                if (rowToUpdate.Table.Columns[content.Key].DataType == typeof(DateTime))
                {
                    if (DateTime.TryParse(content.Value, out DateTime time))
                    {
                        rowToUpdate[content.Key] = time;
                    }
                    else
                    {
                        rowToUpdate[content.Key] = DBNull.Value;
                    }

                }
                else if (rowToUpdate.Table.Columns[content.Key].DataType == typeof(double))
                {
                    if (double.TryParse(content.Value, out double dub))
                    {
                        rowToUpdate[content.Key] = dub;
                    }

                }
                else if (rowToUpdate.Table.Columns[content.Key].DataType == typeof(float))
                {
                    if (float.TryParse(content.Value, out float flo))
                    {
                        rowToUpdate[content.Key] = flo;
                    }
                }
                else if (rowToUpdate.Table.Columns[content.Key].DataType == typeof(decimal))
                {
                    if (EslService.TryParseProductDecimal(content.Value, ref deci))
                    {
                        rowToUpdate[content.Key] = deci;
                    }
                }
                else if (rowToUpdate.Table.Columns[content.Key].DataType == typeof(int))
                {
                    if (int.TryParse(content.Value, out int val))
                    {
                        rowToUpdate[content.Key] = val;
                    }
                }
                else if (rowToUpdate.Table.Columns[content.Key].DataType == typeof(char))
                {
                    // char.TryParse succeeds only on text of exactly one character.
                    if (char.TryParse(content.Value, out char val))
                    {
                        rowToUpdate[content.Key] = val;
                    }
                }
                else if (rowToUpdate.Table.Columns[content.Key].DataType == typeof(bool))
                {
                    if (bool.TryParse(content.Value, out bool val))
                    {
                        rowToUpdate[content.Key] = val;
                    }
                }
                else
                {
                    // Any other column type, such as string, receives the raw text.
                    rowToUpdate[content.Key] = content.Value ?? "";
                }

            }

            errorList = errorBuilder.ToString();
            return String.IsNullOrWhiteSpace(errorList);
        }


        /// <summary>
        /// Returns true as soon as one entry is null, empty or whitespace; an empty array returns
        /// false.
        /// </summary>
        private bool StringArrayContainsNullOrWhiteSpace(string[] keyValue)
        {
            bool valueIsEmpty = false;
            foreach (var key in keyValue)
            {
                if (string.IsNullOrWhiteSpace(key))
                {
                    valueIsEmpty = true;
                    break;
                }
            }

            return valueIsEmpty;
        }

        /// <summary>
        /// Collects the posted values of the key columns in key order and converts them with
        /// SanitizeKeyValues. It returns null only when every part is blank; a partly blank
        /// composite key is still converted, so a blank part in an int column throws. The
        /// dictionary indexer throws KeyNotFoundException when a key column was not posted.
        /// </summary>
        object[] ValueInKeyColumns(Dictionary<string, string> rowContent, DataColumn[] keyColumns)
        {
            string[] keyValue = new string[keyColumns.Length];
            for (int i = 0; i < keyColumns.Length; i++)
            {
                keyValue[i] = rowContent[keyColumns[i].ColumnName];
            }
            if (keyValue.All(string.IsNullOrWhiteSpace))
            {
                return null;
            }

            var sanitizedKeyValue = SanitizeKeyValues(keyColumns, keyValue);
            return sanitizedKeyValue;
        }

        /// <summary>
        /// Converts key strings to the types of the matching key columns: DateTime, bool, double
        /// and int are parsed, and any other type stays a string. Example: an int key "42" becomes
        /// 42. Parse throws FormatException on unreadable text; where PersistRowEdits wraps the
        /// call in try, that message comes back as a BadRequest. keyValue must not be longer than
        /// primaryKey, since primaryKey[i] is read for each entry.
        /// </summary>
        private object[] SanitizeKeyValues(DataColumn[] primaryKey, string[] keyValue)
        {
            var newKeyValue = new object[keyValue.Length];
            for (int i = 0; i < keyValue.Length; i++)
            {
                if (primaryKey[i].DataType == typeof(DateTime))
                {
                    newKeyValue[i] = DateTime.Parse(keyValue[i]);
                }
                else if (primaryKey[i].DataType == typeof(bool))
                {
                    newKeyValue[i] = bool.Parse(keyValue[i]);
                }
                else if (primaryKey[i].DataType == typeof(double))
                {
                    newKeyValue[i] = double.Parse(keyValue[i]);
                }
                else if (primaryKey[i].DataType == typeof(int))
                {
                    newKeyValue[i] = int.Parse(keyValue[i]);
                }
                else
                {
                    newKeyValue[i] = keyValue[i];
                }
            }

            return newKeyValue;
        }
    }
}
