// Stand-in for Intel's tuning SDK (monitors); see StateFile.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Intel.Overclocking.SDK.Monitoring
{
    public class ClientMonitor
    {
        public uint Id { get; set; }
        public float Maximum { get; set; }
    }

    public interface IMonitoringLibrary
    {
        void Initialize();
        void Reset();
        List<ClientMonitor> GetAvailableMonitors();
        float GetValue(uint id);
        void Start();
        void Stop();
    }

    public class MonitoringLibrary : IMonitoringLibrary
    {
        public static readonly IMonitoringLibrary Instance = new MonitoringLibrary();

        private List<ClientMonitor> monitors;

        private MonitoringLibrary() { }

        public void Initialize()
        {
            monitors = StateFile.Read("monitor").Select(f => new ClientMonitor
            {
                Id = uint.Parse(f[0]),
                Maximum = float.Parse(f[2], CultureInfo.InvariantCulture)
            }).ToList();
        }

        public void Reset()
        {
            monitors = null;
        }

        public List<ClientMonitor> GetAvailableMonitors()
        {
            return monitors;
        }

        /// <summary>
        /// Reads the monitor's current value from the state file at each call.
        /// </summary>
        public float GetValue(uint id)
        {
            string[] row = StateFile.Read("monitor").Find(f => uint.Parse(f[0]) == id);
            if (row == null)
                throw new ArgumentException("Unknown monitor " + id);
            return float.Parse(row[1], CultureInfo.InvariantCulture);
        }

        // Values are read from the state file on demand, so there is no sampling to start or stop.
        public void Start() { }

        public void Stop() { }
    }
}
