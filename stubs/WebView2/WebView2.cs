// Stand-in for the WebView2 runtime off Windows (Linux has no such browser engine): only what MainForm uses.
// Its address line stands for the page: Enter follows a link, Shift+Enter asks for a new window.
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions { }

    public class CoreWebView2Environment
    {
        // fails like a missing runtime without its data folder
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder,
            string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            Directory.CreateDirectory(userDataFolder);
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings
    {
        public bool IsStatusBarEnabled { get; set; } = true;
        public string UserAgent { get; set; } = "Mozilla/5.0 (X11; Linux x86_64)";
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2
    {
        readonly Control view;
        string seite = "";
        internal CoreWebView2(Control view) { this.view = view; }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public string DocumentTitle { get; private set; } = "";
        public event EventHandler<object> DocumentTitleChanged;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

        public void Navigate(string uri)
        {
            Uri u;
            // An address that does not parse is silently ignored here, whereas the real Navigate
            // throws ArgumentException.
            if (!System.Uri.TryCreate(uri, UriKind.Absolute, out u)) return;
            var e = new CoreWebView2NavigationStartingEventArgs { Uri = uri };
            NavigationStarting?.Invoke(this, e);
            if (e.Cancel) return;
            view.Text = seite = uri;
            // The title is built from host and path, not read from the page's title element as in
            // WebView2.
            DocumentTitle = u.Host + u.AbsolutePath;
            DocumentTitleChanged?.Invoke(this, null);
        }

        // a link; the line shows the page until it changes
        internal void Link(string uri, bool newWindow)
        {
            view.Text = seite;
            if (newWindow) NewWindowRequested?.Invoke(this, new CoreWebView2NewWindowRequestedEventArgs { Uri = uri });
            else Navigate(uri);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : TextBox
    {
        public Color DefaultBackgroundColor { get { return BackColor; } set { BackColor = value; } }
        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            CoreWebView2 = new CoreWebView2(this);
            // This completes at once, while the real call finishes asynchronously once the browser
            // process is running.
            return Task.FromResult(0);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && CoreWebView2 != null)
            {
                e.SuppressKeyPress = true;
                CoreWebView2.Link(Text, e.Shift);
            }
            base.OnKeyDown(e);
        }
    }
}
