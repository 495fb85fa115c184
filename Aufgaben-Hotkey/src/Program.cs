/*
 * Runs one background instance per session that registers the global hotkey Win+Alt+A on a hidden
 * window and runs a message loop. When the hotkey arrives, the window procedure calls Oeffnen,
 * which brings a running Aufgaben window to the front, restoring it first if minimized. If no such
 * window exists, Oeffnen starts Aufgaben.exe from this program's folder, or opens the web address
 * when that file is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Globaler Hotkey Win+Alt+A fuer Aufgaben.exe.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Fallback target, opened through the shell only when Aufgaben.exe is absent.
    /// </summary>
    private const string Url = "https://aufgaben.example/";
    private const int MOD_ALT = 0x0001;
    private const int MOD_WIN = 0x0008;
    /// <summary>
    /// Holding the keys down does not send repeated hotkey messages.
    /// </summary>
    private const int MOD_NOREPEAT = 0x4000;
    private const int WM_HOTKEY = 0x0312;
    private const int ID = 1;

    [DllImport("user32.dll")] private static extern bool RegisterHotKey(IntPtr hWnd, int id, int mods, int vk);
    [DllImport("user32.dll")] private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr hWnd, int cmd);
    [DllImport("user32.dll")] private static extern bool IsIconic(IntPtr hWnd);

    [STAThread]
    private static void Main(string[] args)
    {
        bool neu;
        // The Local prefix limits the single-instance check to the current session; neu is false
        // when another instance already owns the mutex.
        using (var mutex = new Mutex(true, @"Local\Aufgaben-Hotkey", out neu))
        {
            if (!neu)
            {
                return; // laeuft bereits
            }

            // The window must exist first, because its handle is the target for WM_HOTKEY.
            var fenster = new Fenster();
            // The character code of 'A' (0x41) equals its virtual-key code.
            if (!RegisterHotKey(fenster.Handle, ID, MOD_WIN | MOD_ALT | MOD_NOREPEAT, (int)'A'))
            {
                MessageBox.Show("Win+Alt+A ist schon von einem anderen Programm belegt.",
                    "Aufgaben-Hotkey", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // With no form, this loop runs until the thread's message loop is exited, and
            // dispatches hotkey messages to Fenster.
            Application.Run();
            UnregisterHotKey(fenster.Handle, ID);
        }
    }

    private static void Oeffnen()
    {
        // The first process that has a main window wins; processes without one are skipped.
        foreach (Process laufend in Process.GetProcessesByName("Aufgaben"))
        {
            IntPtr fenster = laufend.MainWindowHandle;
            laufend.Dispose();
            if (fenster != IntPtr.Zero)
            {
                if (IsIconic(fenster)) ShowWindow(fenster, 9); // wiederherstellen
                SetForegroundWindow(fenster);
                return;
            }
        }

        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Aufgaben.exe");
        try
        {
            if (File.Exists(exe))
            {
                // The working directory is set to the exe's folder so that relative paths inside
                // Aufgaben resolve there.
                var info = new ProcessStartInfo(exe) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(exe) };
                Process.Start(info)?.Dispose();
            }
            else
            {
                Process.Start(new ProcessStartInfo(Url) { UseShellExecute = true })?.Dispose();
            }
        }
        catch { }
    }

    private class Fenster : NativeWindow
    {
        public Fenster()
        {
            // Default CreateParams with an empty caption give an invisible window that exists only to
            // receive the hotkey message.
            CreateHandle(new CreateParams { Caption = "" });
        }

        protected override void WndProc(ref Message m)
        {
            // WParam carries the id that was passed to RegisterHotKey.
            if (m.Msg == WM_HOTKEY && m.WParam.ToInt32() == ID)
            {
                Program.Oeffnen();
            }
            base.WndProc(ref m);
        }
    }
}
