using System.Reflection;

namespace Mivanix.EslControl
{
    public static class DictionaryHelper<T>
    {
        /// <summary>
        /// The public readable instance properties of obj by name.
        /// </summary>
        public static Dictionary<string, object> ObjectAsDictionary(T obj)
        {
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => p.GetValue(obj));
        }
    }
}
