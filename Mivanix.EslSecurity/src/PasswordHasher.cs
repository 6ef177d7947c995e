/*
 * Hashes and checks passwords through ASP.NET Core Identity's hasher, fixed to the IdentityV3
 * format at 220,000 iterations, with one shared empty credential object passed as the user. Verify
 * also reports when a matching hash should be re-created with the current settings.
 */
using System;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace Mivanix.EslSecurity;

public static class PasswordHasher
{
    private static readonly RecoveryCredential Credential = new();
    /// <summary>
    /// Reading IterationCount here is safe despite its later declaration, because a const is fixed
    /// at compile time.
    /// </summary>
    private static readonly Microsoft.AspNetCore.Identity.PasswordHasher<RecoveryCredential> Hasher = new(
        Options.Create(new PasswordHasherOptions
        {
            CompatibilityMode = PasswordHasherCompatibilityMode.IdentityV3,
            IterationCount = IterationCount
        }));

    private const int IterationCount = 220_000;

    private sealed class RecoveryCredential
    {
    }

    public static string Hash(string password)
    {
        if (password is null)
        {
            throw new ArgumentNullException(nameof(password));
        }

        return Hasher.HashPassword(Credential, password);
    }

    public static bool Verify(string password, string encodedHash)
    {
        return Verify(password, encodedHash, out _);
    }

    public static bool Verify(string password, string encodedHash, out bool needsRehash)
    {
        needsRehash = false;
        // Null passwords and blank hashes fail here without reaching the hasher.
        if (password is null || string.IsNullOrWhiteSpace(encodedHash))
        {
            return false;
        }

        try
        {
            var result = Hasher.VerifyHashedPassword(Credential, encodedHash, password);
            // SuccessRehashNeeded still counts as a match, so the flag lets callers re-hash the
            // password with current settings.
            needsRehash = result == PasswordVerificationResult.SuccessRehashNeeded;
            return result != PasswordVerificationResult.Failed;
        }
        catch (FormatException)
        {
            // A malformed stored hash is reported as a failed match rather than thrown to the
            // caller.
            return false;
        }
    }
}
