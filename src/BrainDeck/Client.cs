/*
 * Starts the browser that BrowserLauncher finds and returns 0. Any exception is shown in an error
 * message box, and the exit code becomes 1.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace BrainDeck
{
    static class Client
    {
        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();
            try { Process.Start(BrowserLauncher.StartInfo(BrowserLauncher.FindBrowser())); return 0; }
            catch (Exception e) { MessageBox.Show(e.Message, Product.Name, MessageBoxButtons.OK, MessageBoxIcon.Error); return 1; }
        }
    }
}
