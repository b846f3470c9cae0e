/*
 * Starts the WinForms application. It hooks exception logging and shows the login dialog, in setup
 * mode when no password is stored yet. The main form runs only if the login dialog returns OK.
 * Each stage writes a line to the startup log so a failed start can be traced.
 */
namespace SelnoVel;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // UI-thread exceptions are logged and shown in a message box instead of ending the
        // process.
        Application.ThreadException += (_, e) =>
        {
            StartupLog.Write("UI EXCEPTION: " + e.Exception);
            MessageBox.Show(e.Exception.ToString(), "RALRANOR Teklif Pro - Arayüz Hatası", MessageBoxButtons.OK, MessageBoxIcon.Error);
        };
        AppDomain.CurrentDomain.UnhandledException += (_, e) => StartupLog.Write("UNHANDLED: " + e.ExceptionObject);
        try
        {
            StartupLog.Write("START: " + Environment.OSVersion + " | " + AppContext.BaseDirectory);
            ApplicationConfiguration.Initialize();
            StartupLog.Write("CONFIG INITIALIZED");
            // The login form receives true when credentials are not configured yet.
            using (var login = new LoginForm(!UserSecurity.Configured))
            {
                if (login.ShowDialog() != DialogResult.OK)
                {
                    StartupLog.Write("LOGIN CANCELLED");
                    return;
                }
            }
            using var main = new MainForm();
            StartupLog.Write("FORM CREATED");
            Application.Run(main);
            StartupLog.Write("APPLICATION EXIT");
        }
        catch (Exception ex)
        {
            // Startup failures are logged first, then shown to the user together with the log
            // path.
            StartupLog.Write("STARTUP FAILED: " + ex);
            MessageBox.Show(ex + "\n\nHata kaydı: " + StartupLog.FilePath,
                "RALRANOR Teklif Pro - Başlatma Hatası", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
