/*
 * Computes a hardware-based device code and checks license files against it. A license file is
 * JSON holding a base64 payload and an RSA signature. Verify checks the signature with the
 * embedded public key. It then requires the payload's device field to equal DeviceCode(), and an
 * expiry that is either a date no earlier than today or null with licenseType "unlimited". Verify
 * reports every failure by throwing. Status turns the exception message into its status text, and
 * Install copies a file into place only after Verify passes.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace SelnoVel;

internal static class LicenseManager
{
    private static readonly string PublicPem = @"-----BEGIN PUBLIC KEY-----
MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEAzi47QIjjp0/4qNADw256
jD+qPpwYP7Gj1QP0+JpSb5DjZEa58inoeYU6ibJzlW6JexHzq3VMWrvZHp1Puldm
xMz8ryV4syc914WSwzI8E30H92JRT2WIH8ZXPVLA9FoFQChhmYnCQIlOIOEypM5e
rDZoxIn4rBt3c7L+J5GMQzmNHILJ79S/9RQKhRWNOlYe1HMFLYej6DcixmzGYRli
1OPCJL4/gtm1lP30BBFvquOpoqa6KxfFfxWxLdAdCh5+pN7l2RzJL249Mfnq3gHs
Vk9wNMFxMEzIv/6mxwMiSwYajcVlqZSp3mvilM9Ot8nWdoPFth+hxSsPt23icKro
dTkj8+F0cQcgg/rMeaNEKFhUTgzLmq/QRjVUEfqgEuT4KB/ZqGqQChUgAfX/wVPB
hvev7UOXui94SCdbnK9nuw35GgO6sngCc8+fUgyJxb0mikW2FtlGZpMWvXpXnY9K
tNHtaJAzqEtyp05N/LLFzcnEwLsdU1jP44CKB4MKD/CXAgMBAAE=
-----END PUBLIC KEY-----";
    public static string DeviceCode()
    {
        try
        {
            using var bios = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");
            // A missing BIOS key or value yields an empty string, so all six slots are always
            // present and the joined string keeps a fixed field order.
            string[] parts = new[] {
                "BaseBoardManufacturer","BaseBoardProduct","BIOSVendor","BIOSVersion","SystemManufacturer","SystemProductName"
            }.Select(k => Convert.ToString(bios?.GetValue(k))?.Trim() ?? "").ToArray();

            // At least two non-empty values are required. For example, if only BIOSVendor is set,
            // the count is 1 and the machine-name fallback below is used instead.
            if (parts.Count(x => x.Length > 0) >= 2)
            {
                string raw = "RALRANOR-HW-V2|" + string.Join("|", parts);
                // The code is the first 24 uppercase hex characters, that is the first 12 bytes,
                // of the SHA-256 digest.
                return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(raw)))[..24];
            }
        }
        catch (Exception ex)
        {
            StartupLog.Write("Hardware ID: " + ex.Message);
        }

        string fallback = "RALRANOR-FALLBACK|" + Environment.MachineName + "|" + Environment.UserDomainName;
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fallback)))[..24];
    }

    private static string FilePath => Path.Combine(Store.Folder, "Lisans", "license.stslic");

    public static string Status()
    {
        // A missing file is reported as a status string rather than treated as invalid.
        if (!File.Exists(FilePath)) return "Lisans yüklenmedi (geliştirme modu)";
        try
        {
            Verify(File.ReadAllText(FilePath));
            return "Aktif";
        }
        catch (Exception ex)
        {
            return "Geçersiz: " + ex.Message;
        }
    }

    public static void Install(string path)
    {
        string content = File.ReadAllText(path);
        // Verify runs before anything is written, so a bad file throws and leaves any installed
        // license untouched.
        Verify(content);
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        // Writing to a temporary file and then moving it over the target replaces the old license
        // only once the new content is fully written.
        string tmp = FilePath + ".tmp";
        File.WriteAllText(tmp, content);
        File.Move(tmp, FilePath, true);
    }

    private static void Verify(string content)
    {
        using var doc = System.Text.Json.JsonDocument.Parse(content);
        byte[] payload = Convert.FromBase64String(doc.RootElement.GetProperty("payload").GetString()!);
        byte[] signature = Convert.FromBase64String(doc.RootElement.GetProperty("signature").GetString()!);
        using var rsa = RSA.Create();
        rsa.ImportFromPem(PublicPem);
        if (!rsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            throw new Exception("İmza geçersiz.");
        using var p = System.Text.Json.JsonDocument.Parse(payload);
        // The device code is recomputed on every check, so a change to the hashed hardware values
        // makes an existing license fail here.
        if (p.RootElement.GetProperty("device").GetString() != DeviceCode())
            throw new Exception("Farklı cihaz.");

        if (!p.RootElement.TryGetProperty("expires", out var expires))
            throw new Exception("Lisans süresi alanı bulunamadı.");

        // A null expiry means no end date, and it is accepted only together with licenseType
        // "unlimited".
        if (expires.ValueKind == System.Text.Json.JsonValueKind.Null)
        {
            if (!p.RootElement.TryGetProperty("licenseType", out var licenseType) || licenseType.GetString() != "unlimited")
                throw new Exception("Süresiz lisans biçimi geçersiz.");
            return;
        }

        // The date must match yyyy-MM-dd exactly. Only dates before today fail, so a license
        // expiring today is still valid.
        if (expires.ValueKind != System.Text.Json.JsonValueKind.String ||
            !DateTime.TryParseExact(expires.GetString(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var expiry) || expiry.Date < DateTime.Today)
            throw new Exception("Lisans süresi dolmuş veya tarih geçersiz.");
    }
}
