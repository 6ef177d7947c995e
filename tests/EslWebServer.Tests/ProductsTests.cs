/*
 * Drives the product features of the web app against a small SQLite product source that is built
 * fresh for each test. StartAsync creates the app factory, writes the PRODUCTS table through
 * Source and saves DatabaseSettings that point the app at it. It returns an administrator client
 * together with the database path. The tests then act through the Products pages, the REST API and
 * its CSV and event-stream endpoints, and read the database back through Source to see what was
 * written. The in-memory product table and the local changes table are process-wide, so each test
 * disposes its factory before the next test in the collection starts.
 */
using System.Data;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Mivanix.EslControl;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class ProductsTests
    {
        /// <summary>
        /// An app whose product source is a SQLite database PRODUCTS (ID key, DESCRIPTION, BARCODE,
        /// PRICE) with A1 Apple, B2 Banana and C3 Cherry; signed in as the first administrator.
        /// </summary>
        private static async Task<(AppFactory Factory, HttpClient Admin, string Source)> StartAsync(bool writeable = true,
            OverwriteLocalChanges overwrite = OverwriteLocalChanges.Disabled)
        {
            // writeable decides whether edits reach the source database. overwrite decides what
            // becomes of local edits on a reload, as the read-only test shows.
            var factory = new AppFactory();
            string source = Path.Combine(factory.DataRoot, "shop.db");
            Source(source, "CREATE TABLE PRODUCTS (ID TEXT PRIMARY KEY, DESCRIPTION TEXT, BARCODE TEXT, PRICE REAL)",
                "INSERT INTO PRODUCTS VALUES ('A1', 'Apple', '8711', 1.5), ('B2', 'Banana', '8712', 0.99), ('C3', 'Cherry', '8713', 3.1)");
            var settings = new DatabaseSettings();
            // Both the SQL dialect and the connection format are SQLite, and Database is the file
            // path built just above.
            settings.DataConnection.Sql = new Sql { SqlFormat = DBaseType.SQLite, SqlConnectionFormat = DBaseType.SQLite, Database = source };
            settings.Settings.Tables.Data = "PRODUCTS";
            settings.Settings.OverwriteLocalChanges = overwrite;
            settings.Settings.Data = new Data
            {
                RefreshMethod = DataRefreshMethod.Sql, PrimaryKey = new[] { "ID" }, Writeable = writeable,
                Columns = new DataColumns { Id = "ID", Description = "DESCRIPTION", Barcode = "BARCODE" },
            };
            // Settings are saved before the administrator client is created, so the source is
            // already configured when the first request reaches the app.
            settings.Save();
            return (factory, await factory.FirstAdminAsync(), source);
        }

        /// <summary>
        /// Runs the statements in order on one connection and loads the rows of every SELECT into a
        /// single table. The table comes back empty when no statement selects.
        /// </summary>
        private static DataTable Source(string file, params string[] statements)
        {
            using var connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            var table = new DataTable();
            foreach (string sql in statements)
            {
                using SqliteCommand command = new(sql, connection);
                // The prefix check is case sensitive, so a lower-case select would run as a
                // non-query and return no rows.
                if (sql.StartsWith("SELECT"))
                {
                    table.Load(command.ExecuteReader());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
            return table;
        }

        private static HttpClient Api(AppFactory factory)
        {
            HttpClient api = factory.CreateApiClient();
            return api;
        }

        /// <summary>
        /// Posts the request as JSON to the named Products action, fails the test on any status but
        /// 200, and returns the rendered HTML fragment.
        /// </summary>
        private static async Task<string> PageAsync(HttpClient client, string action, object request)
        {
            HttpResponseMessage response = await client.PostAsJsonAsync("/Products/" + action, request);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

        [Fact]
        public async Task ProductTableIsBrowsedSearchedSortedAndPaged()
        {
            var (factory, admin, _) = await StartAsync();
            using (factory)
            {
                Assert.Contains("productTable", await admin.GetStringAsync("/Products"));
                HttpResponseMessage wrapper = await admin.GetAsync("/Products/GetViewPagination");
                // The pagination wrapper names its table in the TableId response header, and the
                // later paging requests send that id back.
                string tableId = wrapper.Headers.GetValues("TableId").Single();
                string html = await wrapper.Content.ReadAsStringAsync();
                Assert.Contains("class=\"" + tableId + " paginationWrapper", html);
                // Column 0 (ID) starts sorted ascending, and its header calls sortOnColumn with
                // the same table id.
                Assert.Contains("<th class=\"col_sort col_asc\" onclick=\"sortOnColumn(0, false, '" + tableId + "')\">ID</th>", html);

                // "an" occurs in Banana but not in Apple or Cherry, so only the B2 row comes back.
                string found = await PageAsync(admin, "PaginationRequest", new { TableId = tableId, SearchTerm = "an", SearchColumn = -2, ItemsPerPage = 10 });
                Assert.Contains("Banana", found);
                Assert.DoesNotContain("Apple", found);
                // Sorted on ID descending, the order is C3, B2, A1. With two rows per page and
                // CurrentPage 1 as the second page, only A1 is shown.
                string secondPage = await PageAsync(admin, "PaginationRequest", new { TableId = tableId, SortColumn = 0, SortAscending = false, ItemsPerPage = 2, CurrentPage = 1, SearchColumn = -1 });
                Assert.Contains("A1", secondPage);
                Assert.DoesNotContain("C3", secondPage);

                // The reduced view shows BARCODE but not PRICE, and the search filter C3 leaves
                // only the Cherry row.
                string simple = await admin.GetStringAsync("/Products/GetSimpleViewPagination?paginationAction=SimplePaginationRequest&searchFilter=C3");
                Assert.Contains(">BARCODE</th>", simple);
                Assert.DoesNotContain(">PRICE</th>", simple);
                Assert.Contains("Cherry", simple);
                Assert.DoesNotContain("Apple", simple);
                // Later pages of the reduced view: sorted on its column 2 (DESCRIPTION), searched, paged.
                string simplePage = await PageAsync(admin, "SimplePaginationRequest", new { TableId = tableId, SortColumn = 2, SortAscending = false, ItemsPerPage = 2, CurrentPage = 1, SearchColumn = -1 });
                // Descending by description gives Cherry, Banana, Apple, so the second page of two
                // holds Apple alone.
                Assert.Contains("Apple", simplePage);
                Assert.DoesNotContain("Banana", simplePage);
                // The search is limited to one column, and "nan" matches only Banana there.
                Assert.Contains("Banana", await PageAsync(admin, "SimplePaginationRequest", new { TableId = tableId, SearchTerm = "nan", SearchColumn = 2, ItemsPerPage = 10 }));
                // Column 1 of the reduced view (BARCODE) is column 2 of the full table.
                Assert.Equal(2, Json(await admin.GetStringAsync("/Products/GetNormalColumnIndicesAfterToggle?searchColumn=-1&sortColumn=1")).GetProperty("sortColumn").GetInt32());
            }
        }

        [Fact]
        public async Task RowsAreAddedEditedAndDeletedInAWriteableSource()
        {
            // All writes go through the PaginationEditRow form post. addRow adds a row, deleteRow
            // deletes the row named by originalKey, and otherwise that row is updated.
            var (factory, admin, source) = await StartAsync();
            using (factory)
            {
                // The GET returns an editor row whose id and saveRow call carry the key and table
                // id from the query.
                string editor = await admin.GetStringAsync("/Products/PaginationEditRow?keyValue=A1&tableId=t1");
                Assert.Contains("<tr id=\"editA1\">", editor);
                Assert.Contains("saveRow('A1', 't1')", editor);

                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Products/PaginationEditRow", AppFactory.Form(
                    ("rowContent[ID]", "D4"), ("rowContent[DESCRIPTION]", "Date"), ("rowContent[PRICE]", "2.5"), ("addRow", "true"), ("deleteRow", "false")))).StatusCode);
                // The edit sends only ID and DESCRIPTION. PRICE is not sent and stays 1.5 in the
                // source, as checked below.
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Products/PaginationEditRow", AppFactory.Form(
                    ("rowContent[ID]", "A1"), ("rowContent[DESCRIPTION]", "Apricot"), ("originalKey", "A1"), ("addRow", "false"), ("deleteRow", "false")))).StatusCode);
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Products/PaginationEditRow", AppFactory.Form(
                    ("originalKey", "B2"), ("addRow", "false"), ("deleteRow", "true")))).StatusCode);

                // The source now holds A1 edited, C3 untouched and D4 added, and B2 is gone.
                DataTable rows = Source(source, "SELECT ID, DESCRIPTION, PRICE FROM PRODUCTS ORDER BY ID");
                Assert.Equal(new[] { "A1", "C3", "D4" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["ID"]));
                Assert.Equal("Apricot", rows.Rows[0]["DESCRIPTION"]);
                Assert.Equal(1.5, rows.Rows[0]["PRICE"]);
                Assert.Equal(2.5, rows.Rows[2]["PRICE"]);
                // The in-memory product table is updated as well as the database.
                Assert.Equal("Apricot", TableHelper.Products.Rows.Find("A1")["DESCRIPTION"]);

                // A key that is taken, or none, is refused, and nothing is written.
                HttpResponseMessage taken = await admin.PostAsync("/Products/PaginationEditRow", AppFactory.Form(
                    ("rowContent[ID]", "C3"), ("originalKey", "A1"), ("addRow", "false"), ("deleteRow", "false")));
                // Renaming A1 to C3 would duplicate a key, so the request is refused with a
                // not-unique message.
                Assert.Equal(HttpStatusCode.BadRequest, taken.StatusCode);
                Assert.Contains("not unique", await taken.Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/Products/PaginationEditRow", AppFactory.Form(
                    ("rowContent[ID]", " "), ("addRow", "true"), ("deleteRow", "false")))).StatusCode);
                // The rows are still A1, C3 and D4, so neither refused request wrote anything.
                Assert.Equal(3, Source(source, "SELECT * FROM PRODUCTS").Rows.Count);
            }
        }

        [Fact]
        public async Task ChangesToAReadOnlySourceStayLocalAndOutliveAReloadUntilTheSourceChanges()
        {
            // With a read-only source and IfChanged, edits are kept in a local changes table and
            // laid over each reload while the source row stays unchanged.
            var (factory, admin, source) = await StartAsync(false, OverwriteLocalChanges.IfChanged);
            using (factory)
            {
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Products/PaginationEditRow", AppFactory.Form(
                    ("rowContent[ID]", "A1"), ("rowContent[DESCRIPTION]", "Apricot"), ("originalKey", "A1"), ("addRow", "false"), ("deleteRow", "false")))).StatusCode);
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Products/PaginationEditRow", AppFactory.Form(
                    ("originalKey", "B2"), ("addRow", "false"), ("deleteRow", "true")))).StatusCode);
                // The source still says Apple, so the edit lives only in the app.
                Assert.Equal("Apple", Source(source, "SELECT DESCRIPTION FROM PRODUCTS WHERE ID = 'A1'").Rows[0][0]);
                // One row holds the edit of A1 and one holds the deletion of B2.
                Assert.Equal(2, DatabaseHelper.Query("SELECT * FROM " + ProductTableHelper.LocalChangesTable).Rows.Count);

                // A reload reads the source again and applies the stored changes over it, so
                // Apricot and the missing B2 survive.
                Assert.True(ProductTableHelper.ReloadProducts());
                Assert.Equal("Apricot", TableHelper.Products.Rows.Find("A1")["DESCRIPTION"]);
                Assert.Null(TableHelper.Products.Rows.Find("B2"));
                Assert.Equal("Apricot", ProductTableHelper.GetProductDataByKeys(new object[] { "A1" })["DESCRIPTION"]);

                // The source row changed since the local change: the source wins (IfChanged).
                Source(source, "UPDATE PRODUCTS SET PRICE = 1.6 WHERE ID = 'A1'");
                // A1 changed in the source after its local edit, so the reload drops that edit and
                // Apple is back. B2's source row did not change, so its deletion still holds.
                Assert.True(ProductTableHelper.ReloadProducts());
                Assert.Equal("Apple", TableHelper.Products.Rows.Find("A1")["DESCRIPTION"]);
                Assert.Null(TableHelper.Products.Rows.Find("B2"));
            }
        }

        [Fact]
        public async Task ProductsAreReadChangedAndDeletedOverTheRestApi()
        {
            var (factory, _, source) = await StartAsync();
            using (factory)
            {
                HttpClient api = Api(factory);
                // Listings wrap their rows in a wrappedData array, here all three products.
                Assert.Equal(3, Json(await api.GetStringAsync("/api/Products")).GetProperty("wrappedData").GetArrayLength());
                // Among IDs, descriptions and barcodes, only Banana contains "nan".
                Assert.Equal("Banana", Json(await api.GetStringAsync("/api/Products/search?query=nan")).GetProperty("wrappedData")[0].GetProperty("DESCRIPTION").GetString());
                // The test expects two of the three rows for the pattern !B*.
                Assert.Equal(2, Json(await api.GetStringAsync("/api/v1.0/Products/!B*")).GetProperty("wrappedData").GetArrayLength());
                // getdescription returns the bare DESCRIPTION text for the key, not JSON.
                Assert.Equal("Apple", await api.GetStringAsync("/api/Products/getdescription/A1"));
                Assert.Equal("ID", await api.GetStringAsync("/api/Products/idfield"));
                // Entry 3 is PRICE, declared REAL, which the app reports as Double.
                Assert.Equal("Double", Json(await api.GetStringAsync("/api/Products/columninfo"))[3].GetProperty("typeName").GetString());
                // The C3 row is written comma-separated with the price in point form. Trim drops a
                // carriage return if lines end in CRLF.
                Assert.Equal("C3,Cherry,8713,3.1", (await api.GetStringAsync("/api/Products/csv")).Split('\n')[2].Trim());
                HttpResponseMessage batch = await api.PostAsJsonAsync("/api/Products/batch", new[] { "C3", "X9", "A1" });
                // The unknown key X9 is left out, and the found rows come back in the order asked,
                // C3 before A1.
                Assert.Equal(new[] { "C3", "A1" }, Json(await batch.Content.ReadAsStringAsync()).GetProperty("wrappedData").EnumerateArray().Select(r => r.GetProperty("ID").GetString()));

                // Each row changes only the columns it sends; a comma decimal reads the same in any row.
                JsonElement put = Json(await (await api.PutAsJsonAsync("/api/Products", new { wrappedData = new object[] { new { ID = "A1", PRICE = "1,75" }, new { ID = "B2", BARCODE = "8719" } } })).Content.ReadAsStringAsync());
                Assert.Equal("OK", put.GetProperty("result").GetString());
                // B2 sent only BARCODE, so its price stays 0.99.
                Assert.Equal(0.99, Source(source, "SELECT PRICE FROM PRODUCTS WHERE ID = 'B2'").Rows[0][0]);
                // POST adds rows, and a price may come as a JSON number or as text with a decimal
                // comma.
                JsonElement post = Json(await (await api.PostAsJsonAsync("/api/Products", new { wrappedData = new object[] { new { ID = "E5", DESCRIPTION = "Elderberry", PRICE = 1.5 }, new { ID = "F6", PRICE = "2,05" } } })).Content.ReadAsStringAsync());
                Assert.Equal("OK", post.GetProperty("result").GetString());
                Assert.Equal(2.05, Source(source, "SELECT PRICE FROM PRODUCTS WHERE ID = 'F6'").Rows[0][0]);
                // A single field is set through the path, and the response body is the new value.
                Assert.Equal("Apricot", await (await api.PostAsync("/api/Products/A1/DESCRIPTION/Apricot", null)).Content.ReadAsStringAsync());
                Assert.Equal("OK", Json(await (await api.DeleteAsync("/api/Products/C3")).Content.ReadAsStringAsync()).GetProperty("result").GetString());
                var deleteBody = new HttpRequestMessage(HttpMethod.Delete, "/api/Products") { Content = JsonContent.Create(new { wrappedData = new[] { new { ID = "B2" } } }) };
                // Deletion by body takes the keys from wrappedData. The test expects param1 "1"
                // for the one row sent.
                Assert.Equal("1", Json(await (await api.SendAsync(deleteBody)).Content.ReadAsStringAsync()).GetProperty("param1").GetString());

                // What remains is A1, now 1.75 and Apricot, plus the two added rows.
                DataTable rows = Source(source, "SELECT ID, DESCRIPTION, PRICE FROM PRODUCTS ORDER BY ID");
                Assert.Equal(new[] { "A1", "E5", "F6" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["ID"]));
                Assert.Equal(1.75, rows.Rows[0]["PRICE"]);
                Assert.Equal("Apricot", rows.Rows[0]["DESCRIPTION"]);

                // A row that cannot be read refuses the whole table; an unknown product is not put.
                JsonElement bad = Json(await (await api.PutAsJsonAsync("/api/Products", new { wrappedData = new[] { new { ID = "A1", PRICE = "cheap" } } })).Content.ReadAsStringAsync());
                // The message names the failing row, counted from 1.
                Assert.StartsWith("ERROR: Row 1", bad.GetProperty("result").GetString());
                // A PUT for a key that is not in the table fails rather than adding it.
                Assert.StartsWith("ERROR", Json(await (await api.PutAsJsonAsync("/api/Products", new { wrappedData = new[] { new { ID = "Z0", PRICE = "1" } } })).Content.ReadAsStringAsync()).GetProperty("result").GetString());
                // A1 still costs 1.75, so neither failed PUT wrote anything.
                Assert.Equal(1.75, Source(source, "SELECT PRICE FROM PRODUCTS WHERE ID = 'A1'").Rows[0][0]);
                // A client without the API credentials is refused with 401.
                Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreatePlainClient().GetAsync("/api/Products")).StatusCode);
            }
        }

        [Fact]
        public async Task CsvUploadsChangeOrReplaceTheProducts()
        {
            var (factory, _, source) = await StartAsync();
            using (factory)
            {
                HttpClient api = Api(factory);
                // The first string is the header. A1 gets a new price, and F6, which is not yet in
                // the table, is added with "4,5" quoted so that its comma stays inside the field.
                JsonElement change = Json(await (await api.PostAsJsonAsync("/api/v2.0/Products/changestrings", new[] { "ID,PRICE", "A1,2.25", "F6,\"4,5\"" })).Content.ReadAsStringAsync());
                Assert.Equal("OK", change.GetProperty("result").GetString());
                DataTable rows = Source(source, "SELECT ID, DESCRIPTION, PRICE FROM PRODUCTS ORDER BY ID");
                // Columns missing from the CSV keep their values, so A1 is still Apple.
                Assert.Equal("Apple", rows.Rows[0]["DESCRIPTION"]);
                Assert.Equal(2.25, rows.Rows[0]["PRICE"]);
                // Ordered by ID the rows are A1, B2, C3, F6, so index 3 is F6 at 4.5.
                Assert.Equal(4.5, rows.Rows[3]["PRICE"]);

                var file = new MultipartFormDataContent { { new ByteArrayContent("ID,DESCRIPTION\nA1,Apple\nG7,Grape\n"u8.ToArray()), "csv", "products.csv" } };
                JsonElement replace = Json(await (await api.PostAsync("/api/v2.0/Products/replacefile", file)).Content.ReadAsStringAsync());
                Assert.Equal("OK", replace.GetProperty("result").GetString());
                // Replacing drops every row that is not in the file, leaving A1 and G7.
                Assert.Equal(new[] { "A1", "G7" }, Source(source, "SELECT ID FROM PRODUCTS ORDER BY ID").Rows.Cast<DataRow>().Select(r => (string)r[0]));

                Assert.StartsWith("ERROR: Line 2", Json(await (await api.PostAsJsonAsync("/api/v2.0/Products/changestrings", new[] { "ID,PRICE", "A1,1,2" })).Content.ReadAsStringAsync()).GetProperty("result").GetString());
                // A replacement without the ID column is refused.
                Assert.StartsWith("ERROR", Json(await (await api.PostAsJsonAsync("/api/v2.0/Products/replacestrings", new[] { "DESCRIPTION", "Kiwi" })).Content.ReadAsStringAsync()).GetProperty("result").GetString());
                // An empty file is rejected with a bad request status rather than an ERROR result.
                Assert.Equal(HttpStatusCode.BadRequest, (await api.PostAsync("/api/v2.0/Products/changefile", new MultipartFormDataContent { { new ByteArrayContent(Array.Empty<byte>()), "csv", "empty.csv" } })).StatusCode);
            }
        }

        [Fact]
        public async Task ProductChangesAreStreamedAndTimed()
        {
            var (factory, _, _) = await StartAsync();
            using (factory)
            {
                HttpClient api = Api(factory);
                // changedat returns a positive number that rises when products change.
                long before = long.Parse(await api.GetStringAsync("/api/Products/changedat"));
                Assert.True(before > 0);
                using HttpResponseMessage stream = await api.GetAsync("/api/Products/sse/products-changes", HttpCompletionOption.ResponseHeadersRead);
                Assert.Equal("text/event-stream", stream.Content.Headers.ContentType.MediaType);
                using var reader = new StreamReader(await stream.Content.ReadAsStreamAsync());

                // The stream is already open before this change, so its update event is not
                // missed.
                await api.PostAsync("/api/Products/B2/DESCRIPTION/Blueberry", null);
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                string line;
                // Skips other lines until an update event arrives, and the 10-second token ends
                // the read if none comes.
                do
                {
                    line = await reader.ReadLineAsync(timeout.Token);
                }
                while (!line.Contains("\"update\""));
                // An event line is "data: " followed by JSON whose data property holds the changed
                // row.
                JsonElement data = Json(line.Substring("data: ".Length)).GetProperty("data");
                Assert.Equal("Blueberry", data.GetProperty("DESCRIPTION").GetString());
                Assert.True(long.Parse(await api.GetStringAsync("/api/Products/changedat")) > before);
            }
        }

        [Fact]
        public void DecimalsTakeAPointOrACommaAndEmptyTextIsNoValue()
        {
            // Starts at 7 to show that each success overwrites the value and a failure leaves the
            // last one.
            decimal value = 7;
            Assert.True(EslService.TryParseProductDecimal("1,5", ref value));
            Assert.Equal(1.5m, value);
            // In both mixed forms the separator that comes last is the decimal one: "1.234,5"
            // reads as 1234.5 and " -1,234.5 " as -1234.5, with the surrounding spaces ignored.
            Assert.True(EslService.TryParseProductDecimal("1.234,5", ref value));
            Assert.Equal(1234.5m, value);
            Assert.True(EslService.TryParseProductDecimal(" -1,234.5 ", ref value));
            Assert.Equal(-1234.5m, value);
            // Trailing text makes the parse fail, and value keeps -1234.5.
            Assert.False(EslService.TryParseProductDecimal("1.5 EUR", ref value));
            Assert.Equal(-1234.5m, value);
            // Empty text becomes DBNull rather than zero, while text that cannot be read throws
            // FormatException.
            Assert.Equal(DBNull.Value, ProductTableHelper.ConvertProductValue("", typeof(int)));
            Assert.Throws<FormatException>(() => ProductTableHelper.ConvertProductValue("x", typeof(double)));
        }
    }
}
