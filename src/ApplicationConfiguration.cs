global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Drawing;
global using System.Windows.Forms;
global using System.Text.Json;
global using Microsoft.Data.Sqlite;

/// <summary>
/// Call before creating any form, because the text rendering default can only be set before the
/// first window exists.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
#if NET
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
    }
}
