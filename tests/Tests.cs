using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

public class AufgabenTests
{
    internal static string Temp() { return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()); }

    static MainForm Starten(string xdg)
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
        var form = new MainForm();
        form.Show();
        return form;
    }

    [Fact] // A1, A2
    public void StartZeigtStartseite()
    {
        string xdg = Temp();
        using (var form = Starten(xdg))
        {
            var cw = ((WebView2)form.Controls[0]).CoreWebView2;
            Assert.True(Directory.Exists(xdg + "/Aufgaben/WebView2"));
            Assert.False(cw.Settings.IsStatusBarEnabled);
            Assert.EndsWith(" AufgabenApp/Windows", cw.Settings.UserAgent);
            Assert.Equal("aufgaben.example/", form.Text);
        }
    }

    [Fact] // A3
    public void NurLinksDerEigenenSeiteBleibenImFenster()
    {
        using (var form = Starten(Temp()))
        {
            var cw = ((WebView2)form.Controls[0]).CoreWebView2;
            bool abgebrochen = false;
            // This handler is added after MainForm's own, so it runs second and sees the Cancel
            // value that MainForm set.
            cw.NavigationStarting += (s, e) => abgebrochen = e.Cancel;
            cw.Link("https://example.org/hilfe", false);
            Assert.True(abgebrochen);
            Assert.Equal("aufgaben.example/", form.Text);
            cw.Link("https://aufgaben.example/liste", false);
            Assert.Equal("aufgaben.example/liste", form.Text);
            string skript = Temp();
            File.WriteAllText(skript, "#!/bin/sh\ntouch $0.lief");
            Process.Start("chmod", "+x " + skript).WaitForExit();
            // A local path either fails to parse or has no matching host. Either way the page must
            // not change, and Oeffnen, which takes only http and https, must not run the script;
            // the missing marker file checks this after a second.
            cw.Link(skript, false);
            Thread.Sleep(1000);
            Assert.False(File.Exists(skript + ".lief"));
        }
    }

    [Fact] // A4
    public void NeuesFensterUebernimmtDasProgramm()
    {
        using (var form = Starten(Temp()))
        {
            var cw = ((WebView2)form.Controls[0]).CoreWebView2;
            bool behandelt = false;
            // This also runs after MainForm's handler. The title stays unchanged because no
            // navigation takes place.
            cw.NewWindowRequested += (s, e) => behandelt = e.Handled;
            cw.Link("https://aufgaben.example/neu", true);
            Assert.True(behandelt);
            Assert.Equal("aufgaben.example/", form.Text);
        }
    }

    [Fact] // A5
    public void OhneLaufzeitMeldungUndEnde()
    {
        string meldung = null;
        var timer = new System.Windows.Forms.Timer { Interval = 200, Enabled = true };
        timer.Tick += (s, e) =>
        {
            // The timer fires inside the modal message-box loop. Every open form that is not
            // MainForm is taken as the box: its text is read from the private field msgbox_text,
            // and then the box is closed.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm)).ToList())
            {
                meldung = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                f.Close();
            }
        };
        // Using a temp file as XDG_DATA_HOME makes creating the data folder beneath it fail, which
        // sends Starten into its error path. Show returns only after the box is gone and the form
        // has closed itself.
        var form = Starten(Path.GetTempFileName());
        timer.Dispose();
        Assert.StartsWith("Die WebView2-Laufzeit fehlt oder startet nicht.", meldung);
        Assert.True(form.IsDisposed);
    }
}

public class HotkeyTests
{
    static Process Helfer(string xdg)
    {
        return Process.Start("env", "XDG_DATA_HOME=" + xdg + " mono ../../../bin/Aufgaben-Hotkey.exe");
    }

    static bool Xdotool(string args)
    {
        var p = Process.Start("xdotool", args);
        p.WaitForExit();
        return p.ExitCode == 0;
    }

    static bool Warten(Func<bool> bedingung, string schritt)
    {
        // The step is repeated up to 15 times with two-second pauses, so the condition gets about
        // 30 seconds to become true.
        for (int i = 0; i < 15; i++) { Xdotool(schritt); Thread.Sleep(2000); if (bedingung()) return true; }
        return false;
    }

    [Fact] // H3
    public void HotkeyStartetAufgaben()
    {
        string xdg = AufgabenTests.Temp();
        var helfer = Helfer(xdg);
        try { Assert.True(Warten(() => Directory.Exists(xdg + "/Aufgaben/WebView2"), "key super+alt+a")); }
        finally
        {
            // pkill -P matches processes whose parent is the helper.
            Process.Start("pkill", "-P " + helfer.Id).WaitForExit(); // die gestarteten Aufgaben.exe
            helfer.Kill();
        }
    }

    [Fact] // H2
    public void BelegterHotkeyWarnt()
    {
        var erster = Helfer(AufgabenTests.Temp());
        var zweiter = Helfer(AufgabenTests.Temp());
        // sleep 0 does nothing, so this only waits for a window titled exactly Aufgaben-Hotkey;
        // xdotool search exits with 0 only when it finds one.
        try { Assert.True(Warten(() => Xdotool("search --name ^Aufgaben-Hotkey$"), "sleep 0")); }
        finally { erster.Kill(); zweiter.Kill(); }
    }
}
