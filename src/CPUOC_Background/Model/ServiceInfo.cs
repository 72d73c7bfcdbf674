using Intel.Overclocking.SDK.ServiceInfo;
using System.Collections.Generic;
using System.Linq;

namespace CPUOC_Background.Model
{
    /// <summary>
    /// Wraps the shared service info library instance.
    /// </summary>
    public class ServiceInfo
    {
        private readonly IServiceInfoLibrary serviceInfo;

        public ServiceInfo()
        {
            serviceInfo = ServiceInfoLibrary.Instance;
        }

        public void Reset()
        {
            // The items are listed again at each call, so there is nothing cached to drop.
        }

        public List<ServiceInfoData> GetServiceInfoList()
        {
            // The first item holds the processor name.
            return serviceInfo.GetSystemInfo().Select(x => new ServiceInfoData { Id = x.Name, Data = x.Value }).ToList();
        }
    }

    public class ServiceInfoData
    {
        public string Id { get; set; }
        public string Data { get; set; }
    }
}
