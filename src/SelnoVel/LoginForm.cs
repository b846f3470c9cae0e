namespace SelnoVel;

/// <summary>
/// First-run account setup (setup true) or login, with a password reset through the recovery code.
/// Built in code like MessageBox, whose colours and fonts the static helpers share with MainForm.
/// </summary>
internal class LoginForm : Form
{
    internal readonly TextBox User, Password, Code, NewPassword;
    internal readonly Button Accept, Forgot, Change;
    readonly Panel reset = new() { Location = new Point(0, 156), Size = new Size(460, 126), Visible = false };

    public LoginForm(bool setup)
    {
        Text = setup ? "İlk Kurulum" : "Kullanıcı Girişi";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(460, 236);
        BackColor = Color.White;
        Font = new Font("Segoe UI", 10F);

        User = AddField(this, "Kullanıcı adı", 20, 76, 290);
        Password = AddField(this, "Şifre", 20, 114, 290);
        Password.UseSystemPasswordChar = true;
        Controls.Add(reset);
        reset.Controls.Add(new Label { Text = "Şifremi unuttum: kurtarma kodu ve yeni şifre", Location = new Point(20, 0), Size = new Size(420, 24), ForeColor = Color.FromArgb(15, 45, 85), Font = new Font("Segoe UI", 10F, FontStyle.Bold) });
        Code = AddField(reset, "Kurtarma kodu", 20, 30, 290);
        NewPassword = AddField(reset, "Yeni şifre", 20, 68, 150);
        NewPassword.UseSystemPasswordChar = true;
        Change = MakeButton("Değiştir", true, (_, _) => Reset());
        Change.Location = new Point(304, 62);
        reset.Controls.Add(Change);

        Accept = MakeButton(setup ? "Kaydet" : "Giriş", true, (_, _) => { if (setup) Setup(); else Login(); });
        Forgot = MakeButton("Şifremi Unuttum", false, (_, _) => ShowReset(!reset.Visible));
        Forgot.Visible = !setup && UserSecurity.HasRecovery;
        AcceptButton = Accept;
        Controls.Add(Footer(Accept, Forgot));
        Controls.Add(Header(setup ? "İlk kurulum: kullanıcı adı ve şifre belirleyin" : "Kullanıcı girişi"));
    }

    void ShowReset(bool visible)
    {
        reset.Visible = visible;
        ClientSize = new Size(460, visible ? 362 : 236);
    }

    void Setup()
    {
        try
        {
            UserSecurity.SetPassword(User.Text, Password.Text);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "İlk Kurulum", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        MessageBox.Show(this, "Kurtarma kodunuz: " + UserSecurity.CreateRecovery() + "\n\nŞifrenizi unutursanız yeni şifreyi bu kodla belirlersiniz. Kod bir daha gösterilmez; güvenli bir yere not edin.", "Kurtarma Kodu");
        DialogResult = DialogResult.OK;
    }

    void Login()
    {
        if (UserSecurity.Check(User.Text, Password.Text))
        {
            DialogResult = DialogResult.OK;
            return;
        }
        MessageBox.Show(this, "Kullanıcı adı veya şifre hatalı.", "Kullanıcı Girişi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        Password.Clear();
    }

    void Reset()
    {
        if (!UserSecurity.Recover(Code.Text, NewPassword.Text))
        {
            MessageBox.Show(this, "Kurtarma kodu hatalı veya yeni şifre boş.", "Şifre Sıfırlama", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        MessageBox.Show(this, "Şifreniz değiştirildi. Yeni şifrenizle giriş yapın.", "Şifre Sıfırlama");
        Password.Clear();
        Code.Clear();
        NewPassword.Clear();
        Forgot.Visible = UserSecurity.HasRecovery;
        ShowReset(false);
    }

    internal static Panel Header(string title) => new()
    {
        Dock = DockStyle.Top,
        Height = 58,
        BackColor = Color.FromArgb(15, 45, 85),
        Controls = { new Label { Text = title, ForeColor = Color.White, Font = new Font("Segoe UI", 12F, FontStyle.Bold), AutoEllipsis = true, Location = new Point(20, 15), Size = new Size(900, 30) } }
    };

    /// <summary>
    /// Lays the buttons out from the right edge, the first one rightmost, as MessageBox does.
    /// </summary>
    internal static FlowLayoutPanel Footer(params Button[] buttons)
    {
        var footer = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 67, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 14, 10, 0), BackColor = Color.FromArgb(245, 249, 254) };
        footer.Controls.AddRange(buttons);
        return footer;
    }

    internal static Button MakeButton(string text, bool primary, EventHandler click)
    {
        var button = new Button
        {
            Text = text,
            Size = new Size(Math.Max(104, text.Length * 9 + 28), 41),
            Margin = new Padding(10, 0, 0, 0),
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI", 10F, FontStyle.Bold),
            BackColor = primary ? Color.FromArgb(13, 97, 187) : Color.FromArgb(227, 233, 241),
            ForeColor = primary ? Color.White : Color.FromArgb(27, 48, 74)
        };
        button.FlatAppearance.BorderSize = 0;
        button.Click += click;
        return button;
    }

    internal static TextBox AddField(Control parent, string label, int x, int y, int width)
    {
        parent.Controls.Add(new Label { Text = label, Location = new Point(x, y + 3), Size = new Size(115, 24), ForeColor = Color.FromArgb(27, 48, 74) });
        var box = new TextBox { Location = new Point(x + 120, y), Width = width };
        parent.Controls.Add(box);
        return box;
    }
}
