/*
 * Decides whether the external information system counts as open, based on the CheckInfSysIsOpen
 * setting; Service polls IsOpen every five seconds. The process check and the test counter keep
 * their state in static fields, so it carries over between calls.
 */
using System;
using System.Linq;

namespace BriraRa.CaseLauncher
{
    public static class InformationSystemChecker
    {
        static Logger logger = Logger.Instance;
        static DateTime lastOpenTime = DateTime.MinValue;
        static int testCount = 0;
        static bool testIsOpen = false;

        public static bool IsOpen()
        {
            bool isOpen = true;
            string infSysStatus = ConfigManager.CheckInfSysIsOpen?.ToLowerInvariant();

            // An absent or unrecognised setting counts as open, so only the viewer state then
            // decides whether the watcher runs.
            switch (infSysStatus)
            {
                case "testsys":
                    isOpen = TestSystemIsOpen();
                    break;
                case "nexusaap":
                    isOpen = NexusAAPIsOpen();
                    break;
                default:
                    break;
            }

            return isOpen;
        }

        private static bool NexusAAPIsOpen()
        {
            bool isOpen = false;
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("PlugHost");
            if (processes.Length > 0)
            {
                if (processes.Any(p => p.MainWindowTitle.StartsWith("Arztarbeitsplatz")))
                {
                    isOpen = true;
                    lastOpenTime = DateTime.Now;
                    logger.WriteMessage("Nexus is open.");
                }
                else
                {
                    // Grace period: if the process runs but no window title matches, the system
                    // still counts as open for one minute after the last match. With no such
                    // process at all, it counts as closed at once.
                    isOpen = lastOpenTime.AddMinutes(1) > DateTime.Now;
                }
            }

            return isOpen;
        }

        private static bool TestSystemIsOpen()
        {
            testCount++;

            // Calls 1 to 4 return false and calls 5 to 4999 return true. Call 5000 returns false
            // and restarts the cycle. At Service's five-second poll, the first true comes about 20
            // seconds after the first call.
            if (testCount == 5)
            {
                testIsOpen = true;
            }

            if (testCount == 5000)
            {
                testIsOpen = false;
                testCount = 0;
            }

            return testIsOpen;
        }
    }
}
