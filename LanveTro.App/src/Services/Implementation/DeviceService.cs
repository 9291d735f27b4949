/*
 * Fetches devices through BaseService.GetAsync and passes "device" to the base constructor. Both
 * lookups run PathEncode on their arguments. A single device is addressed as two segments, brand
 * first, joined by a slash.
 */
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanveTro.App.Services.Implementation
{
    class DeviceService : BaseService, IDeviceService
    {
        public DeviceService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "device")
        {
        }

        public async Task<IEnumerable<Device>> GetDevicesAsync(string brandCode) => await GetAsync<List<Device>>(brandCode.PathEncode());

        public async Task<Device> GetDeviceAsync(string brandCode, string deviceName)
            => await GetAsync<Device>(brandCode.PathEncode() + "/" + deviceName.PathEncode());
    }
}
