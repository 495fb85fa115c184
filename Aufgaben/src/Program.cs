/*
 * Opens a Windows Forms window whose only control is a WebView2 browser, and loads the web app's
 * fixed start address in it. Main makes the process DPI-aware before any window exists and then
 * runs MainForm. The form's Load handler first creates the browser environment. Settings and event
 * handlers are attached, and the start page requested, only after that succeeds. Addresses on any
 * other host are cancelled and handed to the system's default handler, which accepts only http and
 * https.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

// Native Windows-App: die Web-App in einem WebView2-Fenster.
static class Program
{
    [DllImport("user32.dll")] static extern bool SetProcessDPIAware();

    [STAThread]
    static void Main()
    {
        // This runs before any window is created, so scaling applies to all of them; any exception
        // is swallowed and startup goes on.
        try { SetProcessDPIAware(); } catch { }
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm());
    }
}

class MainForm : Form
{
    const string Start = "https://aufgaben.example/";
    const string Host = "aufgaben.example";
    readonly WebView2 web;

    public MainForm()
    {
        Text = "Aufgaben";
        Width = 1000; Height = 900;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(244, 246, 248);
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

        web = new WebView2();
        web.Dock = DockStyle.Fill;
        web.DefaultBackgroundColor = BackColor;
        Controls.Add(web);

        // Initialisation waits for Load, so the window handle already exists when the browser is
        // attached to it.
        Load += async (s, e) => await Starten();
    }

    async Task Starten()
    {
        try
        {
            // WebView2-Benutzerdaten im LocalAppData (nicht neben der App -> kein Schreiben im Programmordner)
            string dataDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Aufgaben", "WebView2");
            var env = await CoreWebView2Environment.CreateAsync(null, dataDir, null);
            await web.EnsureCoreWebView2Async(env);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Die WebView2-Laufzeit fehlt oder startet nicht.\n\n" + ex.Message +
                "\n\nInstallieren: https://developer.microsoft.com/microsoft-edge/webview2/",
                "Aufgaben", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Nothing else can work without a browser, so the form closes; as the main form, this
            // also ends Application.Run.
            Close(); return;
        }

        var cw = web.CoreWebView2;
        cw.Settings.IsStatusBarEnabled = false;
        cw.Settings.UserAgent = cw.Settings.UserAgent + " AufgabenApp/Windows";
        // Fenstertitel = Seitentitel
        cw.DocumentTitleChanged += (_, __) => { Text = cw.DocumentTitle; };
        // externe Links im Standardbrowser, im Fenster bleiben
        cw.NewWindowRequested += (_, ev) => { ev.Handled = true; Oeffnen(ev.Uri); };
        cw.NavigationStarting += (_, ev) =>
        {
            Uri u;
            if (Uri.TryCreate(ev.Uri, UriKind.Absolute, out u) && u.Host != Host)
            {
                ev.Cancel = true;
                Oeffnen(ev.Uri);
            }
        };
        cw.Navigate(Start);
    }

    static void Oeffnen(string uri)
    {
        Uri u; // nur Web-Adressen
        // Any other scheme, such as file: or mailto:, is dropped before it reaches the shell, so
        // only web addresses are ever opened.
        if (!Uri.TryCreate(uri, UriKind.Absolute, out u) || u.Scheme != "https" && u.Scheme != "http") return;
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri) { UseShellExecute = true }); }
        catch { }
    }
}
