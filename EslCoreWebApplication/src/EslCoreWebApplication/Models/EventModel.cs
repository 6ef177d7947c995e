/*
 * Form model for one event rule: its trigger source, event, action with request parameters,
 * headers and body, and a list of conditions.
 */
namespace EslCoreWebApplication.Models
{
    using Mivanix.EslControl;
    using System.Collections.Generic;

    public class EventModel
    {
        public int ID { get; set; }
        public bool Enabled { get; set; }
        public TriggerSource TriggerSource { get; set; }
        public ActionEvent Event { get; set; }
        public string? ConditionType { get; set; }
        public string? Action { get; set; }
        public string? Parameters { get; set; }
        public string? Headers { get; set; }
        public string? Body { get; set; }
        public List<(int logic, string field, int condition, string val, int seconds)> Conditions { get; set; } = [];
    }
}
