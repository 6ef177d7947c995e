/*
 * Carries the state the ESL Connect setup page shows: portal links, whether API keys and users are
 * configured, a masked key, and one ESLConnectApiProfileModel per API profile with its role, user
 * and key checks.
 */
namespace EslCoreWebApplication.Models
{
    using System.Collections.Generic;

    public class ESLConnectViewModel
    {
        public string? Endpoint { get; set; }

        public string? ApiKeyPortalUrl { get; set; }

        public string? EwsServerConfigPortalUrl { get; set; }

        public string? EwsApiKeySetupUrl { get; set; }

        public bool HasEwsUsers { get; set; }

        public bool EwsApiKeyConfigured { get; set; }

        public bool WorkspaceApiKeyConfigured { get; set; }

        public string? MaskedWorkspaceApiKey { get; set; }

        /// <summary>
        /// The collection-expression initializers make ApiProfiles and UnexpectedPermissions start
        /// as empty lists rather than null.
        /// </summary>
        public List<ESLConnectApiProfileModel> ApiProfiles { get; set; } = [];

        public int StoredKeyCount { get; set; }

        public bool HasConnectedBleGateway { get; set; }

        public bool CanManageApiProfiles { get; set; }
    }

    public class ESLConnectApiProfileModel
    {
        public string? Name { get; set; }

        public bool CanWrite { get; set; }

        public bool RoleExists { get; set; }

        public bool UserExists { get; set; }

        public bool HasApiKey { get; set; }

        public bool RoleMismatch { get; set; }

        public List<string> UnexpectedPermissions { get; set; } = [];

        /// <summary>
        /// A profile is complete only when its role, user and key all exist and the role matches;
        /// for example, a profile with a key but a mismatched role reports false.
        /// </summary>
        public bool IsComplete => RoleExists && UserExists && HasApiKey && !RoleMismatch;
    }
}
