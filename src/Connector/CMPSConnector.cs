/*
 * Hands case numbers to a desktop viewer through text files in a shared interop folder under the
 * common application data path. CheckConfiguration makes sure the folder tree exists and that both
 * files can be written. Run then makes sure system.txt exists, removes any old open.txt, starts
 * the viewer if configured and it is not running, and writes the new open.txt. Dispose removes
 * open.txt again. All paths come from the constructor, so Run and CheckConfiguration work on the
 * same files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BriraRa.CaseLauncher.Interfaces;

namespace BriraRa.CaseLauncher.Connector
{
	public class CMPSConnector : ISystemConnector
	{
		/// <summary>
		/// True as soon as OpenViewer is configured, whether or not the process is running;
		/// otherwise it depends on a live process check.
		/// </summary>
		public bool ViewerIsRunning =>
			ConfigManager.OpenViewer || SystemIsRunning();

		private readonly string baseUri;
		private readonly string interopFolder;
		private readonly string openFolder;
		private readonly string openFile;
		private readonly string systemFile;
		/// <summary>
		/// GetProcessesByName matches process names without the .exe extension.
		/// </summary>
		private const string PROCESS_NAME = "#Accessory.GenericBusinessClient";
		private const string PROGRAMM_NAME = @"#Accessory\CognitionMaster Professional Suite\SharpAccessory.CognitionMaster.Professional.Suite.Launcher.exe";
		private Logger logger;

		public CMPSConnector() {
			logger = Logger.Instance;

			// The base folder doubles as the installation check in CheckConfiguration: if it is
			// missing, nothing under it is created.
			baseUri = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"BriraRa"
			);

			interopFolder = Path.Combine(
					baseUri,
					"IXRANEX Slide Explorer Interop"
			);
			openFolder = Path.Combine(interopFolder, "Open");
			systemFile = Path.Combine(interopFolder, "system.txt");
			openFile = Path.Combine(openFolder, "open.txt");
		}

		private bool SystemIsRunning() =>
			Process.GetProcessesByName(PROCESS_NAME).Length != 0;

		/// <summary>
		/// Returns localised error texts; an empty list means the file exchange is usable.
		/// </summary>
		public List<string> CheckConfiguration() {
			List<string> errors = new List<string>();

			if (!Directory.Exists(baseUri))
				errors.Add(LanguageManager.GetValue("CMPSNotInstalled"));
			else {
				errors.AddRange(CheckFolder(interopFolder));

				// The system.txt write test only runs when the interop folder could be created,
				// since it lives inside that folder.
				if (errors.Count() == 0)
					errors.AddRange(CheckFile(systemFile));

				errors.AddRange(CheckFolder(openFolder));

				// Because errors accumulate, any earlier failure also skips the open.txt write
				// test.
				if (errors.Count() == 0)
					errors.AddRange(CheckFile(openFile));
			}

			return errors;
		}

		/// <summary>
		/// Removing open.txt on dispose leaves no pending case request; the returned error list is
		/// ignored.
		/// </summary>
		public void Dispose() {
			TryDeleteFile(openFile);
		}

		public void Run(CaseInfo info) {
			// An existing system.txt is never overwritten, so a later change to the exchange
			// folder setting only takes effect once the file is gone.
			if (!File.Exists(systemFile)) {
				string content = $"Name: \"{ConfigManager.CMPSExchangeFolder}\"";
				TryWriteFile(systemFile, content, LanguageManager.GetValue("CanNotWriteFile") + "system.txt");
			}

			// The old open.txt is cleared before new cases are written; File.Delete does not throw
			// when the file is absent, so only locked or protected files get logged.
			try {
				File.Delete(openFile);
			} catch {
				logger.WriteMessage(LanguageManager.GetValue("CanNotDeleteFile") + "open.txt");
			}

			if (info != null && info.CaseNumbers.Count > 0) {
				string newText = GetCaseNumberText(info);
				logger.WriteMessage("New Case text: " + newText);


				// Wait blocks Run until OpenSystem returns, so open.txt is written only after the
				// viewer start was attempted.
				if (ConfigManager.OpenViewer && !SystemIsRunning())
					Task.Run(() => OpenSystem()).Wait();

				TryWriteFile(openFile, newText, LanguageManager.GetValue("CanNotWriteFile") + "open.txt");
			}
		}

		private async Task OpenSystem() {
			try {
				string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				string path = Path.Combine(programFilesPath, PROGRAMM_NAME);

				logger.WriteMessage("Uri for starting process: " + path);

				Process p = new Process();
				p.StartInfo.FileName = path;
				p.Start();
			} catch {
				logger.WriteMessage(LanguageManager.GetValue("CanNotOpenCMPS"));
			}

			// Polls every 100 ms until ViewerIsRunning reports true.
			while (!ViewerIsRunning)
				await Task.Delay(100);
		}

		/// <summary>
		/// Needs at least one case number, because Substring(1) on an empty list text would throw;
		/// Run checks the count first.
		/// </summary>
		private string GetCaseNumberText(CaseInfo info) {
			string caseNumberList = "";
			foreach (string id in info.CaseNumbers)
				caseNumberList += $",\"{id}\"";

			// Substring(1) drops the leading comma, e.g. ids A1 and B2 give Id:["A1","B2"].
			return $"Id:[{caseNumberList.Substring(1)}]";
		}

		/// <summary>
		/// Only an access error is turned into a message; any other exception from CreateDirectory
		/// reaches the caller.
		/// </summary>
		private List<string> CheckFolder(string folderPath) {
			List<string> errors = new List<string>();

			if (!Directory.Exists(folderPath)) {
				try {
					Directory.CreateDirectory(folderPath);
				}
				catch (UnauthorizedAccessException) {
					errors.Add(LanguageManager.GetValue("CreateFolderAccessError") + folderPath);
				}
			}

			return errors;
		}

		private List<string> CheckFile(string filePath) {
			List<string> errors = new List<string>();
			// Probes writability with a sibling file, e.g. system.txt becomes systemtest.txt, so
			// the real file is never touched.
			string testFile = filePath.Replace(".txt", "test.txt");

			errors.AddRange(TryWriteTestFile(testFile, filePath));
			errors.AddRange(TryDeleteFile(testFile));

			return errors;
		}

		/// <summary>
		/// DirectoryNotFoundException derives from IOException, so it has to be caught first to get
		/// its own message.
		/// </summary>
		private List<string> TryWriteTestFile(string testFile, string file) {
			List<string> errors = new List<string>();

			try {
				File.WriteAllText(testFile, "Test", System.Text.Encoding.Unicode);
			} catch (DirectoryNotFoundException) {
				errors.Add(LanguageManager.GetValue("DirectoryNotExists"));
			} catch (IOException) {
				errors.Add(LanguageManager.GetValue("CanNotReadFile") + file);
			} catch (NotSupportedException) {
				errors.Add(LanguageManager.GetValue("FileFormatError"));
			} catch (System.Security.SecurityException) {
				errors.Add(LanguageManager.GetValue("NoFileAccess") + file);
			} catch (UnauthorizedAccessException) {
				errors.Add(LanguageManager.GetValue("OsFileAccessError") + file);
			}

			return errors;
		}

		/// <summary>
		/// Returns error texts instead of throwing, so callers can gather them or, like Dispose,
		/// ignore them.
		/// </summary>
		private List<string> TryDeleteFile(string path) {
			List<string> errors = new List<string>();

			try {
				File.Delete(path);
			} catch (IOException) {
				errors.Add(LanguageManager.GetValue("DeleteFileError") + path);
			} catch (UnauthorizedAccessException) {
				errors.Add(LanguageManager.GetValue("DeleteFileAccessError") + path);
			}

			return errors;
		}

		/// <summary>
		/// Writes UTF-16 text; a failure is only logged, so Run carries on.
		/// </summary>
		private void TryWriteFile(string file, string text, string error) {
			try {
				File.WriteAllText(file, text, System.Text.Encoding.Unicode);
			} catch {
				logger.WriteMessage(LanguageManager.GetValue("FileWriteError") + file);
			}
		}
	}
}
