/*
 * Contract shared by both connectors: check configuration, then open cases through Run.
 */
using System;
using System.Collections.Generic;

namespace BriraRa.CaseLauncher.Interfaces
{
	public interface ISystemConnector : IDisposable
	{
		bool ViewerIsRunning { get; }

		void Run(CaseInfo info);

		List<string> CheckConfiguration();
	}
}
