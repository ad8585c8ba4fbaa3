/*
 * Stops database engine services whose names contain "Pervasive" or "psql". Only if neither search
 * finds a service, it kills processes whose names contain "w3dbsmgr". FindAndStopService counts
 * each matching service in PSQLServicesCount, which Main reads afterwards to decide whether to
 * fall back to killing processes.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace StopPSQLEngines {
  static class Program {
	public static readonly int FIVE_SECONDS = 5000;
	public static readonly string MSG_UNABLE_TO_STOP_SERVICE = "*** Unable to stop Pervasive service ***";

	/// <summary>
	/// This counts matching services, not successful stops, so a service whose name contains both
	/// search strings is counted twice.
	/// </summary>
	public static int PSQLServicesCount = 0;

	[STAThread]
	static void Main () {
	  FindAndStopService("Pervasive");
	  FindAndStopService("psql");
	  if (PSQLServicesCount == 0) {
		KillPSQLProcesses("w3dbsmgr");
	  }
	}

	public static void FindAndStopService (string serviceName) {
	  foreach (ServiceController sc in ServiceController.GetServices()) {
		if (sc.ServiceName.Contains(serviceName)) {
		  StopService(sc.ServiceName, FIVE_SECONDS);
		  PSQLServicesCount++;
		}
		sc.Dispose();
	  }
	}

	public static void StopService (string serviceName, int timeoutMilliseconds) {
	  using ServiceController svc = new ServiceController(serviceName);
	  try {
		TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

		svc.Stop();
		// If the service takes longer than the timeout to stop, this throws, and the catch below
		// logs it like any other failure.
		svc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
	  }
	  catch {
		Trace.WriteLine(MSG_UNABLE_TO_STOP_SERVICE);
	  }
	}

	public static void KillPSQLProcesses (string pProcessName) {
	  foreach (Process p in Process.GetProcesses()) {
		if (p.ProcessName.Contains(pProcessName)) {
		  try {
			p.Kill();
			// The second argument is the trace category, not part of the message.
			Trace.WriteLine("Attempting to kill this process...", pProcessName);
			p.WaitForExit(FIVE_SECONDS);
		  }
		  catch (System.ComponentModel.Win32Exception ex) {
			Trace.WriteLine(ex.Message);
		  }
		  catch (System.InvalidOperationException ex) {
			Trace.WriteLine(ex.Message);
		  }
		  catch (System.NotSupportedException ex) {
			Trace.WriteLine(ex.Message);
		  }
		  catch (System.SystemException ex) {
			Trace.WriteLine(ex.Message);
		  }
		}
	  }
	}
  }
}
