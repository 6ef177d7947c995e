using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using System;
using System.Collections.Specialized;
using System.Linq;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Provides endpoints for the application settings
    /// </summary>
    [Route("api/Settings")]
    [Route("api/v{version:apiVersion}/Settings")]
    [ApiController]
    [ApiVersion("1.0")]
    [FormatFilter]
    public class SettingsV1Controller : ControllerBase
    {
        #region GET

        /// <summary>
        /// Gets a list of all of the application settings
        /// Isn't adhering to official RESTfull api standards because this kind of data should only ever be served by this machine
        /// </summary>
        /// <returns>Alphabetical list of all App.config settings</returns>
        [ApiKey(Permission.ModifySettings)]
        [HttpGet("Application")]
        public ActionResult GetAllApplicationSettings()
        {
            try
            {
                var settings = SettingsManager.GetAllSettings();
                return Ok(settings);
            }
            catch (Exception ex)
            {
                return StatusCode(500, "Error retrieving settings: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the value of the specified application setting
        /// Isn't adhering to official RESTfull api standards because this kind of data should only ever be served by this machine
        /// </summary>
        /// <param name="name">Case Sensitive setting name as received from the getAllApplicationSettings details method</param>
        /// <returns>Matching setting value</returns>
        [ApiKey(Permission.ModifySettings)]
        [HttpGet("Application/{name}")]
        public ActionResult GetApplicationSetting(string name)
        {
            try
            {
                // Null is returned for a missing setting; if the lookup throws, the catch also
                // answers 404.
                var property = SettingsManager.GetPropertyValue<object>(name);
                if (property == null)
                {
                    return NotFound("Setting '" + name + "' not found");
                }

                // Handle string collections specially
                if (property is StringCollection collection)
                {
                    // StringCollection values are returned as a JSON array instead of their type
                    // name from ToString.
                    return Ok(collection.Cast<string>().ToArray());
                }

                return Ok(property.ToString());
            }
            catch (Exception)
            {
                return NotFound("Setting '" + name + "' not found");
            }
        }

        #endregion GET

        #region POST

        /// <summary>
        /// Sets the application setting specified from the bottom up (ex. int to bool, will always attempt to convert)
        /// </summary>
        /// <param name="name">Case Sensitive setting name as received from the getAllApplicationSettings details method</param>
        /// <param name="value">value to attempt to convert to actual underlying variable type</param>
        /// <returns>Success response or exception message as string</returns>
        [ApiKey(Permission.ModifySettings)]
        [HttpPost("Application/{name}/{value}")]
        public ActionResult SetApplicationSetting(string name, string value)
        {
            try
            {
                // The current value is read first so its runtime type can drive the conversion; a
                // setting whose value is null cannot be set here.
                var property = SettingsManager.GetPropertyValue<object>(name);
                if (property == null)
                {
                    return NotFound("Setting '" + name + "' not found");
                }

                // Hidden settings exist but are refused for writing, after the existence check.
                if (SettingsManager.HiddenSettings.Contains(name))
                {
                    return BadRequest($"Setting '{name}' is read-only and cannot be edited through this endpoint");
                }

                if (string.IsNullOrEmpty(value))
                {
                    return NotFound("value can't be null or empty");
                }

                // Convert string value to appropriate type
                Type targetType = property.GetType();
                object convertedValue;

                if (targetType.IsEnum)
                {
                    // Enum names are matched ignoring case, and numeric strings are accepted as
                    // well.
                    convertedValue = Enum.Parse(targetType, value, true);
                }
                else
                {
                    // Conversion is culture invariant. For example, "true" becomes a bool, "12" an
                    // int and "00:05:00" a TimeSpan; invalid text throws and ends in the 404 below.
                    convertedValue = StringCaster.Cast(value, targetType);
                }

                SettingsManager.SetPropertyValue(name, convertedValue);
                // The value is saved before the side effect below, so the GUI flag is changed only
                // after it has been stored.
                SettingsManager.Save();

                if (name.Equals(nameof(DatabaseSettings.Default.Settings.DisabledGUI), StringComparison.InvariantCultureIgnoreCase))
                {
                    // The setting's type is converted to bool here, so this cast relies on
                    // DisabledGUI being a bool setting.
                    EslController.Headless_Operation = (bool)convertedValue;
                }
                
                return Ok($"'{name}' changed to {convertedValue}");
            }
            catch (Exception ex)
            {
                return NotFound("Failed to update setting '" + name + "': " + ex.Message);
            }
        }

        #endregion POST
    }
}
