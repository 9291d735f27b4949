/*
 * Loads the error list for one device through BaseService.GetAsync. The brand code and the device
 * name each pass through PathEncode and are joined by a slash, brand first.
 */
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanveTro.App.Services.Implementation
{
    class ErrorCodeService : BaseService, IErrorCodeService
    {
        public ErrorCodeService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "errorcode")
        {
        }

        public async Task<List<Error>> GetAsync(string brandCode, string deviceName)
            => await GetAsync<List<Error>>(brandCode.PathEncode() + "/" + deviceName.PathEncode());
    }
}
