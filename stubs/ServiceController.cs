// Stand-in for the Windows Service Control Manager, built off Windows. The installed services are
// the files in the folder that SERVICES_DIR names: a file's name is the service's name, its text
// the service's status, Running or Stopped.
using System.IO;
using System.Threading;

namespace System.ServiceProcess {
  public enum ServiceControllerStatus {
	Stopped = 1,
	Running = 4
  }

  public class ServiceController : IDisposable {
	static readonly string ServicesDir = Environment.GetEnvironmentVariable("SERVICES_DIR") ?? "";

	public string ServiceName { get; }

	public ServiceController (string serviceName) {
	  ServiceName = serviceName;
	}

	public static ServiceController[] GetServices () {
	  if (!Directory.Exists(ServicesDir)) {
		return new ServiceController[0];
	  }
	  return Array.ConvertAll(Directory.GetFiles(ServicesDir), f => new ServiceController(Path.GetFileName(f)));
	}

	string StatusFile => Path.Combine(ServicesDir, ServiceName);

	ServiceControllerStatus Status => Enum.Parse<ServiceControllerStatus>(File.ReadAllText(StatusFile).Trim());

	public void Stop () {
	  if (Status != ServiceControllerStatus.Running) {
		throw new InvalidOperationException(ServiceName + " is not running.");
	  }
	  File.WriteAllText(StatusFile, ServiceControllerStatus.Stopped.ToString());
	}

	public void WaitForStatus (ServiceControllerStatus desiredStatus, TimeSpan timeout) {
	  DateTime deadline = DateTime.UtcNow + timeout;
	  while (Status != desiredStatus) {
		if (DateTime.UtcNow >= deadline) {
		  throw new TimeoutException(ServiceName + " is not " + desiredStatus + ".");
		}
		Thread.Sleep(250);
	  }
	}

	public void Dispose () { }
  }
}
