/*
 * Holds the monitoring library's shared instance, initialized on construction, and forwards
 * monitor listing, value reads, start and stop to it.
 */
using Intel.Overclocking.SDK.Monitoring;
using System.Collections.Generic;

namespace CPUOC_Background.Model
{
    public class MonitorInfo
    {
        private readonly IMonitoringLibrary monitors;

        public MonitorInfo()
        {
            monitors = MonitoringLibrary.Instance;
            monitors.Initialize();
        }
        public void Reset()
        {
            monitors.Reset();
            // Initialize is called again after Reset, repeating what the constructor does.
            monitors.Initialize();
        }

        public List<ClientMonitor> GetAvailableMonitors()
        {
            if (null != monitors)
            {
                return monitors.GetAvailableMonitors();
            }
            return null;
        }

        public string GetMonitorValue(uint id)
        {
           return monitors.GetValue(id).ToString();
        }

        public void Start()
        {
            monitors.Start();
        }
        public void Stop()
        {
            monitors.Stop();
        }
    }
}
