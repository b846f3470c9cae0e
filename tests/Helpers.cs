using System.Reflection;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelnoVel.Tests;

/// <summary>
/// Each test starts from an empty Data folder beside the test assembly (where Store keeps it), with
/// no licence, no old Firma folder and Store's once-a-process Initialize due again.
/// </summary>
public abstract class Fresh
{
    protected Fresh()
    {
        SqliteConnection.ClearAllPools();
        foreach (var dir in new[] { Store.DataFolder, Path.Combine(Store.Folder, "Lisans"), Path.Combine(Store.Folder, "Firma") })
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        typeof(Store).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
    }

    internal static void Sql(string sql)
    {
        using var c = Store.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    internal static Quote Sample(string number, string customer = "Acar Yapı") =>
        new(number, customer, "Ayşe", "555", "a@b.c", "01.12.2026", "31.12.2026", "Taslak", "", new List<Item> { new("Vida", 10m, 1.5m, 2.25m) }, "Demir", "Adres", "Banka", "Sahip", "TR00", "");
}

/// <summary>
/// Answers every dialog of the project's MessageBox with its accept button and keeps its text; hands
/// each other window, once shown, to the test's action (run from the message queue, so that the
/// timer still answers the dialogs it opens), then closes it unless the action set a DialogResult,
/// also when the action failed.
/// </summary>
internal sealed class Driver : IDisposable
{
    readonly System.Windows.Forms.Timer timer = new() { Interval = 50 };
    readonly HashSet<Form> seen = new();
    public readonly List<string> Messages = new();
    Exception? failure;

    public Driver(Action<Form> act)
    {
        timer.Tick += (_, _) =>
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray())
            {
                if (form.FormBorderStyle == FormBorderStyle.None)
                {
                    Messages.Add(Text(form));
                    ((Button)form.AcceptButton).PerformClick();
                }
                else if (seen.Add(form))
                    form.BeginInvoke(new Action(() =>
                    {
                        try { act(form); }
                        catch (Exception ex) { failure ??= ex; }
                        if (form.DialogResult == DialogResult.None) form.Close();
                    }));
            }
        };
        timer.Start();
    }

    static string Text(Control c) => string.Join(" ", c.Controls.Cast<Control>().Select(x => x is Label l ? l.Text : Text(x)));

    public static List<string> Show(Form form, Action act)
    {
        using var driver = new Driver(_ => act());
        form.ShowDialog();
        return driver.Messages;
    }

    /// <summary>
    /// Stops answering and rethrows what the action threw, so that a failed assertion fails the test.
    /// </summary>
    public void Dispose()
    {
        timer.Dispose();
        if (failure != null) throw failure;
    }
}
