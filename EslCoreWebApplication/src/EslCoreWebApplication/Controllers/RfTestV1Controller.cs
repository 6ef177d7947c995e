using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using System;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Provides rf connectivity test functions
    /// </summary>
    [Route("api/rftest")]
    [Route("api/v{version:apiVersion}/rftest")]
    [ApiController]
    [ApiVersion("1.0")]
    [FormatFilter]
    public class RfTestV1Controller : ControllerBase
    {
        /// <summary>
        /// The shared service is read from Program.MainService, as in ProductsV1Controller.
        /// </summary>
        private readonly EslService MainService = EslCoreWebApplication.Program.MainService;

        #region GET

        /// <summary>
        /// Test the connectivity of an ESL
        /// </summary>
        /// <param name="mac">ESL MAC</param>
        /// <param name="time">The amount of cycles that should be sent (um = PERIODS), 1-9999</param>
        /// <param name="channel">0-3 for AM, 8-15 FM, 15-22 FSK</param>
        /// <param name="mode">RfTestMode name or number (e.g. NO_MODULATION or 6)</param>
        /// <param name="on_time">ESL3 on_time (0-249)</param>
        /// <param name="off_time">ESL3 off_time (0-249)</param>
        /// <returns>EslApiServerObject containing result or exception message if any</returns>
        [ApiKey(Permission.TestRF)]
        [HttpGet("{mac}/{time}/{channel}/{mode}/{on_time}/{off_time}")]
        public EslServerApiObject RfTest(string mac, UInt16 time, byte channel, string mode, byte on_time, byte off_time)
        {
            try
            {
                // "REST API" is passed as the source of the test request. Out-of-range values are
                // left to the service; the route types only enforce byte and UInt16 ranges.
                return MainService.RfTest(mac, time, channel, mode, on_time, off_time, "REST API");
            }
            catch (Exception ex)
            {
                // On failure a test-action object with the MAC is still returned, so clients
                // always get the same response type.
                return new EslServerApiObject(ESL_ACTION.ESL_TEST, mac, "ERROR: " + ex.Message, null);
            }
        }

        #endregion GET
    }
}
