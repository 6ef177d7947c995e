using System.Data;
using Mivanix.EslControl;

namespace EslCoreWebApplication
{
    /// <summary>
    /// A role's permissions as the role editor shows them, and the roles that hold given permissions.
    /// </summary>
    public class Authorization
    {
        /// <summary>Keyed by Permission name, in the order given.</summary>
        public Dictionary<string, PermObj> verbosePermissions { get; }

        public Authorization(Dictionary<Permission, bool> permissions)
        {
            verbosePermissions = permissions.ToDictionary(p => p.Key.ToString(), p => new PermObj(p.Key, p.Value));
        }

        /// <summary>
        /// The names of the roles that hold every one of the permissions.
        /// </summary>
        public static IEnumerable<string> GetRoles(params Permission[] permissions)
        {
            return TableHelper.Roles.Rows.Cast<DataRow>()
                .Where(role => permissions.All(p => PermissionHelper.HasPermissions(role, p)))
                .Select(role => Convert.ToString(role["ROLE"]))
                .ToList();
        }
    }
}
