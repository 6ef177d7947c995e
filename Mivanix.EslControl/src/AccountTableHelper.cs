using System.Data;
using System.Security.Cryptography;
using System.Text;
using Mivanix.EslSecurity;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Writes the users and roles tables of the system database. Passwords are kept as salted
    /// PasswordHasher hashes; API keys (random GUIDs) as their SHA-256, so a key can be looked up
    /// by its hash but never read back.
    /// </summary>
    public static class AccountTableHelper
    {
        public static DataTable UserTable
        {
            get { return TableHelper.Users; }
        }

        public static DataTable RoleTable
        {
            get { return TableHelper.Roles; }
        }

        public static bool HasUsersWithApiKey
        {
            get { return TableHelper.Users.Rows.Cast<DataRow>().Any(r => !string.IsNullOrWhiteSpace(r["APIKEYHASH"] as string)); }
        }

        public static void CreateUser(string username, string password, ushort permissions, string role)
        {
            DatabaseHelper.ExecuteNonQuery("INSERT INTO USERS (USER, PASSWORD, PERMISSIONS, ROLE) VALUES (@p0, @p1, @p2, @p3)",
                username, PasswordHasher.Hash(password), (int)permissions, role);
            TableHelper.ReloadAccounts();
        }

        /// <summary>
        /// Changes the given fields of a user; a null argument leaves its field as it is, and an
        /// unknown (or null) user name changes nothing.
        /// </summary>
        public static void ChangeUser(string username, string password = null, string role = null, string status = null, byte[] image = null,
            string language = null, bool? autoUpdate = null, bool? colorblind = null)
        {
            if (username == null || TableHelper.Users.Rows.Find(username) == null)
            {
                return;
            }
            var fields = new Dictionary<string, object>
            {
                ["PASSWORD"] = password == null ? null : PasswordHasher.Hash(password),
                ["ROLE"] = role,
                ["STATUS"] = status,
                ["IMG"] = image,
                ["LANGUAGE"] = language,
                ["AUTOUPDATE"] = autoUpdate,
                ["COLORBLIND"] = colorblind,
            };
            UpdateUser(username, fields.Where(f => f.Value != null).ToDictionary());
        }

        private static void UpdateUser(string username, Dictionary<string, object> fields)
        {
            if (fields.Count == 0)
            {
                return;
            }
            List<object> values = fields.Values.Append(username).ToList();
            DatabaseHelper.ExecuteNonQuery("UPDATE USERS SET " + string.Join(", ", fields.Keys.Select((k, i) => k + " = @p" + i)) +
                " WHERE USER = @p" + fields.Count, values.ToArray());
            TableHelper.ReloadAccounts();
        }

        public static void DeleteUser(string username)
        {
            DatabaseHelper.ExecuteNonQuery("DELETE FROM USERS WHERE USER = @p0", username);
            TableHelper.ReloadAccounts();
        }

        /// <summary>
        /// Throws when the user is unknown or the password does not match.
        /// </summary>
        public static void VerifyUser(string username, string password)
        {
            DataRow user = username == null ? null : TableHelper.Users.Rows.Find(username);
            if (user == null || !PasswordHasher.Verify(password, user["PASSWORD"] as string, out bool needsRehash))
            {
                throw new UnauthorizedAccessException("Incorrect username or password");
            }
            if (needsRehash)
            {
                ChangeUser(username, password: password);
            }
        }

        /// <summary>
        /// Creates or changes a role: the given permissions are set, the others kept (NULL on a new
        /// role, which then follows its Admin right); a new role goes below the others unless a
        /// hierarchy is given. Without permissions and hierarchy the role is removed.
        /// </summary>
        public static void UpdateRole(string role, Dictionary<Permission, bool> permissions = null, int? hierarchy = null)
        {
            if (permissions == null && hierarchy == null)
            {
                DatabaseHelper.ExecuteNonQuery("DELETE FROM ROLES WHERE ROLE = @p0", role);
            }
            else
            {
                if (TableHelper.Roles.Rows.Find(role) == null)
                {
                    DatabaseHelper.ExecuteNonQuery("INSERT INTO ROLES (ROLE, HIERARCHY) VALUES (@p0, (SELECT IFNULL(MAX(HIERARCHY), -1) + 1 FROM ROLES))", role);
                }
                var fields = (permissions ?? new()).ToDictionary(p => DatabaseHelper.Quote(p.Key.ToString()), p => (object)(p.Value ? 1 : 0));
                if (hierarchy != null)
                {
                    fields["HIERARCHY"] = hierarchy.Value;
                }
                if (fields.Count > 0)
                {
                    DatabaseHelper.ExecuteNonQuery("UPDATE ROLES SET " + string.Join(", ", fields.Keys.Select((k, i) => k + " = @p" + i)) +
                        " WHERE ROLE = @p" + fields.Count, fields.Values.Append(role).ToArray());
                }
            }
            TableHelper.ReloadAccounts();
        }

        /// <summary>
        /// A new random key that no user holds yet; Guid.Empty with a message when none is found.
        /// </summary>
        public static Guid GenerateRandomUniqueApiKey(out string errorMessage)
        {
            errorMessage = null;
            for (int i = 0; i < 10; i++)
            {
                Guid key = Guid.NewGuid();
                if (FindApiKeyUser(HashApiKey(key)) == null)
                {
                    return key;
                }
            }
            errorMessage = "ERROR: No unique API key could be generated";
            return Guid.Empty;
        }

        public static bool StoreApiKeyForUser(string username, Guid key, out string errorMessage)
        {
            errorMessage = null;
            string hash = HashApiKey(key);
            DataRow owner = FindApiKeyUser(hash);
            if (key == Guid.Empty || (owner != null && !string.Equals((string)owner["USER"], username, StringComparison.OrdinalIgnoreCase)))
            {
                errorMessage = "ERROR: This API key cannot be used, generate another one";
                return false;
            }
            if (TableHelper.Users.Rows.Find(username) == null)
            {
                errorMessage = "ERROR: Username unknown";
                return false;
            }
            UpdateUser(username, new() { ["APIKEYHASH"] = hash });
            return true;
        }

        /// <summary>
        /// "OK" when the user's key is gone, otherwise the reason.
        /// </summary>
        public static string RemoveApiKey(string username)
        {
            DataRow user = TableHelper.Users.Rows.Find(username);
            if (user == null)
            {
                return "ERROR: Username unknown";
            }
            if (string.IsNullOrWhiteSpace(user["APIKEYHASH"] as string))
            {
                return "ERROR: This user has no API key";
            }
            DatabaseHelper.ExecuteNonQuery("UPDATE USERS SET APIKEYHASH = NULL WHERE USER = @p0", username);
            TableHelper.ReloadAccounts();
            return "OK";
        }

        /// <summary>
        /// The user that owns the key (any GUID spelling), or null.
        /// </summary>
        public static string RetrieveApiUserName(string apiKey, out DataRow user)
        {
            user = Guid.TryParse(apiKey?.Trim(), out Guid key) && key != Guid.Empty ? FindApiKeyUser(HashApiKey(key)) : null;
            return user?["USER"] as string;
        }

        private static DataRow FindApiKeyUser(string hash)
        {
            return TableHelper.Users.Rows.Cast<DataRow>().FirstOrDefault(r => string.Equals(r["APIKEYHASH"] as string, hash, StringComparison.Ordinal));
        }

        private static string HashApiKey(Guid key)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key.ToString("D").ToUpperInvariant())));
        }
    }
}
