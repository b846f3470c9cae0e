/*
 * Shows a branded, Turkish-labelled replacement for the standard message box and returns the
 * result of the button the user picks. The short overloads fill in defaults and pass everything to
 * the five-argument Show. That method builds a new borderless form on each call, lays out a
 * header, a scrollable message area and a button footer at fixed pixel positions, and shows it
 * modally. The form and its logo image are disposed before the result is returned.
 */
using System.Drawing.Drawing2D;

namespace SelnoVel;

internal static class MessageBox
{
    /// <summary>
    /// The overloads without an owner pass null, so the dialog is centred on the screen and appears
    /// in the taskbar. Missing arguments become the product caption, an OK button and the
    /// Information icon.
    /// </summary>
    public static DialogResult Show(string text)
    {
        return Show(null!, text, "RALRANOR Teklif Pro", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public static DialogResult Show(string text, string caption)
    {
        return Show(null!, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
    {
        return Show(null!, text, caption, buttons, MessageBoxIcon.Information);
    }

    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return Show(null!, text, caption, buttons, icon);
    }

    /// <summary>
    /// These overloads take an owner, so the dialog centres on that window and stays out of the
    /// taskbar.
    /// </summary>
    public static DialogResult Show(IWin32Window owner, string text)
    {
        return Show(owner, text, "RALRANOR Teklif Pro", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public static DialogResult Show(IWin32Window owner, string text, string caption)
    {
        return Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
    {
        return Show(owner, text, caption, buttons, MessageBoxIcon.Information);
    }

    public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        // KeyPreview routes key presses to the form's KeyDown handler before the focused button
        // gets them, which is how the Escape handler below works.
        var form = new Form
        {
            FormBorderStyle = FormBorderStyle.None,
            StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent,
            ClientSize = new Size(520, 248),
            BackColor = Color.FromArgb(237, 244, 253),
            Font = new Font("Segoe UI", 10F),
            ShowInTaskbar = owner == null,
            KeyPreview = true
        };
        // If the icon file cannot be loaded, the error is swallowed and the form keeps its default
        // icon.
        try
        {
            var iconPath = Path.Combine(AppContext.BaseDirectory, "RALRANOR_Teklif_Pro.ico");
            if (File.Exists(iconPath)) form.Icon = new Icon(iconPath);
        }
        catch { }

        // The frame's 2-pixel padding leaves the card 516 by 244 pixels inside the 520 by 248
        // client area, which is why the header, content and footer panels are 516 wide.
        var frame = new Panel { Dock = DockStyle.Fill, Padding = new Padding(2), BackColor = Color.FromArgb(17, 54, 101) };
        form.Controls.Add(frame);
        var card = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
        frame.Controls.Add(card);

        var header = new Panel { Location = new Point(0, 0), Size = new Size(516, 58), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, BackColor = Color.FromArgb(15, 45, 85) };
        card.Controls.Add(header);
        var logo = new PictureBox { Location = new Point(16, 9), Size = new Size(42, 40), SizeMode = PictureBoxSizeMode.Zoom };
        try
        {
            var logoPath = Path.Combine(AppContext.BaseDirectory, "Assets", "RALRANOR_AppIcon.png");
            if (File.Exists(logoPath)) logo.Image = Image.FromFile(logoPath);
        }
        catch { }
        // Disposing the form does not dispose the image, so it is released with the form.
        form.Disposed += (s, e) => logo.Image?.Dispose();
        header.Controls.Add(logo);
        var titleLabel = new Label { Text = string.IsNullOrWhiteSpace(caption) ? "RALRANOR Teklif Pro" : caption, ForeColor = Color.White, Font = new Font("Segoe UI", 12F, FontStyle.Bold), AutoEllipsis = true, Location = new Point(68, 15), Size = new Size(420, 30) };
        header.Controls.Add(titleLabel);

        // The footer starts at 177, which is 244 minus its height of 67. The content panel fills
        // the 119 pixels between the header at 58 and the footer.
        var footer = new Panel { Location = new Point(0, 177), Size = new Size(516, 67), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, BackColor = Color.FromArgb(245, 249, 254) };
        card.Controls.Add(footer);
        var content = new Panel { Location = new Point(0, 58), Size = new Size(516, 119), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, AutoScroll = true, BackColor = Color.White };
        card.Controls.Add(content);
        // Information, None and any other value fall through to the check mark. Question gets "?"
        // but has no colour case, so it is drawn in the default green.
        string pictogram = icon switch { MessageBoxIcon.Warning => "!", MessageBoxIcon.Error => "✕", MessageBoxIcon.Question => "?", _ => "✓" };
        Color pictogramColor = icon switch { MessageBoxIcon.Warning => Color.FromArgb(184, 111, 20), MessageBoxIcon.Error => Color.FromArgb(183, 47, 58), _ => Color.FromArgb(8, 127, 84) };
        var iconLabel = new Label { Text = pictogram, Font = new Font("Segoe UI", 16F, FontStyle.Bold), ForeColor = pictogramColor, TextAlign = ContentAlignment.MiddleCenter, Location = new Point(18, 22), Size = new Size(42, 42) };
        content.Controls.Add(iconLabel);
        var textLabel = new Label { Text = text ?? "", Font = new Font("Segoe UI", 10.5F), ForeColor = Color.FromArgb(27, 48, 74), TextAlign = ContentAlignment.MiddleLeft, Location = new Point(74, 10), Size = new Size(420, 98), AutoEllipsis = false, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
        content.Controls.Add(textLabel);
        // The text is measured with word breaks at a width of 405. For example, a measured height
        // of 200 makes the label 218 tall, while short messages keep the minimum of 98.
        var measuredText = TextRenderer.MeasureText(text ?? "", textLabel.Font, new Size(405, 10000), TextFormatFlags.WordBreak);
        textLabel.Height = Math.Max(98, measuredText.Height + 18);
        // Using the 218 example, the label's bottom is 228, so the scroll height is 238. That is
        // taller than the 119-pixel panel, so a scrollbar appears.
        content.AutoScrollMinSize = new Size(0, Math.Max(110, textLabel.Bottom + 10));

        // Each array lists its buttons from left to right. The loop walks the array in reverse and
        // places each button leftward from the right edge.
        var specs = buttons switch
        {
            MessageBoxButtons.YesNoCancel => new[] { ("İptal", DialogResult.Cancel), ("Hayır", DialogResult.No), ("Evet", DialogResult.Yes) },
            MessageBoxButtons.YesNo => new[] { ("Hayır", DialogResult.No), ("Evet", DialogResult.Yes) },
            MessageBoxButtons.OKCancel => new[] { ("İptal", DialogResult.Cancel), ("Tamam", DialogResult.OK) },
            MessageBoxButtons.RetryCancel => new[] { ("İptal", DialogResult.Cancel), ("Yeniden Dene", DialogResult.Retry) },
            MessageBoxButtons.AbortRetryIgnore => new[] { ("Vazgeç", DialogResult.Abort), ("Yeniden Dene", DialogResult.Retry), ("Yoksay", DialogResult.Ignore) },
            _ => new[] { ("Tamam", DialogResult.OK) }
        };
        // With OKCancel, Tamam is placed first at x 392 (506 minus 114), and İptal then goes to x
        // 278.
        int left = 506;
        foreach (var (labelText, result) in specs.Reverse())
        {
            // Widths start at 104. "Yeniden Dene" has 12 characters, which gives 12 * 9 + 28 =
            // 136.
            int w = Math.Max(104, labelText.Length * 9 + 28);
            left -= w + 10;
            var btn = new Button
            {
                Text = labelText,
                Location = new Point(left, 14),
                Size = new Size(w, 41),
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                BackColor = result == DialogResult.Cancel || result == DialogResult.No ? Color.FromArgb(227, 233, 241) : Color.FromArgb(13, 97, 187),
                ForeColor = result == DialogResult.Cancel || result == DialogResult.No ? Color.FromArgb(27, 48, 74) : Color.White,
                DialogResult = result
            };
            btn.FlatAppearance.BorderSize = 0;
            footer.Controls.Add(btn);
            // Each set has at most one OK, Yes or Retry button, so Enter presses that one. Sets
            // without a Cancel result, such as YesNo and AbortRetryIgnore, get no CancelButton.
            if (result == DialogResult.OK || result == DialogResult.Yes || result == DialogResult.Retry) form.AcceptButton = btn;
            if (result == DialogResult.Cancel) form.CancelButton = btn;
        }
        // Escape closes the dialog with Cancel even for sets that have no Cancel button, such as
        // OK or YesNo.
        form.KeyDown += (s, e) =>
        {
            if (e.KeyCode == Keys.Escape)
            {
                form.DialogResult = DialogResult.Cancel;
                form.Close();
            }
        };
        // Disposing the form here runs the Disposed handler, which releases the logo image once
        // ShowDialog returns.
        using (form)
        {
            return owner == null ? form.ShowDialog() : form.ShowDialog(owner);
        }
    }
}
