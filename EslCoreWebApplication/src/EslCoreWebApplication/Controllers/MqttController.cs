/*
 * Serves the MQTT broker settings page for administrators, but every action answers 404 unless the
 * system runs in BLE-only mode. Index reads the live connection state and last error from
 * EbsController.MqttBroker. The two POST actions write the shared application settings, save them
 * and restart the broker, so changes apply at once.
 */
using Mivanix.EslControl;
using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using Properties = Mivanix.EslControl.Properties;

namespace EslCoreWebApplication.Controllers
{
    public class MqttController : Controller
    {
        [Permissions(Permission.Administrator)]
        public IActionResult Index()
        {
            // The page is hidden with a 404 rather than forbidden when not in BLE-only mode.
            if (!SystemHelper.IsBleOnly)
                return NotFound();
            var model = new MqttBrokerModel();
            // Comparing with true makes a missing broker read as not connected instead of null.
            model.CurrentlyConnected = EbsController.MqttBroker?.Connected == true;
            model.LastConnectionError = EbsController.MqttBroker?.LastConnectionError;
            return View(model);
        }

        [Permissions(Permission.SetConfiguration)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SubmitConnection(MqttBrokerModel input)
        {
            if (!SystemHelper.IsBleOnly)
                return NotFound();

            if (!ModelState.IsValid)
                return BadRequest("Cannot process input");

            // An empty password field keeps the stored password, so other fields can be edited
            // without retyping it.
            var finalPassword = string.IsNullOrEmpty(input.Password) ? Properties.Settings.Default.DecryptedMqttPassword : input.Password;
            
            Properties.Settings.Default.MqttEnabled = input.Enabled;
            Properties.Settings.Default.MqttBrokerHost = input.BrokerHost.Trim();
            Properties.Settings.Default.MqttUseTls = input.UseTls;
            Properties.Settings.Default.MqttBrokerPort = input.Port;
            Properties.Settings.Default.MqttUsername = input.Username;
            Properties.Settings.Default.DecryptedMqttPassword = finalPassword;
            Properties.Settings.Default.MqttClientId = input.ClientId;
            // Settings are saved before the restart, so the restarted broker uses the values just
            // written.
            Properties.SettingsManager.Save();
            EbsController.RestartMqttBroker();

            return RedirectToAction(nameof(Index));
        }

        [Permissions(Permission.SetConfiguration)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ClearSettings()
        {
            if (!SystemHelper.IsBleOnly)
                return NotFound();

            // Resets to a disabled state with TLS on and port 8883, the standard port for MQTT
            // over TLS.
            Properties.Settings.Default.MqttEnabled = false;
            Properties.Settings.Default.MqttBrokerHost = string.Empty;
            Properties.Settings.Default.MqttUseTls = true;
            Properties.Settings.Default.MqttBrokerPort = 8883;
            Properties.Settings.Default.MqttUsername = "";
            Properties.Settings.Default.DecryptedMqttPassword = "";
            Properties.Settings.Default.MqttClientId = "";
            Properties.SettingsManager.Save();
            EbsController.RestartMqttBroker();

            return Json(Ok());
        }
        
    }
}
