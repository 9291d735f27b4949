/*
 * Contract for fetching all devices of a brand, or one device by brand and name.
 */
using LanveTro.App.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanveTro.App.Services
{
    public interface IDeviceService
    {
        Task<IEnumerable<Device>> GetDevicesAsync(string brandCode);
        Task<Device> GetDeviceAsync(string brandCode, string deviceName);
    }
}
