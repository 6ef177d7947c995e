/*
 * Serves the event handler pages by reading rules from the shared TableHelper.EventActions
 * DataTable and turning each row into an EventModel for partial views. Reads go through
 * ParseDatarowToEventmodel, which decrypts the HEADERS and BODY columns, and Save encrypts them
 * again before writing. Save and Delete each push one row to the database through
 * DatabaseHelper.UpdateData, then call EventActionHelper.ReadEventActionTable so the handlers are
 * re-read only after the write.
 */
using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;



namespace EslCoreWebApplication.Controllers
{
	public class EventHandlerController : Controller
	{
		// GET: EventHandler
		[Permissions(Permission.EVENT_VIEW_EVENTHANDLERS)]
		public IActionResult Index()
		{
			return View();
		}

		[Permissions(Permission.EVENT_VIEW_EVENTHANDLERS)]
		[HttpGet]
		public IActionResult GetEvents()
		{
			DataTable eventActions = TableHelper.EventActions;

			// Create the list that will hold all the events to be shown on the page
			List<EventModel> Events = new List<EventModel>();

			if (eventActions != null)
			{
				// Rows are ordered by TRIGGER and then by EVENT, so handlers sharing a trigger
				// appear together in the list.
				var query = eventActions.Rows.Cast<DataRow>()
										.OrderBy(p => p["TRIGGER"]).ThenBy(p => p["EVENT"]);

				// Format all the rows in the table as Event object and add it to the Events list
				if (eventActions != null)
				{
					foreach (DataRow row in query)
					{
						EventModel curEvent = ParseDatarowToEventmodel(row);
						Events.Add(curEvent);
					}
				}
			}

			// Return the partial view with all the events. This will be embedded in the index view
			return PartialView("_EventPartial", Events);
		}

		[Permissions(Permission.EVENT_VIEW_EVENTHANDLERS)]
		[HttpGet]
		public IActionResult GetEvent(int ID)
		{
			DataTable eventActions = TableHelper.EventActions;

			// This check is used to create a new event.
			if (ID == -1)
			{
				int valueOut = 0;
				// A new handler gets the ID of the last row plus one, for example 7 becomes 8. An
				// empty table, or a last ID that is not an integer, gives 0. The last row in table
				// order is used, not the highest ID.
				if (eventActions.Rows.Count > 0 && int.TryParse(eventActions.Rows[eventActions.Rows.Count - 1]["ID"].ToString(), out valueOut))
				{
					return PartialView("_EventConditionsPartial", new EventModel() { ID = valueOut + 1 });
				}
				return PartialView("_EventConditionsPartial", new EventModel() { ID = 0 });
			}

			// Otherwise get to correct event.
			DataRow Row = eventActions.Rows.Find(ID);
			// Find searches by the table's primary key, and an unknown ID returns a 400 instead of
			// an empty form.
			if (Row == null) return BadRequest("No eventhandler with this ID could be found"); // Found no row with the ID
			EventModel eventModel = ParseDatarowToEventmodel(Row);
			return PartialView("_EventConditionsPartial", eventModel);
		}

