/*
 * Declares the states for deployment admin bootstrapping and admin credential lookup, plus an
 * authenticator whose TryAuthenticate reports whether an HTTP request authenticates.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System.Security.Cryptography;

namespace EslCoreWebApplication.General;

public enum DeploymentAdminBootstrapState
{
	Disabled,
	NotInitialized,
	BootstrapPending,
	RecoveryConfigured,
	Invalid
}

public enum DeploymentAdminCredentialStatus
{
	Available,
	Missing,
	Empty,
	Unreadable
}

public interface IEwsRequestAuthenticator
{
	bool TryAuthenticate(HttpContext context);
}
