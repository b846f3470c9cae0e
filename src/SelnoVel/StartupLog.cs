/*
 * Appends timestamped lines to Loglar/startup.log under the application base directory, creating
 * the folder on each write.
 */
namespace SelnoVel;

internal static class StartupLog
{
    public static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Loglar");
    public static readonly string FilePath = Path.Combine(Folder, "startup.log");
    public static void Write(string text)
    {
        // Any I/O error is swallowed, so logging never throws into its callers.
        try
        {
            Directory.CreateDirectory(Folder);
            File.AppendAllText(FilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + text + Environment.NewLine);
        }
        catch { }
    }
}
