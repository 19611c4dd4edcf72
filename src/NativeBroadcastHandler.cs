/*
 * Declares the user32 functions PostMessage and RegisterWindowMessage and registers a named
 * message whose id is shared by all processes, so posting it to HWND_BROADCAST reaches every
 * top-level window.
 */
namespace BriraRa.CaseLauncher
{
    using System.Runtime.InteropServices;
    using System;
    using System.Windows.Forms;
    internal class NativeBroadcastHandler
    {

        public const int HWND_BROADCAST = 0xffff;
        public static readonly int WM_SHOW_CASE_LAUNCHER = RegisterWindowMessage("WM_SHOW_CASE_LAUNCHER");

        [DllImport("user32")]
        public static extern bool PostMessage(System.IntPtr hwnd, int msg, System.IntPtr wparam, System.IntPtr lparam);
        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);
    }

}
