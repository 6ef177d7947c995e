using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Mivanix.EslControl
{
    public static class EnumHelper<T> where T : struct, Enum
    {
        /// <summary>
        /// The text of the member's [Display] attribute named by property (Name, ShortName,
        /// Description, Prompt or GroupName; localized when the attribute has a ResourceType).
        /// Without one, the member name when fallbackToName is set, else an empty string.
        /// </summary>
        public static string GetDisplayValue(T value, string property, bool fallbackToName)
        {
            DisplayAttribute display = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => value.Equals(f.GetValue(null)))
                .Select(f => f.GetCustomAttribute<DisplayAttribute>())
                .FirstOrDefault(a => a != null);
            string text = display == null ? null : property switch
            {
                nameof(DisplayAttribute.Name) => display.GetName(),
                nameof(DisplayAttribute.ShortName) => display.GetShortName(),
                nameof(DisplayAttribute.Description) => display.GetDescription(),
                nameof(DisplayAttribute.Prompt) => display.GetPrompt(),
                nameof(DisplayAttribute.GroupName) => display.GetGroupName(),
                _ => throw new ArgumentException("Unknown display property: " + property, nameof(property)),
            };
            return text ?? (fallbackToName ? value.ToString() : string.Empty);
        }
    }
}
