using System.Data;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Reads the rights of roles. A permission column left NULL follows the role's Admin right.
    /// </summary>
    public static class PermissionHelper
    {
        /// <summary>Every permission granted: the map given where no account can be checked.</summary>
        public static Dictionary<Permission, bool> GodMode
        {
            get { return Enum.GetValues<Permission>().Distinct().ToDictionary(p => p, p => true); }
        }

        public static bool HasPermissions(DataRow role, Permission permission)
        {
            if (role == null)
            {
                return false;
            }
            string column = permission.ToString();
            if (role.Table.Columns.Contains(column) && !(role[column] is DBNull))
            {
                return DatabaseHelper.ReadDatabaseBool(role[column]);
            }
            return permission != Permission.Admin && HasPermissions(role, Permission.Admin);
        }

        public static bool RoleIsAdmin(string role)
        {
            return !string.IsNullOrEmpty(role) && HasPermissions(TableHelper.Roles.Rows.Find(role), Permission.Admin);
        }

        /// <summary>
        /// The roles row of a user, or null for an unknown user or role.
        /// </summary>
        public static DataRow GetUserRole(string username)
        {
            DataRow user = string.IsNullOrEmpty(username) ? null : TableHelper.Users.Rows.Find(username);
            string role = user == null ? null : Convert.ToString(user["ROLE"]);
            return string.IsNullOrEmpty(role) ? null : TableHelper.Roles.Rows.Find(role);
        }
    }
}
