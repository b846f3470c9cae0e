/*
 * Keeps one local account in Store as a username, a random 16-byte salt and a 32-byte
 * PBKDF2-SHA256 hash, and checks logins against them. A one-time recovery code is stored only as
 * its SHA-256 hex digest. Recover compares that digest in fixed time, resets the password for the
 * stored user, then clears the digest.
 */
using System.Security.Cryptography;
using System.Text;

namespace SelnoVel;

internal static class UserSecurity
{
    private const int Iterations = 220000;

    public static bool Configured =>
        !string.IsNullOrEmpty(Store.Get("auth_hash")) &&
        !string.IsNullOrEmpty(Store.Get("auth_salt"));

    public static void SetPassword(string username, string password)
    {
        // Only the length of the password is checked, so a single space is accepted.
        if (string.IsNullOrWhiteSpace(username) || password.Length < 1)
            throw new Exception("Kullanıcı adı ve en az 1 karakterlik şifre gerekli.");

        byte[] salt = RandomNumberGenerator.GetBytes(16);
        byte[] hash = Hash(password, salt);
        Store.Set("auth_user", username.Trim());
        Store.Set("auth_salt", Convert.ToBase64String(salt));
        Store.Set("auth_hash", Convert.ToBase64String(hash));
    }

    public static bool HasRecovery => !string.IsNullOrEmpty(Store.Get("auth_recovery_hash"));

    public static string CreateRecovery()
    {
        // 12 random bytes give a 24-character uppercase hex code. Recover upper-cases its input,
        // so a code typed in lowercase still matches.
        string code = Convert.ToHexString(RandomNumberGenerator.GetBytes(12));
        Store.Set("auth_recovery_hash", Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code))));
        return code;
    }

    public static bool Recover(string code, string newPassword)
    {
        if (!HasRecovery || newPassword.Length < 1) return false;
        byte[] saved = Convert.FromHexString(Store.Get("auth_recovery_hash"));
        byte[] input = SHA256.HashData(Encoding.UTF8.GetBytes(code.Trim().ToUpperInvariant()));
        if (!CryptographicOperations.FixedTimeEquals(saved, input)) return false;
        SetPassword(Store.Get("auth_user"), newPassword);
        // Clearing the digest makes HasRecovery false, so each recovery code works only once.
        Store.Set("auth_recovery_hash", "");
        return true;
    }

    public static bool Check(string username, string password)
    {
        // The username comparison trims the input and ignores case. The password is hashed exactly
        // as typed.
        if (!Configured || !string.Equals(Store.Get("auth_user"), username.Trim(), StringComparison.OrdinalIgnoreCase)) return false;
        try
        {
            // Corrupt base64 in the store makes Check return false instead of throwing.
            byte[] expected = Convert.FromBase64String(Store.Get("auth_hash"));
            byte[] actual = Hash(password, Convert.FromBase64String(Store.Get("auth_salt")));
            return CryptographicOperations.FixedTimeEquals(expected, actual);
        }
        catch { return false; }
    }

    private static byte[] Hash(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
}
