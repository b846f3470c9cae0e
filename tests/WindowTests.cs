using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SelnoVel.Tests;

public class WindowTests : Fresh
{
    [Fact]
    public void ProgramSetsUpTheAccountThenOpensTheMainWindow()
    {
        File.Delete(StartupLog.FilePath);
        using var driver = new Driver(form =>
        {
            if (form is not LoginForm login) return;
            login.User.Text = "admin";
            login.Password.Text = "gizli";
            login.Accept.PerformClick();
        });
        typeof(Store).Assembly.GetType("SelnoVel.Program")!.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);

        Assert.Contains("Kurtarma kodunuz", driver.Messages.Single());
        Assert.True(UserSecurity.Check("admin", "gizli"));
        var log = File.ReadAllText(StartupLog.FilePath);
        Assert.Contains("FORM CREATED", log);
        Assert.Contains("APPLICATION EXIT", log);
    }

    [Fact]
    public void SetupRefusesAnEmptyUserThenShowsAWorkingRecoveryCode()
    {
        using var form = new LoginForm(true);
        var messages = Driver.Show(form, () =>
        {
            form.Password.Text = "gizli";
            form.Accept.PerformClick();
            form.User.Text = "admin";
            form.Accept.PerformClick();
        });

        Assert.Equal(DialogResult.OK, form.DialogResult);
        Assert.Contains("Kullanıcı adı ve en az 1 karakterlik şifre gerekli.", messages[0]);
        var code = System.Text.RegularExpressions.Regex.Match(messages[1], "[0-9A-F]{24}").Value;
        Assert.True(UserSecurity.Recover(code, "yeni"));
        Assert.True(UserSecurity.Check("admin", "yeni"));
    }

    [Fact]
    public void LoginRefusesAWrongPasswordAndTakesTheRightOne()
    {
        UserSecurity.SetPassword("admin", "gizli");
        using var form = new LoginForm(false);
        var messages = Driver.Show(form, () =>
        {
            form.User.Text = "admin";
            form.Password.Text = "yanlis";
            form.Accept.PerformClick();
            Assert.Equal(DialogResult.None, form.DialogResult);
            form.Password.Text = "gizli";
            form.Accept.PerformClick();
        });

        Assert.Contains("Kullanıcı adı veya şifre hatalı.", Assert.Single(messages));
        Assert.Equal(DialogResult.OK, form.DialogResult);
    }

    [Fact]
    public void ForgottenPasswordIsResetWithTheRecoveryCode()
    {
        UserSecurity.SetPassword("admin", "gizli");
        var code = UserSecurity.CreateRecovery();
        using var form = new LoginForm(false);
        var messages = Driver.Show(form, () =>
        {
            form.Forgot.PerformClick();
            form.Code.Text = "yanlis";
            form.NewPassword.Text = "yeni";
            form.Change.PerformClick();
            form.Code.Text = code.ToLowerInvariant();
            form.Change.PerformClick();
            form.User.Text = "admin";
            form.Password.Text = "yeni";
            form.Accept.PerformClick();
        });

        Assert.Contains("Kurtarma kodu hatalı", messages[0]);
        Assert.Contains("Şifreniz değiştirildi", messages[1]);
        Assert.Equal(DialogResult.OK, form.DialogResult);
        Assert.False(form.Forgot.Visible);
    }

    [Fact]
    public void QuoteIsSavedWithItemsAndLogoThenOpenedFromTheList()
    {
        var image = Path.Combine(Store.Folder, "logo.png");
        using (var bitmap = new Bitmap(4, 4)) bitmap.Save(image);
        using var form = new MainForm();
        Driver.Show(form, () =>
        {
            form.Customer.Text = "Acar Yapı";
            form.Firm.Text = "Demir Makina";
            form.SetLogo(image);
            form.Grid.Rows.Add("Vida", 10m, 1.5m, 2.25m);
            form.Grid.Rows.Add("Somun", 4m, 0.5m, 1m);
            form.Save.PerformClick();
            form.New.PerformClick();
            Assert.Equal("", form.Customer.Text);
            Assert.Equal("Demir Makina", form.Firm.Text);
            form.Quotes.Items[0].Selected = true;
            Assert.Equal(2, form.Grid.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));
            form.Customer.Text = "Beta Ltd";
            form.Save.PerformClick();
        });

        var q = Assert.Single(Store.All());
        Assert.Equal("Beta Ltd", q.Customer);
        Assert.Equal(new[] { new Item("Vida", 10m, 1.5m, 2.25m), new Item("Somun", 4m, 0.5m, 1m) }, q.Items);
        Assert.Equal(Path.Combine(Store.FirmFolder, "logo.png"), q.Logo);
        Assert.True(File.Exists(q.Logo));
    }

    [Fact]
    public void AnAmountThatIsNotANumberIsRefused()
    {
        using var form = new MainForm();
        var messages = Driver.Show(form, () =>
        {
            form.Grid.Rows.Add("Kablo", "iki", 1m, 2m);
            form.Save.PerformClick();
        });

        Assert.Contains("1. kalemde Miktar bir sayı olmalı.", Assert.Single(messages));
        Assert.Empty(Store.All());
    }

    [Fact]
    public void DeleteIsRefusedInDemo()
    {
        Store.Save(Sample(Store.NextNumber()));
        using var form = new MainForm();
        var messages = Driver.Show(form, () =>
        {
            form.Quotes.Items[0].Selected = true;
            form.Delete.PerformClick();
        });

        Assert.Contains("silinsin mi?", messages[0]);
        Assert.Contains("DEMO sürümünde teklif silinemez.", messages[1]);
        Assert.Single(Store.All());
    }

    [Fact]
    public void ALicenceWithAWrongSignatureIsRefused()
    {
        var file = Path.Combine(Store.Folder, "sahte.stslic");
        var payload = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"device\":\"x\",\"expires\":null,\"licenseType\":\"unlimited\"}"));
        File.WriteAllText(file, "{\"payload\":\"" + payload + "\",\"signature\":\"" + Convert.ToBase64String(new byte[384]) + "\"}");
        using var form = new MainForm();
        var messages = Driver.Show(form, () => form.InstallLicense(file));

        Assert.Contains("İmza geçersiz.", Assert.Single(messages));
        Assert.Equal("Lisans yüklenmedi (geliştirme modu)", LicenseManager.Status());
    }
}
