/*
 * Contract for a disposable watcher that runs against a system connector and can be stopped.
 */
using System;
using System.Collections.Generic;

namespace BriraRa.CaseLauncher.Interfaces
{
	public interface ICaseDataWatcher : IDisposable
	{
		bool IsRunning { get; }

		void Run(ISystemConnector connector);
		void Stop();
		List<string> CheckConfiguration();
	}
}
