// Stand-in for two .NET members that net48 lacks and Polyfill does not supply:
// RSA.ImportFromPem (read here with BouncyCastle) and Rfc2898DeriveBytes.Pbkdf2.
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

internal static class Net48
{
    public static void ImportFromPem(this RSA rsa, string pem)
    {
        var key = (RsaKeyParameters)new PemReader(new StringReader(pem)).ReadObject();
        rsa.ImportParameters(DotNetUtilities.ToRSAParameters(key));
    }

    extension(Rfc2898DeriveBytes)
    {
        public static byte[] Pbkdf2(string password, byte[] salt, int iterations, HashAlgorithmName hashAlgorithm, int outputLength)
        {
            using var kdf = new Rfc2898DeriveBytes(password, salt, iterations, hashAlgorithm);
            return kdf.GetBytes(outputLength);
        }
    }
}
