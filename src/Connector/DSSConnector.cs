/*
 * Opens cases in a web viewer by launching a URL built from the configured viewer address.
 * CheckConfiguration must run before Run, because it copies the address into the url field that
 * every later request and the launch URL build on. The checks go from the address format to
 * reachability, then, with auto login, to the token and the search variant. When auto login is on,
 * Run fetches a single access token first and appends it as the sat parameter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using BriraRa.CaseLauncher.Interfaces;

namespace BriraRa.CaseLauncher.Connector
{
	public class DSSConnector : ISystemConnector
	{
		/// <summary>
		/// Always true, as the viewer is opened through the browser and not watched as a process.
		/// </summary>
		public bool ViewerIsRunning { get; } = true;

		private Logger logger;
		/// <summary>
		/// Null until CheckConfiguration has run.
		/// </summary>
		private string url;

		public DSSConnector() {
			logger = Logger.Instance;
		}

		public List<string> CheckConfiguration() {
			List<string> errors = new List<string>();

			url = ConfigManager.ViewerUrl;

			if (!string.IsNullOrWhiteSpace(url))
				errors.AddRange(CheckUrl());
			else
				errors.Add(LanguageManager.GetValue("ViewerUrlNotDefined"));

			return errors;
		}

		public void Dispose() {
			
		}

		public void Run(CaseInfo info) {
			if (info.CaseNumbers.Count == 0)
				return;

			Process.Start(
				GetProcessUri(info)
			);
		}

		public bool SystemIsRunning() {
			return true;
		}

		private List<string> CheckUrl() {
			List<string> errors = new List<string>();

			if (!url.StartsWith("http://") && !url.StartsWith("https://"))
				errors.Add(LanguageManager.GetValue("FalseStartUrlDefinition"));

			// The address must end with the query marker, since all parameters are appended
			// straight after it.
			if (!url.EndsWith("mobilesuite.aspx?"))
				errors.Add(LanguageManager.GetValue("UrlNotForDss"));

			// Network tests only run once the address format passed, and each later test only
			// after the earlier one succeeded.
			if (errors.Count == 0)
				errors.AddRange(TestUrl());

			if (errors.Count == 0 && ConfigManager.AutoLogin) {
				errors.AddRange(TestAutologin());

				if (errors.Count == 0)
					errors.AddRange(TestSearchVariant());
			}

			return errors;
		}

		private List<string> TestUrl() {
			var client = new HttpClient();
			List<string> errors = new List<string>();

			try {
				HttpResponseMessage resp = client.GetAsync(url).Result;

				if (!resp.IsSuccessStatusCode)
					errors.Add(LanguageManager.GetValue("DssConnectingError"));
			} catch(Exception error) {
				errors.Add(LanguageManager.GetValue("DssConnectingError") + error.Message);
			}

			return errors;
		}

		/// <summary>
		/// Only a 401 response counts as a bad token; any other status passes.
		/// </summary>
		private List<string> TestAutologin() {
			List<string> errors = new List<string>();

			var client = new HttpClient();
			string checkUrl = url + "opt=autologin&token=" + ConfigManager.AutoLoginToken;

			try {
				HttpResponseMessage resp = client.GetAsync(checkUrl).Result;

				if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
					errors.Add(LanguageManager.GetValue("InvalidToken"));
			} catch (Exception error) {
				errors.Add(LanguageManager.GetValue("DssConnectingError") + error.Message);
			}

			return errors;
		}

		private List<string> TestSearchVariant() {
			List<string> errors = new List<string>();

			var client = new HttpClient();
			// Sends a fixed test query; only a 500 response is taken as an unknown search variant.
			string checkUrl = url + "opt=" + GetOpt() + "&q=111&autologin=" + ConfigManager.AutoLoginToken;

			try {
				HttpResponseMessage resp = client.GetAsync(checkUrl).Result;

				if (resp.StatusCode == System.Net.HttpStatusCode.InternalServerError)
					errors.Add(LanguageManager.GetValue("InvalidSearch") + ConfigManager.ViewerSearchVariant);
			} catch (Exception error) {
				errors.Add(LanguageManager.GetValue("DssConnectingError") + error.Message);
			}

			return errors;
		}
		/// <summary>
		/// For example, with the default variant and case X this gives the configured address
		/// followed by opt=slide-search&amp;q=X.
		/// </summary>
		private string GetProcessUri(CaseInfo info) {
			return $"{url}opt={GetOpt()}{GetQuerystring(info)}";
		}
		/// <summary>
		/// The first case uses q, later ones qN, e.g. X, Y, Z give &amp;q=X&amp;q1=Y&amp;q2=Z.
		/// </summary>
		private string GetQuerystring(CaseInfo info) {
			string querystring = "";
			string querystringPattern = "&q{0}={1}";

			for (int index = 0; index < info.CaseNumbers.Count; index++)
			{
				querystring += string.Format(
					querystringPattern,
					index == 0 ? "" : index.ToString(),
					info.CaseNumbers[index]
				);
			}

			querystring += GetSingleAccessTokenQuery();

			return querystring;
		}
		private string GetSingleAccessTokenQuery() {
			string sat = "";

			if (ConfigManager.AutoLogin) {
				string satJson = GetSingleAccessToken();

				// A null token text means the request failed or returned an HTML page, and then no
				// sat parameter is added; nor for text that is no JSON object.
				if (satJson != null) {
					try {
						JObject json = JObject.Parse(satJson);

						if (json.ContainsKey("sat")) {
							// A sat key holding null yields an empty sat parameter.
							sat = "&sat=" + json.SelectToken("sat")?.ToString();
						}
					} catch (JsonReaderException) {
						logger.WriteMessage(LanguageManager.GetValue("SatGetError"));
					}
				}
			}

			return sat;
		}
		/// <summary>
		/// Blocks on .Result; any failure is logged and returns null.
		/// </summary>
		private string GetSingleAccessToken() {
			string saturl = url + "opt=sat-create&autologin=" + ConfigManager.AutoLoginToken;
			string retval = null;

			using (var client = new HttpClient()) {
				try {
					retval = client.GetStringAsync(saturl).Result;

					// An HTML page instead of JSON is treated as a failed request.
					if (retval.StartsWith("<!DOCTYPE html>"))
						retval = null;
				} catch {
					logger.WriteMessage(LanguageManager.GetValue("SatGetError"));
				}
			}

			return retval;
		}
		private string GetOpt() {
			// No variant set means slide-search; ham in any letter case maps to slide-search-h,
			// and any other value is passed through unchanged.
			string opt = ConfigManager.ViewerSearchVariant ?? "slide-search";

			if (opt.ToLowerInvariant() == "ham")
				opt = "slide-search-h";

			return opt;
		}
	}
}
