/*
 * Contract that fetches the error list for a given brand and device.
 */
using LanveTro.App.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanveTro.App.Services
{
    public interface IErrorCodeService
    {
        Task<List<Error>> GetAsync(string brandCode, string deviceName);
    }
}
