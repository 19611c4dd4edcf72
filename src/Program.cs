/*
 * Runs a single launcher instance. It loads the configuration and the language pack, initializes a
 * Service, runs it while the main window is open, then stops and disposes it. Errors from
 * configuration and Service.Init are gathered and shown in one box, and the program then ends
 * before the service runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace BriraRa.CaseLauncher
{
    static class Program
    {
        /// <summary>
        /// One instance only: a second start asks the first to show its window and ends.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The first process owns the named mutex. In a later process createdNew is false, so
            // that process only posts the show message to all top-level windows and returns. The
            // using keeps the mutex held until the window closes.
            using (Mutex mutex = new Mutex(true, "BriraRa.CaseLauncher", out bool createdNew))
            {
                if (!createdNew)
                {
                    NativeBroadcastHandler.PostMessage((IntPtr)NativeBroadcastHandler.HWND_BROADCAST, NativeBroadcastHandler.WM_SHOW_CASE_LAUNCHER, IntPtr.Zero, IntPtr.Zero);
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Service service;
                try
                {
                    // The configuration errors and the Service.Init errors go into one list, so
                    // the user sees them all together.
                    List<string> errors = ConfigManager.LoadConfig();
                    LanguageManager.LoadLanguagePack();
                    service = new Service();
                    errors.AddRange(service.Init());

                    if (errors.Count > 0)
                    {
                        MessageBox.Show(string.Join(Environment.NewLine, errors), LanguageManager.ConfigurationError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // If the language pack never loaded, its Error string can't be used, so the
                    // caption is left empty.
                    MessageBox.Show(ex.Message, LanguageManager.LanguagePackIsLoaded ? LanguageManager.Error : "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Stop and Dispose follow only after Application.Run returns, which happens when
                // the form closes.
                service.Run();
                Application.Run(new MainForm());
                service.Stop();
                service.Dispose();
            }
        }
    }
}
