/*
 * Loads the user-interface texts for the configured language from a lang folder beside the
 * executable and serves them by key. LoadLanguagePack must run before any property or GetValue is
 * used, since the dictionary stays null until then. The named properties return null for a missing
 * key, whereas GetValue returns the key in brackets so that a missing translation stays visible.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

namespace BriraRa.CaseLauncher
{
    public static class LanguageManager
    {
        static Logger logger = Logger.Instance;

        #region public LanguagePackValues
        public static bool LanguagePackIsLoaded { get; private set; } = false;
        private static Dictionary<string, string> package;

        public static string RunningInfoLabel => !package.ContainsKey("RunningInfoLabel") ? null : package["RunningInfoLabel"];
        public static string LanguageLabel => !package.ContainsKey("LanguageLabel") ? null : package["LanguageLabel"];
        public static string OpenViewerLabel => !package.ContainsKey("OpenViewerLabel") ? null : package["OpenViewerLabel"];

        public static string ConfigurationError => !package.ContainsKey("ConfigurationError") ? null : package["ConfigurationError"];
        public static string Error => !package.ContainsKey("Error") ? null : package["Error"];

        #endregion

        #region publicMethods

        public static void LoadLanguagePack()
        {
            logger.WriteMessage("Load language pack " + ConfigManager.Language);
            // Cleared first so the flag stays false if loading throws, for example when the
            // language file is missing.
            LanguagePackIsLoaded = false;
            SetPackage(LoadPackageFile(ConfigManager.Language));
            LanguagePackIsLoaded = true;

            logger.WriteMessage(GetValue("LanguageLoaded"));
        }

        public static List<string> GetPackages()
        {
            List<string> packages = new List<string>();
            string[] packageFiles = Directory.GetFiles(Path.Combine(Application.StartupPath, "lang"), "*.vml");

            foreach (string file in packageFiles)
            {
                FileInfo fileInfo = new FileInfo(file);
                // Example: de.vml is listed as DE. The EndsWith test covers names with longer
                // extensions that the *.vml search pattern also matches; those keep their full
                // name.
                string name = fileInfo.Name.EndsWith(".vml") ? fileInfo.Name.Substring(0, fileInfo.Name.Length - 4).ToUpper() : fileInfo.Name.ToUpper();
                packages.Add(name);
            }

            return packages;
        }

        public static string GetValue(string key)
        {
            if (!package.ContainsKey(key))
            {
                // Example: a missing WatcherNotDefined entry yields [WatcherNotDefined]. Key
                // lookup is case-sensitive.
                return "[" + key + "]";
            }
            else
            {
                return package[key];
            }
        }

        #endregion

        #region privateMethods
        private static string LoadPackageFile(string language)
        {
            // The language arrives lowercased from ConfigManager, so "de" reads the de.vml file in
            // the lang folder.
            string file = language + ".vml";
            string filePath = Path.Combine(Application.StartupPath, "lang", file);

            if (!File.Exists(filePath))
            {
                string message = "Languagepackage for language " + language + " not found.";
                Logger.Instance.WriteMessage(message);
                // Throws after logging, which leaves it to the caller whether a missing language
                // is fatal.
                throw new System.ApplicationException(message);
            }

            return File.ReadAllText(filePath);
        }

        private static void SetPackage(string packageFile)
        {
            package = new Dictionary<string, string>();
            packageFile = packageFile.Replace("\r\n", "\n").Replace("\r", "\n");
            string[] lines = packageFile.Split('\n');
            foreach (string line in lines)
            {
                // Splits at the first " : " only, so values may contain further separators: "Error
                // : Code : 5" gives the key Error and the value "Code : 5".
                string[] parts = line.Split(new string[] { " : " }, 2, StringSplitOptions.RemoveEmptyEntries);
                // Lines without the separator, including blank ones, are skipped. For kept lines,
                // a repeated key makes Add throw ArgumentException, and each <br> in a value
                // becomes a line break.
                if (parts.Length < 2)
                {
                    continue;
                }

                package.Add(parts[0], parts[1].Replace("<br>", "\n"));
            }
        }
        #endregion
    }
}
