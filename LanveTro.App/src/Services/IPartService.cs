/*
 * Contract for fetching one part by its code, or all the parts of a brand's device.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanveTro.App.Model;

namespace LanveTro.App.Services
{
    public interface IPartService
    {
        Task<Part> GetPartAsync(string partCode);

        Task<List<Part>> GetPartsAsync(string brandCode, string deviceName);
    }
}
