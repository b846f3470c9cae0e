using Microsoft.Data.Sqlite;
using Xunit;

namespace SelnoVel.Tests;

public class AccountTests : Fresh
{
    [Fact]
    public void UserNameIsTrimmedAndCaseInsensitiveAndTheRecoveryCodeWorksOnce()
    {
        UserSecurity.SetPassword(" Admin ", "gizli");
        Assert.True(UserSecurity.Check(" ADMIN ", "gizli"));
        Assert.False(UserSecurity.Check("admin", "yanlis"));

        string code = UserSecurity.CreateRecovery();
        Assert.True(UserSecurity.Recover(code, "yeni"));
        Assert.False(UserSecurity.Recover(code, "baska"));
    }
}

public class StoreTests : Fresh
{
    static readonly string Prefix = $"TKF-{DateTime.Today:yyyy}-";

    [Fact]
    public void NumbersCountUpAndIgnoreANonNumericSuffix()
    {
        Assert.Equal(Prefix + "00001", Store.NextNumber());
        Sql($"INSERT INTO quotes(number,payload) VALUES('{Prefix}99X','{{}}')");
        Store.Save(Sample(Store.NextNumber()));
        Assert.Equal(Prefix + "00002", Store.NextNumber());
    }

    [Fact]
    public void DemoAllowsFiveNewQuotesEvenAfterRowsAreRemoved()
    {
        for (int i = 1; i <= 5; i++) Store.Save(Sample("Q" + i));
        var ex = Assert.Throws<InvalidOperationException>(() => Store.Save(Sample("Q6")));
        Assert.Contains("DEMO sınırı doldu", ex.Message);
        Store.Save(Sample("Q3", "Değişti"));
        Sql("DELETE FROM quotes");
        Assert.Throws<InvalidOperationException>(() => Store.Save(Sample("Q7")));
        Assert.Throws<InvalidOperationException>(() => Store.Delete("Q1"));
    }

    [Fact]
    public void AllSkipsARowThatIsNotAQuote()
    {
        Store.Save(Sample("Q1"));
        Sql("INSERT INTO quotes(number,payload) VALUES('Q2','bozuk')");
        Assert.Equal("Q1", Assert.Single(Store.All()).Number);
    }

    [Fact]
    public void OldSchemaIsBackedUpRenamedAndItsSettingsCopied()
    {
        Directory.CreateDirectory(Store.DataFolder);
        using (var c = new SqliteConnection("Data Source=" + Store.Db))
        {
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "CREATE TABLE quotes(id INTEGER, customer TEXT); CREATE TABLE settings(key TEXT, value TEXT); INSERT INTO settings VALUES('firm','Eski Firma')";
            cmd.ExecuteNonQuery();
        }
        SqliteConnection.ClearAllPools();

        Assert.Equal("Eski Firma", Store.Get("firm"));
        Assert.Single(Directory.GetFiles(Store.DataFolder, "teklif_schema_oncesi_*.db"));
        Sql("SELECT id FROM quotes_legacy; SELECT key FROM settings_legacy"); // fails unless both were renamed
        Store.Save(Sample("Q1"));
        Assert.Single(Store.All());
    }

    [Fact]
    public void FirmFilesAreCopiedWithoutOverwritingAndLogosResolve()
    {
        var oldFolder = Path.Combine(Store.Folder, "Firma");
        Directory.CreateDirectory(oldFolder);
        Directory.CreateDirectory(Store.FirmFolder);
        File.WriteAllText(Path.Combine(oldFolder, "a.png"), "eski a");
        File.WriteAllText(Path.Combine(oldFolder, "b.png"), "eski b");
        File.WriteAllText(Path.Combine(Store.FirmFolder, "b.png"), "yeni b");

        Store.EnsureFirmFiles();
        var a = Path.Combine(Store.FirmFolder, "a.png");
        Assert.Equal("eski a", File.ReadAllText(a));
        Assert.Equal("yeni b", File.ReadAllText(Path.Combine(Store.FirmFolder, "b.png")));

        Assert.Equal("", Store.ResolveLogo(" "));
        Assert.Equal(a, Store.ResolveLogo(a));
        Assert.Equal(a, Store.ResolveLogo("/yok/a.png"));
        Assert.Equal("/yok/c.png", Store.ResolveLogo("/yok/c.png"));
    }
}

public class LicenseTests : Fresh
{
    [Fact]
    public void StatusTellsNoLicenceFromACorruptOne()
    {
        Assert.Equal("Lisans yüklenmedi (geliştirme modu)", LicenseManager.Status());
        Directory.CreateDirectory(Path.Combine(Store.Folder, "Lisans"));
        File.WriteAllText(Path.Combine(Store.Folder, "Lisans", "license.stslic"), "bozuk");
        Assert.StartsWith("Geçersiz: ", LicenseManager.Status());
    }
}
