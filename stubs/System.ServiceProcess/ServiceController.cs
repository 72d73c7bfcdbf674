// Stand-in for the Windows service manager, which Mono does not have (its ServiceController
// throws NotImplementedException). The installed services and their status are the lines
// "name|status" of services.state in the folder the program runs in; see the README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private const string FileName = "services.state";
        private ServiceControllerStatus? status;

        public ServiceController() { }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; set; }

        /// <summary>
        /// Read once and kept until Refresh, as the service manager's status is.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (status == null)
                {
                    string[] row = Read().Find(f => f[0] == ServiceName);
                    if (row == null)
                        throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                    status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), row[1]);
                }
                return status.Value;
            }
        }

        public bool CanStop
        {
            // In this stub any running service can stop; in .NET, CanStop reflects whether the
            // service accepts stop requests.
            get { return Status == ServiceControllerStatus.Running; }
        }

        public void Refresh()
        {
            status = null;
        }

        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("An instance of the service is already running.");
            // Here the file goes straight to Running, while Windows only sends the start request
            // and the service passes through StartPending.
            Write(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            if (!CanStop)
                throw new InvalidOperationException("Cannot stop " + ServiceName + " service on computer '.'.");
            Write(ServiceControllerStatus.Stopped);
        }

        public void Dispose() { }

        public static ServiceController[] GetServices()
        {
            return Read().Select(f => new ServiceController(f[0])).ToArray();
        }

        private static string FilePath
        {
            get { return Path.Combine(Environment.CurrentDirectory, FileName); }
        }

        private static List<string[]> Read()
        {
            if (!File.Exists(FilePath))
                return new List<string[]>();
            return File.ReadAllLines(FilePath).Where(l => l.Contains("|") && !l.StartsWith("#")).Select(l => l.Split('|').Select(f => f.Trim()).ToArray()).ToList();
        }

        private void Write(ServiceControllerStatus newStatus)
        {
            string[] lines = File.ReadAllLines(FilePath).Select(l => l.Split('|')[0].Trim() == ServiceName ? ServiceName + "|" + newStatus : l).ToArray();
            File.WriteAllLines(FilePath, lines);
        }
    }
}
