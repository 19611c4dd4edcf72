/*
 * Coordinates a watcher and a connector created by WatcherConnectorFactory. Init builds both and
 * gathers configuration errors from them and from the case-number and replacement settings; Run
 * starts a polling loop, Stop ends it and Dispose releases both. The loop starts the watcher only
 * while the information system is open and the connector reports the viewer running, and stops it
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BriraRa.CaseLauncher.Interfaces;

namespace BriraRa.CaseLauncher
{
    public class Service : IDisposable
    {

		private ISystemConnector connector;
		private ICaseDataWatcher watcher;
		/// <summary>
		/// Read by the polling loop on each pass; clearing it ends the loop after its current
		/// five-second delay.
		/// </summary>
		public bool IsRunning;

		private Logger logger;

		public Service()
        {
			logger = Logger.Instance;
		}

		public List<string> Init()
        {
			logger.WriteMessage("Initialize service.");
			List<string> errors = new List<string>();

			logger.WriteMessage("Create watcher and connector.");
			connector = WatcherConnectorFactory.GetConnector();
			watcher = WatcherConnectorFactory.GetWatcher();

			logger.WriteMessage("Check configuration.");
			errors.AddRange(CheckWatcher());
			errors.AddRange(CheckConnector());
			errors.AddRange(CaseNumberChecker.CheckConfiguration());
			errors.AddRange(Replacer.CheckConfiguration());

			return errors;
		}

		public void Run()
        {
			logger.WriteMessage("Start service.");

			IsRunning = true;
			// Running is async void, so Run returns at the first await while the loop carries on
			// in later continuations. Init must have produced a watcher and a connector first.
			Running();
		}

		public void Stop()
		{
			logger.WriteMessage("Stop service.");
			IsRunning = false;

			if (watcher != null)
			{
				// Stopped here directly so that monitoring ends at once rather than on the loop's
				// next pass.
				watcher.Stop();
			}
		}

		public void Dispose()
        {
			logger.WriteMessage("Dispose watcher and connector.");

			if (connector != null)
			{
				connector.Dispose();
				connector = null;
			}

			if (watcher != null)
			{
				watcher.Dispose();
				watcher = null;
			}
		}

		private List<string> CheckWatcher()
        {
			List<string> errors = new List<string>();
			if (watcher == null)
            {
				errors.Add(LanguageManager.GetValue("WatcherNotDefined"));
            }
            else
            {
				errors.AddRange(watcher.CheckConfiguration());
            }

			return errors;
		}

		private List<string> CheckConnector()
        {
			List<string> errors = new List<string>();

			if (connector == null)
			{
				errors.Add(LanguageManager.GetValue("ConnectorNotDefined"));
			}
			else
			{
				errors.AddRange(connector.CheckConfiguration());
			}

			return errors;
		}

		private async void Running()
		{
			while (IsRunning)
			{
				bool isOpenInfSys = InformationSystemChecker.IsOpen();

				bool viewerIsRunning = connector.ViewerIsRunning;

				// Both conditions are rechecked every five seconds, and a watcher that is already
				// running is not started again. Example: a running viewer with a closed
				// information system stops the watcher on this pass.
				if (isOpenInfSys && viewerIsRunning)
				{
					if (!watcher.IsRunning)
					{
						logger.WriteMessage("Start monitoring.");
						watcher.Run(connector);
					}
					await Task.Delay(5000);
				}
				else
				{
					if (watcher.IsRunning)
					{
						watcher.Stop();
					}
					await Task.Delay(5000);
				}

			}
		}
	}
}
