// Stand-in for Intel's tuning SDK (system information and platform checks); see StateFile.cs.
using System.Collections.Generic;
using System.Linq;
using Intel.Overclocking.SDK.ServiceInfo;

namespace Intel.Overclocking.SDK.ServiceInfo
{
    public class ClientSystemInfoItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public interface IServiceInfoLibrary
    {
        List<ClientSystemInfoItem> GetSystemInfo();
        List<string> ListPlatformCompatibilityIssues();
    }

    public class ServiceInfoLibrary : IServiceInfoLibrary
    {
        public static readonly IServiceInfoLibrary Instance = new ServiceInfoLibrary();

        private ServiceInfoLibrary() { }

        public List<ClientSystemInfoItem> GetSystemInfo()
        {
            return StateFile.Read("info").Select(f => new ClientSystemInfoItem { Name = f[0], Value = f[1] }).ToList();
        }

        public List<string> ListPlatformCompatibilityIssues()
        {
            return StateFile.Read("issue").Select(f => f[0]).ToList();
        }
    }
}

namespace Intel.Overclocking.SDK
{
    public class IntelOverclockingLibrary
    {
        public IServiceInfoLibrary SystemInfoLib
        {
            get { return ServiceInfoLibrary.Instance; }
        }

        /// <summary>
        /// False while the platform lists a compatibility issue.
        /// </summary>
        public bool InitializeCheck()
        {
            return PlatformCompatibilityCheck();
        }

        public bool PlatformCompatibilityCheck()
        {
            return SystemInfoLib.ListPlatformCompatibilityIssues().Count == 0;
        }
    }
}
