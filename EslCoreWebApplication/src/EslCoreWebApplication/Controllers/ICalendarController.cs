/*
 * Manages iCalendar subscriptions for the web UI. It lists the rows of TableHelper.ICalendarData
 * and adds calendars in steps: Create shows the form, Create POST fetches the URL and renders a
 * preview of one event, CreateFinish shows the validated model again, and SubmitCalendar fetches
 * the calendar and fires the created trigger. Edit and Delete act on one row found by ID. Sync
 * on/off and the link table prefix live in Properties.Settings.Default and are written with
 * SettingsManager.Save. Every POST or DELETE action requires ManageCalendar and an antiforgery
 * token.
 */
using Asp.Versioning;
using EslCoreWebApplication.General;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Microsoft.AspNetCore.Mvc.Rendering;
using Properties = Mivanix.EslControl.Properties;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Holds no instance state; everything shared goes through TableHelper, CalendarHelper,
    /// CalendarCommController and the settings singleton.
    /// </summary>
    public class ICalendarController : Controller
    {

        // GET: ICalendar
        [Permissions(Permission.ControlCalendar)]
        public ActionResult Index()
        {
            // One model is built per DataRow. When the table is null the view gets an empty list
            // rather than an error.
            List<ICalendarModel> activeCalendars = new List<ICalendarModel>();
            if (TableHelper.ICalendarData is not null)
            {
                foreach (DataRow r in TableHelper.ICalendarData.Rows)
                {
                    activeCalendars.Add(new ICalendarModel(r));
                }
            }
            return View(activeCalendars);
        }

        [Permissions(Permission.ManageCalendar)]
        public ActionResult Create(string? CalendarName = null, string? CalendarUrl = null)
        {
            // Query values prefill the form, so a link carrying CalendarName and CalendarUrl opens
            // with them filled in; missing values leave the fields blank.
            return View(new ICalendarModel{ CalendarName = CalendarName, CalendarUrl = CalendarUrl });
        }

        [HttpPost]
        [Permissions(Permission.ManageCalendar)]
        [ValidateAntiForgeryToken]
        public ActionResult Create(ICalendarModel inputCalendar)
        {
            if (ModelState.IsValid)
            {
                (bool success, Ical.Net.Calendar? calendar) = CalendarCommController.TryGetICalendar(inputCalendar.CalendarUrl).GetAwaiter().GetResult();
                if (success is false)
                {
                    ViewData["Error"] = "Connection failed. Please check if the URL is correct, and if it can be reached by the ESL Web Server.";
                    // On failure the partial is rendered with no model, and only the ViewData
                    // error is shown.
                    return PartialView("_PreviewEvent");
                }
                // The null-forgiving operator relies on a true success flag always coming with a
                // non-null calendar.
                Ical.Net.Calendar previewCalendar = calendar!;
                CalendarEvent eventPreview = GetFirstEventForPreview(previewCalendar, inputCalendar.LookaheadTimeSpan, out string errorMessage);
                // Stays empty when the preview event lies inside the requested lookahead.
                ViewData["Error"] = errorMessage;
                return PartialView("_PreviewEvent", eventPreview);
            }
            // An invalid model gets no preview and the browser is sent back to the list.
            return RedirectToAction("Index");
        }

        [HttpPost]
        [Permissions(Permission.ManageCalendar)]
        [ValidateAntiForgeryToken]
        public ActionResult CreateFinish(ICalendarModel inputCalendar)
        {
            if (ModelState.IsValid)
            {
                // Nothing is stored here. The validated model is only echoed back so the user can
                // confirm it before SubmitCalendar.
                return View(inputCalendar);
            }
            //NOTE: this serverside error message is very hard to fathom to find to be the case in the view
            ViewData["Error"] = "Model was not valid. Please try again.";
            return RedirectToAction("Create", "ICalendar");
        }

        [HttpPost]
        [Permissions(Permission.ManageCalendar)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitCalendar(ICalendarModel inputCalendar)
        {
            if (ModelState.IsValid)
            {
                //only now we get the calendar from the Url, cause shit's gotten real :>
                CalendarCommController.GetCalendar(inputCalendar);
                // Runs after GetCalendar has returned, so the created trigger sees the model only
                // once the fetch step is done.
                CalendarCommController.CalendarCreatedTrigger(inputCalendar);
                return RedirectToAction("Index", "ICalendar");
            }
            // An invalid model at the final step produces a 400 with a generic text.
            return BadRequest("Something went wrong");
        }

        [Permissions(Permission.ControlCalendar)]
        // GET: ICalendar/Edit/5
        public ActionResult Edit(int id)
        {
            // The out model is only used when the lookup reports true.
            if (CalendarHelper.TryGetModelById(id, out ICalendarModel? icalModel) is true)
            {
                return View(icalModel);
            }
            return BadRequest("Could not find the Calendar. Your database connection may have been lost, or the database has been corrupted.");
        }

        [HttpPost]
        [Permissions(Permission.ManageCalendar)]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(int id, ICalendarModel inputCalendar)
        {
            // DataTable.Select needs an existing table. An empty table is treated the same as a
            // missing one and falls through to the final 400.
            if ((TableHelper.ICalendarData is not null) && TableHelper.ICalendarData.Rows.Count > 0)
            {
                // The id is an int, so the filter is a plain numeric comparison such as "ID = 5".
                DataRow[] activeRule = TableHelper.ICalendarData.Select($"ID = {id}");
                // Exactly one match is required: zero means the row is missing, and two or more
                // means IDs are duplicated in the table.
                if (activeRule.Length == 1)
                {
                    // Only a valid model for the calendar of the route is stored.
                    if (!ModelState.IsValid || inputCalendar.ID != id)
                    {
                        return BadRequest("Something went wrong");
                    }
                    // The row is written before the update trigger fires, so the trigger runs
                    // against stored data.
                    inputCalendar.StoreCalendarToDb();
                    CalendarCommController.CalendarUpdatedTrigger(inputCalendar);
                    // Edit re-renders with the submitted model instead of redirecting.
                    return View(inputCalendar);
                }
                else
                {
                    return activeRule.Length == 0 ? BadRequest("The ICalendar was not found in your database. Check for the database connection.") : ((ActionResult)BadRequest("The ICalendar had no unique ID. Your database may have been corrupted."));
                }
            }
            return BadRequest("No ICalendar database found. Did you lose your database connection?");
        }

        [HttpDelete]
        [Permissions(Permission.ManageCalendar)]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            if (CalendarHelper.TryGetModelById(id, out ICalendarModel? icalModel) is true)
            {
                // The removed trigger fires while the row still exists, and only afterwards is the
                // row deleted.
                CalendarCommController.CalendarRemovedTrigger(icalModel);
                icalModel.RemoveCalendarFromDb();
                // The empty 200 response has no body, which fits a script-issued DELETE request.
                return Ok();
            }
            return BadRequest("Could not find the Calendar. Your database connection may have been lost, or the database has been corrupted.");
        }

        [HttpPost]
        [Permissions(Permission.ManageCalendar)]
        [ValidateAntiForgeryToken]
        public ActionResult SyncCalendarsNow()
        {
            // Forcing a sync is refused with a 400 while the saved setting is off.
            if (Properties.Settings.Default.CalendarSyncActive is false)
            {
                return BadRequest("Can't synchronize calendars, syncing is turned off");
            }
            CalendarCommController.ForceSyncOnAllActiveCalendars();
            return RedirectToAction("Index");
        }

        [HttpPost]
        [Permissions(Permission.ManageCalendar)]
        [ValidateAntiForgeryToken]
        public IActionResult CalendarSyncEnabledSetting(bool settingVal)
        {
            try
            {
                // The setting is changed and saved before the sync service is touched. An
                // exception from any of these steps is caught below.
                Properties.Settings.Default.CalendarSyncActive = settingVal;
                Properties.SettingsManager.Save();
                if (Properties.Settings.Default.CalendarSyncActive)
                {
                    // Enabling calls Stop and then Start, so the sync restarts with the new
                    // setting; disabling only calls Stop.
                    CalendarCommController.Stop();
                    CalendarCommController.Start();
                }
                else
                {
                    CalendarCommController.Stop();
                }
                // The OkResult object itself is serialized as the JSON body.
                return Json(Ok());
            }
            catch (Exception ex)
            {
                // The log entry records the requested value and the exception message, while the
                // client only gets a generic 400.
                EslController.LogException("Could not save Settings file; set CalendarSyncEnable to " + settingVal + ". Internal: " + ex.Message);
                return BadRequest("An unknown exception occurred changing the Event Handler setting.");
            }
        }

        /// <summary>
        /// Uses the same calendar list as QuickLinkCalendar, but renders it as a partial for a
        /// modal.
        /// </summary>
        [Permissions(Permission.ControlCalendar)]
        public IActionResult LinkModal() => PartialView("_ESLCalendarLinkPartial", GetICalendarList());

        [Permissions(Permission.ControlCalendar)]
        public IActionResult QuickLinkCalendar()
        {
            return View("QuickLinkCalendar", GetICalendarList());
        }

        /// <summary>
        /// Same loop as Index: one model per row, or an empty list when the table is null.
        /// </summary>
        private static List<ICalendarModel> GetICalendarList()
        {
            List<ICalendarModel> activeCalendars = new List<ICalendarModel>();
            if (TableHelper.ICalendarData is not null)
            {
                foreach (DataRow r in TableHelper.ICalendarData.Rows)
                {
                    activeCalendars.Add(new ICalendarModel(r));
                }
            }
            return activeCalendars;
        }

        [HttpGet]
        [Permissions(Permission.ControlCalendar)]
        public ActionResult IsCalendarPrefixValid(string prefix)
        {
            bool ret = CalendarHelper.IsPrefixValid(prefix, out string errorType);
            // A valid prefix returns 200. An invalid one returns 409 Conflict with the error type
            // as the body.
            return ret == true ? Ok() : StatusCode(409, errorType);
        }

        [HttpGet]
        [Permissions(Permission.ControlCalendar)]
        public IActionResult PrefixEdit(bool fromSwitch = false)
        {
            // The bool itself is the view model.
            return View(fromSwitch);
        }

        [HttpPost]
        [Permissions(Permission.ManageCalendar)]
        [ValidateAntiForgeryToken]
        public IActionResult PrefixEdit(string newPrefix, bool turnOnCalendarSync)
        {
            // The prefix is validated again on the server before it is saved.
            bool ret = CalendarHelper.IsPrefixValid(newPrefix, out string errorType);
            if (ret)
            {
                Properties.Settings.Default.CalendarLinkTablePrefix = newPrefix;
                Properties.SettingsManager.Save();
                if (turnOnCalendarSync)
                {
                    // The returned result is discarded, so if enabling sync fails it is only
                    // logged and the redirect still happens.
                    CalendarSyncEnabledSetting(true);
                }
                return RedirectToAction("PrefixEdit");
            }
            return BadRequest(errorType);
        }

        [HttpPost]
        [Permissions(Permission.ManageCalendar)]
        [ValidateAntiForgeryToken]
        public IActionResult RemoveCalendarPrefix()
        {
            try
            {
                // Resetting writes CalendarHelper.DefaultPrefix. If the save throws, the exception
                // is logged and execution falls through to the 400.
                Properties.Settings.Default.CalendarLinkTablePrefix = CalendarHelper.DefaultPrefix;
                Properties.SettingsManager.Save();
                return Ok();
            }
            catch (Exception ex)
            {
                EslController.LogException("Remove calendar prefix failed. Error: " + ex.Message);
            }
            return BadRequest("Unknown error occurred.");
        }

        /// <summary>
        /// Gets the earliest upcoming event in the calendar to give the user a preview. 
        /// Will look for upcoming event inside given look ahead, then beyond it, then in the past year.
        /// </summary>
        /// <param name="previewCalendar">The calendar to search inside</param>
        /// <param name="requestedLookAhead">The look ahead range. Note that if no event can be found inside this range the first event that can be found will be used as a preview</param>
        /// <param name="errorMessage">A message giving a little detail about whether the preview is from inside the look ahead or outside etc.</param>
        /// <returns>An event, most likely from within the look ahead. If no event is available in the calendar then a fallback event is available,
        /// but it will carry a placeholder summary.
        /// </returns>
        private static CalendarEvent GetFirstEventForPreview(Ical.Net.Calendar previewCalendar, TimeSpan requestedLookAhead, out string errorMessage)
        {
            // An empty message tells the caller the event came from inside the lookahead.
            errorMessage = string.Empty;
            Ical.Net.DataTypes.CalDateTime start = new(DateTime.UtcNow);
            // Occurrences are taken from now up to now plus the lookahead. For example, with a
            // 7-day lookahead only instances starting within the next seven days count.
            var occurrences = previewCalendar.GetOccurrences(start).TakeWhileBefore(new Ical.Net.DataTypes.CalDateTime(DateTime.UtcNow.Add(requestedLookAhead))).ToArray();
            if (occurrences.Length > 0)
            {
                // Only occurrences whose source is a CalendarEvent are kept, and they are sorted
                // by start so the earliest comes first.
                Ical.Net.DataTypes.Occurrence[] sortedOccurrences = occurrences.Where(e => e.Source is CalendarEvent).OrderBy(p => p.Period.StartTime).ToArray();
                if (sortedOccurrences.Length > 0)
                {
                    CalendarEvent calendarEvent = (CalendarEvent)sortedOccurrences[0].Source!;
                    // The source event is changed in place: its Start and End become this
                    // occurrence's period, so a recurring event shows the concrete instance's
                    // times instead of those of the series definition.
                    calendarEvent.Start = sortedOccurrences[0].Period.StartTime;
                    calendarEvent.End = sortedOccurrences[0].Period.EffectiveEndTime;
                    return calendarEvent;
                }
            }
            //Getting events from the requested calendar, outside the look ahead; for preview purposes
            occurrences = previewCalendar.GetOccurrences(start).TakeWhileBefore(new Ical.Net.DataTypes.CalDateTime(DateTime.UtcNow.AddYears(1))).ToArray();
            if (occurrences.Length > 0)
            {
                Ical.Net.DataTypes.Occurrence[] sortedOccurrences = occurrences.Where(e => e.Source is CalendarEvent).OrderBy(p => p.Period.StartTime).ToArray();
                if (sortedOccurrences.Length > 0)
                {
                    errorMessage = "NOTE: this event is not in the requested lookahead period, but beyond that.";
                    CalendarEvent calendarEvent = (CalendarEvent)sortedOccurrences[0].Source!;
                    calendarEvent.Start = sortedOccurrences[0].Period.StartTime;
                    calendarEvent.End = sortedOccurrences[0].Period.EffectiveEndTime;
                    return calendarEvent;
                }
            }
            //We don't have anything ahead, so lets check the past then.
            occurrences = previewCalendar.GetOccurrences(new Ical.Net.DataTypes.CalDateTime(DateTime.UtcNow.AddYears(-1))).TakeWhileBefore(start).ToArray();
            if (occurrences.Length > 0)
            {
                Ical.Net.DataTypes.Occurrence[] sortedOccurrences = occurrences.Where(e => e.Source is CalendarEvent).OrderBy(p => p.Period.StartTime).ToArray();
                if (sortedOccurrences.Length > 0)
                {
                    errorMessage = "NOTE: this is not an upcoming event, but one from the past.";
                    CalendarEvent calendarEvent = (CalendarEvent)sortedOccurrences[0].Source!;
                    calendarEvent.Start = sortedOccurrences[0].Period.StartTime;
                    calendarEvent.End = sortedOccurrences[0].Period.EffectiveEndTime;
                    return calendarEvent;
                }
            }
            errorMessage = "NOTE: There are no events available in this calendar in either past or future";

            // The fallback carries a fixed Uid and spans one year before to one year after now, so
            // a caller always receives an event, even from an empty calendar.
            var fallbackEvent = new CalendarEvent
            {
                Uid = "DEADBEEFDEADBEEFDEADBEEFDEADBEEF",
                Location = "N/A",
                Summary = "No appointments available between",
                Start = new Ical.Net.DataTypes.CalDateTime(DateTime.UtcNow.AddYears(-1)),
                End = new Ical.Net.DataTypes.CalDateTime(DateTime.UtcNow.AddYears(1))
            };

            return fallbackEvent;
        }
    }
}
