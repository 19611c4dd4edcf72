using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program's settings are static, so the tests take turns.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace BriraRa.CaseLauncher.Tests
{
    static class Setup
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "CaseLauncherTests");
        public static readonly string ConfigFile = Path.Combine(Application.StartupPath, "config.cfg");
        public static readonly string CmpsBase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriraRa");
        public static readonly string Interop = Path.Combine(CmpsBase, "IXRANEX Slide Explorer Interop");
        public static readonly string OpenFile = Path.Combine(Interop, "Open", "open.txt");

        /// <summary>
        /// Writes config.cfg beside the test exe, loads it as the program does and loads its
        /// language pack. The CMPS base folder stands, as if the viewer were installed.
        /// </summary>
        public static void Configure(params string[] lines)
        {
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory(CmpsBase);
            File.WriteAllLines(ConfigFile, lines.Concat(new[] { "LogPath " + Folder }));
            // ValuesToBeReplaced and ValuesToReplace are parsed once a run; each test starts anew.
            foreach (string field in new[] { "valToBeRep", "valToRep" })
            {
                typeof(ConfigManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }

            Assert.Empty(ConfigManager.ReloadConfig());
            LanguageManager.LoadLanguagePack();
        }

        public static string Write(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        public static void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(condition());
        }

        public static string ReadOpenFile()
        {
            try
            {
                return File.ReadAllText(OpenFile);
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
