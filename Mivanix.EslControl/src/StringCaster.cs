using System.ComponentModel;

namespace Mivanix.EslControl
{
    public static class StringCaster
    {
        /// <summary>
        /// Converts a posted string to type (culture invariant). Null or blank gives null for
        /// reference and nullable types; a checkbox's "on"/"off" is a bool. A value that does not
        /// convert, or a blank one for a value type, throws a FormatException.
        /// </summary>
        public static object Cast(string value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return value;
            }
            if (string.IsNullOrWhiteSpace(value))
            {
                return target != type || !type.IsValueType ? null : throw new FormatException("A " + target.Name + " value is required.");
            }
            if (target == typeof(bool) && (value == "on" || value == "off"))
            {
                return value == "on";
            }
            try
            {
                return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(value.Trim());
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException || ex is OverflowException)
            {
                throw new FormatException("'" + value + "' is not a valid " + target.Name + ".", ex);
            }
        }
    }
}
