/*
 * Loads key/value settings into a shared dictionary keyed by lowercase names and exposes them as
 * typed properties that parse the raw text on each read, falling back to defaults. LoadConfig
 * reads config.cfg from the application folder, then follows any ConfigUrl key, which replaces the
 * whole set with settings from another file or from a JSON document fetched over HTTP. The two
 * replacement lists are split once and cached, while every other property reads the dictionary
 * each time. Values stay plain text until a property converts them, so a bad value surfaces only
 * when that property is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http;

namespace BriraRa.CaseLauncher
{
    public static class ConfigManager
    {
        #region public config values
        /// <summary>
        /// A missing or non-boolean value yields false; the other TryParse flags below fall back to
        /// their stated default in the same way.
        /// </summary>
        public static bool LanguageCanBeChangedByUser => bool.TryParse(GetConfig("LanguageCanBeChangedByUser", "false"), out bool canBeChanged) ? canBeChanged : false;

        /// <summary>
        /// When users may change the language, the stored user setting wins and the config value is
        /// ignored. Either way the code is lowercased, so DE becomes de and later forms the file
        /// name de.vml.
        /// </summary>
        public static string Language => LanguageCanBeChangedByUser ? Properties.Settings.Default.Language.ToLower() : GetConfig("Language", "de").ToLower();

        public static bool CheckCaseNumber => bool.TryParse(GetConfig("CheckCaseNumber", "false"), out bool parseResult) ? parseResult : false;

        /// <summary>
        /// Null when the key is absent, which CaseNumberChecker reports as a configuration error.
        /// </summary>
        public static string CheckRegEx => GetConfig("CheckRegEx");

        public static bool ReplaceCaseNumber => bool.TryParse(GetConfig("ReplaceCaseNumber", "false"), out bool parseResult) ? parseResult : false;

        /// <summary>
        /// Groups of strings to be replaced, split on first read and then served from the cache.
        /// </summary>
        public static List<List<string>> ValuesToBeReplaced
        {
            get
            {
                if (valToBeRep == null)
                {
                    SplitValToBeRep();
                }

                return valToBeRep;
            }
        }

        public static List<string> ValuesToReplace
        {
            get
            {
                if (valToRep == null)
                {
                    // Entries line up by index with the groups of ValuesToBeReplaced. Escapes are
                    // resolved after splitting, so a/;b becomes a;b and c//d becomes c/d.
                    valToRep = GetStringToSplittedList(GetConfig("ValuesToReplace", ""), ';');
                    for (int i = 0; i < valToRep.Count; i++)
                    {
                        valToRep[i] = valToRep[i].Replace("//", "/").Replace("/;", ";").Replace("/,", ",");
                    }
                }
                // Returns the cached list itself, so changes made by a caller, such as the empty
                // entry Replacer appends, persist for later reads.
                return valToRep;
            }
        }

        /// <summary>
        /// Unlike the other flags this uses bool.Parse, so a value other than true or false (in any
        /// case) throws FormatException when read.
        /// </summary>
        public static bool RemoveByRegex => bool.Parse(GetConfig("RemoveByRegex", "false"));

        public static string RemoveRegEx => GetConfig("RemoveRegEx");

        public static string LogPath
        {
            get
            {
                // Used only when no LogPath key is configured.
                string defaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BriraRa\VM Case Launcher\Logs");
                return GetConfig("LogPath", defaultPath);
            }
        }

        /// <summary>
        /// Name matching ignores case. A missing key gives NOWATCHER, while an unknown name throws
        /// ArgumentException from Enum.Parse.
        /// </summary>
        public static WatcherConnectorFactory.Watcher Watcher => (WatcherConnectorFactory.Watcher)Enum.Parse(typeof(WatcherConnectorFactory.Watcher), GetConfig("Watcher", nameof(WatcherConnectorFactory.Watcher.NOWATCHER)), true);

        public static string WatcherUrl => GetConfig("WatcherUrl");

        /// <summary>
        /// Falls back to 20 when the key is absent or not an integer.
        /// </summary>
        public static int RPM => int.TryParse(GetConfig("RPM", "20"), out int result) ? result : 20;

        public static bool CheckCasesDirectly => bool.TryParse(GetConfig("CheckCasesDirectly", "true"), out bool result) ? result : true;

        public static WatcherConnectorFactory.Viewer Viewer => (WatcherConnectorFactory.Viewer)Enum.Parse(typeof(WatcherConnectorFactory.Viewer), GetConfig("Viewer", nameof(WatcherConnectorFactory.Viewer.NOVIEWER)), true);

        public static string ViewerUrl => GetConfig("ViewerUrl");

        /// <summary>
        /// The null-conditional keeps a missing key as null instead of throwing.
        /// </summary>
        public static string ViewerSearchVariant => GetConfig("ViewerSearchVariant")?.ToLowerInvariant();

        public static bool OpenViewerCanBeChangedByUser => bool.TryParse(GetConfig("OpenViewerCanBeChangedByUser", "false"), out bool result) ? result : false;

        public static bool OpenViewer
        {
            get
            {
                // Load default setting value
                bool defaultSetting = bool.TryParse(GetConfig("OpenViewer", "true"), out bool result) ? result : true;

                // The stored user setting overrides the configured default only when the config
                // allows users to change it.
                return OpenViewerCanBeChangedByUser ? Properties.Settings.Default.OpenViewer : defaultSetting;
            }
        }

        public static string CMPSExchangeFolder => GetConfig("CMPSExchangeFolder", defaultValue: "VM Case Launcher");

        public static bool AutoLogin => bool.TryParse(GetConfig("AutoLogin", "false"), out bool result) ? result : false;

        public static string AutoLoginToken => GetConfig("AutoLoginToken");

        public static string CheckInfSysIsOpen => GetConfig("CheckInfSysIsOpen");
        #endregion

        #region getConfigIsCalled

        public static List<string> LoadConfig()
        {
            List<string> errors;
            lock (padlock)
            {
                errors = LoadConfigFromFile(Path.Combine(Application.StartupPath, "config.cfg"));

                if (errors.Count == 0)
                {
                    // Each pass replaces all settings with the ones at ConfigUrl, so the chain
                    // continues as long as the newly loaded source again defines ConfigUrl. A load
                    // that adds nothing leaves the dictionary empty, GetConfig returns null and
                    // the loop ends.
                    for (string configUrl = GetConfig("ConfigUrl"); configUrl != null; configUrl = GetConfig("ConfigUrl"))
                    {
                        // Clear configs because it will be loaded from configUrl.
                        configs.Clear();
                        if (IsHttpUrl(configUrl))
                        {
                            errors = LoadConfigFromHttp(configUrl);
                        }
                        else
                        {
                            errors = LoadConfigFromFile(configUrl);
                        }
                    }

                    // Set even when a ConfigUrl load failed; only a missing local config.cfg keeps
                    // it false. Only the errors from the last source loaded are returned.
                    IsLoaded = true;
                }
            }

            return errors;
        }

        public static List<string> ReloadConfig()
        {
            // Clearing first is needed because AddConfig uses Dictionary.Add, which throws on keys
            // already present.
            configs.Clear();

            return LoadConfig();
        }

        private static string GetConfig(string key, string defaultValue = null)
        {
            string value = null;
            // Keys are stored lowercased, so lookups ignore case: CheckRegEx and checkregex find
            // the same entry.
            string keyLower = key.ToLowerInvariant();
            if (configs.ContainsKey(keyLower))
            {
                value = configs[keyLower];
            }
            else if (defaultValue != null)
            {
                value = defaultValue;
            }

            return value;
        }

        private static List<string> LoadConfigFromFile(string file)
        {
            List<string> errors = new List<string>();

            if (!File.Exists(file))
            {
                errors.Add("Config file not exists.");
            }
            else
            {
                // A missing file adds an error and leaves the current settings untouched.
                CreateConfig(File.ReadAllText(file));
            }

            return errors;
        }
        #endregion


        #region http config
        private static List<string> LoadConfigFromHttp(string url)
        {
            List<string> errors = new List<string>();
            string config = null;

            try
            {
                config = RequestConfig(url);
                if (config != null)
                {
                    JObject jConfig = JObject.Parse(config);
                    foreach (var cfg in jConfig.Properties())
                    {
                        // Each top-level JSON property becomes one setting. ToString gives raw
                        // text for strings and numbers and JSON text for nested objects or arrays;
                        // a JSON true becomes True, which bool.TryParse still accepts.
                        configs.Add(cfg.Name.ToLowerInvariant(), cfg.Value.ToString());
                    }
                }
                else
                {
                    errors.Add("Can not load config from url " + url);
                }
            }
            catch (Exception ex)
            {
                var errorMessage = "Can not load config. " + ex.Message;
                errors.Add(errorMessage);
            }

            return errors;
        }

        private static bool IsHttpUrl(string value)
        {
            return value.StartsWith("http://") || value.StartsWith("https://");
        }

        private static string RequestConfig(string url)
        {
            // UseDefaultCredentials sends the current Windows user's credentials when the server
            // asks for authentication. Result blocks the calling thread until the download
            // finishes.
            using (HttpClient client = new HttpClient(new HttpClientHandler() { UseDefaultCredentials = true }))
            {
                var response = client.GetStringAsync(url);

                return response.Result;
            }
        }

        #endregion

        private static void CreateConfig(string config)
        {
            // Line endings are normalised so that files saved with CRLF, LF or CR all split into
            // the same lines.
            config = config.Replace("\r\n", "\n").Replace("\r", "\n");
            string[] keyValuePair = config.Split('\n');

            foreach (var pair in keyValuePair)
            {
                // Only lines whose first character is # count as comments; an indented # line is
                // still passed to AddConfig.
                if (!pair.StartsWith("#") && !string.IsNullOrWhiteSpace(pair))
                {
                    AddConfig(pair);
                }
            }
        }

        private static void AddConfig(string keyValuePair)
        {
            // Splits at the first space only, so values may contain spaces: "RemoveRegEx ^(\d+)
            // .*" gives the key removeregex and the value "^(\d+) .*".
            string[] keyValue = keyValuePair.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            // A line holding only a key, such as "CheckRegEx", is ignored, so that key stays
            // absent rather than empty.
            if (keyValue.Count() != 2)
            {
                return;
            }

            // A key repeated in the same file makes Add throw ArgumentException.
            configs.Add(keyValue[0].ToLowerInvariant(), keyValue[1]);
        }

        /// <summary>
        /// Holds every loaded setting as raw text keyed by lowercase name; all properties read from
        /// it through GetConfig.
        /// </summary>
        private static Dictionary<string, string> configs = new Dictionary<string, string>();
        public static bool IsLoaded { get; private set; } = false;
        /// <summary>
        /// Serialises LoadConfig calls.
        /// </summary>
        private static readonly object padlock = new object();
        /// <summary>
        /// Caches that ValuesToBeReplaced and ValuesToReplace fill on first access; null means not
        /// yet built.
        /// </summary>
        private static List<List<string>> valToBeRep = null;
        private static List<string> valToRep = null;

        private static void SplitValToBeRep()
        {
            string configValue = GetConfig("ValuesToBeReplaced");
            // Created before the null check so a missing key yields an empty, cached list rather
            // than null.
            valToBeRep = new List<List<string>>();

            if (configValue == null)
            {
                return;
            }

            string[] rawValue = GetStringToSplittedList(configValue, ';').ToArray();
            foreach (string raw in rawValue)
            {
                // Example: "AB,CD;E" yields the groups [AB, CD] and [E]. The outer split leaves
                // "/," escapes intact, so this inner split still honours them.
                List<string> specValue = GetStringToSplittedList(raw, ',');

                for (int i = 0; i < specValue.Count(); i++)
                {
                    // Unescaping happens only after both splits: // becomes /, /; becomes ; and /,
                    // becomes a comma.
                    specValue[i] = specValue[i].Replace("//", "/").Replace("/;", ";").Replace("/,", ",");
                }

                valToBeRep.Add(specValue);
            }
        }

        private static List<string> GetStringToSplittedList(string value, char separator)
        {
            // Slash is the escape character: // stands for a literal slash, and a slash before the
            // separator marks a separator that must not split.
            string escapedSeparator = "/" + separator;

            // Escapes are swapped for placeholders before splitting and restored afterwards. With
            // ';', "a/;b;c//d" becomes "a$$b;c&&d", splits into "a$$b" and "c&&d", and comes back
            // as "a/;b" and "c//d", still escaped for the caller.
            value = value.Replace("//", "&&").Replace(escapedSeparator, "$$");

            // Empty pieces are dropped, so "a;;b" gives two entries, not three.
            string[] splitted = value.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < splitted.Length; i++)
            {
                splitted[i] = splitted[i].Replace("&&", "//").Replace("$$", escapedSeparator);
            }

            return splitted.ToList();
        }
    }
}
