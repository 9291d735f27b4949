/*
 * Reads parts through BaseService.GetAsync. The list call takes a brand code and a device name as
 * two slash-joined segments. The single-part call takes one part code. Every argument passes
 * through PathEncode first.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;

namespace LanveTro.App.Services.Implementation
{
    class PartService : BaseService, IPartService
    {
        public PartService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "part")
        {
        }

        public async Task<List<Part>> GetPartsAsync(string brandCode, string deviceName)
            => await GetAsync<List<Part>>(brandCode.PathEncode() + "/" + deviceName.PathEncode());

        /// <summary>
        /// The part code is path-encoded, as in the other lookups.
        /// </summary>
        public async Task<Part> GetPartAsync(string partCode) => await GetAsync<Part>(partCode.PathEncode());
    }
}
