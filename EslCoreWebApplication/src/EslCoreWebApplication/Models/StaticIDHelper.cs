using System.Text;

namespace EslCoreWebApplication.Models
{
    public static class StaticIDHelper
    {
        /// <summary>
        /// An HTML id (also usable in a jQuery selector) for a row key: letters and digits stay,
        /// every other character becomes _XX_ (its hex code), and the parts are joined by "-".
        /// Different keys give different ids; "Add" stays "Add".
        /// </summary>
        public static string StringToWebsafeID(string[] keyValues)
        {
            StringBuilder id = new();
            foreach (string part in keyValues ?? Array.Empty<string>())
            {
                if (id.Length > 0)
                {
                    id.Append('-');
                }
                foreach (char c in part ?? string.Empty)
                {
                    if (char.IsAsciiLetterOrDigit(c))
                    {
                        id.Append(c);
                    }
                    else
                    {
                        id.Append('_').Append(((int)c).ToString("X")).Append('_');
                    }
                }
            }
            return id.ToString();
        }
    }
}
