using Asp.Versioning;
using Mivanix.EslControl;
using EslCoreWebApplication.Security.ApiKey;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// V1 of the Logs controller, for access to log tables.
    /// </summary>
    [ApiVersion("1.0")]
    [Route("api/Logs")]
    [Route("api/v{version:apiVersion}/Logs")]
    [ApiController]
    [FormatFilter]
    public class LogsV1Controller : ControllerBase
    {
        /// <summary>
        /// Returns latest 100 entries of the selected log.
        /// </summary>
        /// <remarks>
        /// - Client sends:
        ///   - HTTP GET header, with the minimum required <see cref="Permission.ReadLogging">l</see> permission.
        ///   
        /// - Server responds with a collection of log entries, depending on the log type selected.
        /// </remarks>
        /// <param name="name">Name of the log as returned by <seealso cref="EslController.Logs"/>.</param>
        [ApiKey(Permission.ReadLogging)]
        [HttpGet("{name}")]
        public ActionResult GetLog(string name)
        {
            // Without paging parameters this gives the first page of 100 entries.
            return GetLog(name, 100, 0);
        }

        /// <summary>
        /// Returns latest <paramref name="itemsPerPage"/> entries of the selected log.
        /// </summary>
        /// <remarks>
        /// - Client sends:
        ///   - HTTP GET header, with the minimum required <see cref="Permission.ReadLogging">l</see> permission.
        ///   
        /// - Server responds with a collection of log entries, depending on the log type selected.
        /// </remarks>
        /// <param name="name">Name of the log as returned by <seealso cref="EslController.Logs"/>.</param>
        /// <param name="itemsPerPage">The number of log entries per page.</param>
        [ApiKey(Permission.ReadLogging)]
        [HttpGet("{name}/{itemsperpage}")]
        public ActionResult GetLog(string name, int itemsPerPage)
        {
            return GetLog(name, itemsPerPage, 0);
        }

        /// <summary>
        /// Returns page <paramref name="pagenr"/>, showing <paramref name="itemsPerPage"/> entries of the selected log.
        /// </summary>
        /// <remarks>
        /// - Client sends:
        ///   - HTTP GET header, with the minimum required <see cref="Permission.ReadLogging">l</see> permission.
        ///   
        /// - Server responds with a collection of log entries, depending on the log type selected.
        /// </remarks>
        /// <param name="name">Name of the log as returned by <seealso cref="EslController.Logs"/>.</param>
        /// <param name="itemsPerPage">The number of log entries per page.</param>
        /// <param name="pagenr">The page number to show starting at 0.</param>
        [ApiKey(Permission.ReadLogging)]
        [HttpGet("{name}/{itemsperpage}/{pagenr}")]
        public ActionResult GetLog(string name, int itemsPerPage, int pagenr)
        {
            var serialDT = new SerializableDataTable();
            // The list of allowed names shown in errors includes EslKeys only on BLE-only systems.
            var blePostfixOption = SystemHelper.IsBleOnly ? "EventLog, ChangeLog, LogMessages, LabelStatus, BaseStationStatus, Images and EslKeys" : "EventLog, ChangeLog, LogMessages, LabelStatus, BaseStationStatus and Images";
            
            // Name must match a logging option
            if (!Enum.TryParse(name, true, out LogTableHelper.LoggingTables selectedLog))
            {
                return NotFound($"Unknown log '{name}', available options are {blePostfixOption}");
            }

            // A table that exists but is hidden gets the same 404 as an unknown name, so the
            // response does not show that it exists.
            if (!LogTableHelper.IsLogTableVisible(selectedLog))
            {
                return NotFound($"Unknown log '{name}', available options are {blePostfixOption}");
            }

            // Adapter 0 is the general log table; only ChangeLog switches to adapter 1.
            int dataAdapter = 0; // log table
            bool useReceiveTime = false;
            // Copies passed by ref; GetLog can replace them with the page and page size it
            // actually used, and those values go back in the response headers.
            int resultOverpagenr = pagenr;
            int resultOveritemsPerPage = itemsPerPage;

            switch (selectedLog)
            {
                case LogTableHelper.LoggingTables.ChangeLog:
                    dataAdapter = 1; // change log table
                    // These tables are read by receive time instead of the default time column.
                    useReceiveTime = true;
                    break;
                case LogTableHelper.LoggingTables.LabelStatus:
                    useReceiveTime = true;
                    break;
                case LogTableHelper.LoggingTables.BaseStationStatus:
                    useReceiveTime = true;
                    break;
                default:
                    break;
            }

            int totalItems = 0, totalPages = 0;
            // The raw name from the route is passed on, not the parsed enum value, so the helper
            // sees the casing the client used.
            DataTable dt = LogTableHelper.GetLog(name, dataAdapter, useReceiveTime, ref resultOverpagenr, ref resultOveritemsPerPage, out totalItems, out totalPages, null, -1);
            if (dt != null)
            {
                serialDT.WrappedData = dt;
                // The headers carry the page and page size that were actually applied, which can
                // differ from what the client asked for.
                Response.Headers.Append("x-items-per-page", resultOveritemsPerPage.ToString());
                Response.Headers.Append("x-page-number", resultOverpagenr.ToString());

                return Ok(serialDT);
            }

            // A null table gives 204 with no headers set; the page counts filled in above are
            // never returned to the client.
            return NoContent();
        }
    }
}