		/// <summary>
		/// Converts one stored row into an EventModel. A DBNull in TRIGGER or EVENT becomes enum
		/// value 0, while a name the enum does not define makes Enum.Parse throw.
		/// </summary>
		private static EventModel ParseDatarowToEventmodel(DataRow Row)
		{
			int ID = Convert.ToInt32(Row["ID"]);

			// Only DBNull or the text "0" count as disabled; "1", "true" or any other value
			// enables the handler.
			bool Enabled = !(Row["ENABLED"] is DBNull) && !(Row["ENABLED"].ToString().Equals("0"));
			TriggerSource Trigger = Row["TRIGGER"] is DBNull ? 0 : (TriggerSource)Enum.Parse(typeof(TriggerSource), (string)Row["TRIGGER"]);
			ActionEvent Event = Row["EVENT"] is DBNull ? 0 : (ActionEvent)Enum.Parse(typeof(ActionEvent), (string)Row["EVENT"]);

			string rawCondition = Row["CONDITION"] is DBNull ? string.Empty : (string)Row["CONDITION"];

			var conditions = !string.IsNullOrEmpty(rawCondition) ? Condition.GetSelectionsList(rawCondition) : new List<(int condition, string conditionText, int indexOfCondition, string indexOfConditionText, int value)>();

			string action = Row["ACTION"] is DBNull ? string.Empty : (string)Row["ACTION"];
			string parameters = Row["PARAMETERS"] is DBNull ? string.Empty : (string)Row["PARAMETERS"];
			// HEADERS and BODY are optional columns. When present their stored values are
			// decrypted, and when absent the model gets empty strings.
			string headers = Row.Table.Columns.Contains("HEADERS") ? EventActionHelper.DecryptSensitiveValue(Row["HEADERS"]) : string.Empty;
			string body = Row.Table.Columns.Contains("BODY") ? EventActionHelper.DecryptSensitiveValue(Row["BODY"]) : string.Empty;

			// ConditionType is "Any" when the stored text joins conditions with " OR ", and "All"
			// otherwise.
			return new()
			{
				ID = ID,
				Enabled = Enabled,
				TriggerSource = Trigger,
				Event = Event,
				ConditionType = rawCondition.Contains(" OR ") ? "Any" : "All",
				Conditions = conditions,
				Action = action,
				Parameters = parameters,
				Headers = headers,
				Body = body,
			};
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[Permissions(Permission.EVENT_CHANGE_EVENTHANDLERS)]
		public IActionResult Save(int ID, bool eventEnabled, bool or, string trigger, string Event, string action, string parameters, string headers, string body, ICollection<string[]> conditions)
		{
			List<(bool Negative, string conditions, bool relativeTime, string value, int tolerance)> cons;
			try
			{
				// Malformed condition input raises ArgumentException here, and its message is
				// returned as a 400 before anything is written.
				cons = Condition.ParseConditions(conditions);
			}
			catch (ArgumentException ex)
			{
				return BadRequest(ex.Message);
			}


			string condition = Condition.GetCondition(or, cons);

			// Unrecognised trigger text falls back to enum value 0 and an unrecognised event to
			// LABEL_ACTION_ACTIVATED, so a bad post still saves a row rather than failing.
			TriggerSource triggerSource = Enum.TryParse(trigger, out TriggerSource triggerOut) ? triggerOut : 0;
			ActionEvent triggerEvent = Enum.TryParse(Event, out ActionEvent activationOut) ? activationOut : ActionEvent.LABEL_ACTION_ACTIVATED;

			DataTable eventTable = TableHelper.EventActions;
			DataRow Row = eventTable.Rows.Find(ID);

			bool isnew = false;
			if (Row == null)
			{
				Row = eventTable.NewRow();
				isnew = true;
			}

			Row["ENABLED"] = eventEnabled ? 1 : 0;
			Row["TRIGGER"] = triggerSource.ToString();
			Row["EVENT"] = triggerEvent.ToString();
			Row["CONDITION"] = condition ?? "";
			Row["ACTION"] = action ?? "";
			Row["PARAMETERS"] = parameters ?? "";
			if (Row.Table.Columns.Contains("HEADERS"))
			{
				Row["HEADERS"] = EventActionHelper.EncryptSensitiveValue(headers);
			}

			if (Row.Table.Columns.Contains("BODY"))
			{
				Row["BODY"] = EventActionHelper.EncryptSensitiveValue(body);
			}
			
			// A new row is added to the table before the update so its RowState is Added instead
			// of Detached. An edited existing row reports Modified, and that state is passed to
			// UpdateData.
			if (isnew) eventTable.Rows.Add(Row);
			DatabaseHelper.UpdateData(Settings.Default.SqlEventActionTable, Row, Row.RowState);
			EventActionHelper.ReadEventActionTable();

			return Json(Ok());
		}

		[HttpDelete]
		[ValidateAntiForgeryToken]
		[Permissions(Permission.EVENT_CHANGE_EVENTHANDLERS)]
		public IActionResult Delete(int ID)
		{
			DataRow Row;

			// Any exception from the lookup, such as a table without a primary key, becomes a 400
			// asking the user to reload.
			try
			{
				Row = TableHelper.EventActions.Rows.Find(ID); 
				if (Row == null) return BadRequest("No eventhandler with this ID could be found");
			}
			catch
			{
				return BadRequest("Error while searching for the event in the database. Please reload the page and try again.");
			}

			// The row is passed with an explicit Deleted state while it is still in the in-memory
			// table, and ReadEventActionTable then re-reads the handlers.
			DatabaseHelper.UpdateData(Settings.Default.SqlEventActionTable, Row, DataRowState.Deleted);
			EventActionHelper.ReadEventActionTable();
			
			return Json(Ok());
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[Permissions(Permission.EVENT_CHANGE_EVENTHANDLERS)]
		public IActionResult TriggerActionsEnabledSetting(bool settingVal)
		{
			try
			{
				// The flag lives in Settings.Default and is persisted by SettingsManager.Save. A
				// failure is logged with its detail, while the client gets only a generic 400.
				Settings.Default.TriggerActionsEnabled = settingVal;
				SettingsManager.Save();
				return Json(Ok());
			}
			catch (Exception ex)
			{
				EslController.LogException("Could not save Settings file: setTriggerActionsEnabled. Internal: " + ex.Message);
				return BadRequest("An unknown exception occurred changing the Event Handler setting.");
			}
		}
	}


}
