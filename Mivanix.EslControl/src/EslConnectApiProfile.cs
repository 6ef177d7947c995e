namespace Mivanix.EslControl
{
    /// <summary>
    /// The least-privilege accounts the ESLConnect app uses on this server: each profile is a user
    /// and a role of the same name that holds only the API rights the app needs. The full profile
    /// reads and edits product data, updates ESL displays and links and unlinks; the limited one
    /// only reads product data and updates ESL displays.
    /// </summary>
    public class EslConnectApiProfile
    {
        private static readonly Permission[] ReadRights =
        {
            Permission.Api, Permission.ProductInfo, Permission.ProductDataView, Permission.ReadLinkTable, Permission.EBS_Status,
        };

        public static IEnumerable<EslConnectApiProfile> All { get; } = new[]
        {
            new EslConnectApiProfile("ESLConnect-Full", true,
                ReadRights.Concat(new[] { Permission.UploadIds, Permission.ProductDataModify, Permission.WriteLinkTable, Permission.DeleteLinks })),
            new EslConnectApiProfile("ESLConnect-Limited", false, ReadRights),
        };

        private EslConnectApiProfile(string name, bool canWrite, IEnumerable<Permission> permissions)
        {
            Name = name;
            CanWrite = canWrite;
            Permissions = permissions.ToHashSet();
        }

        public string Name { get; }

        /// <summary>True when the profile may change product data and links.</summary>
        public bool CanWrite { get; }

        public ICollection<Permission> Permissions { get; }

        /// <summary>The profile by name (case-insensitive), or null.</summary>
        public static EslConnectApiProfile Find(string name)
        {
            return All.FirstOrDefault(p => string.Equals(p.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Every permission, on when the profile holds it, so a role set from it holds exactly these.</summary>
        public Dictionary<Permission, bool> ToPermissionMap()
        {
            return Enum.GetValues<Permission>().Distinct().ToDictionary(p => p, p => Permissions.Contains(p));
        }
    }
}
