/*
 * Fetches all brands from the "brand" route; the empty path makes the request go to ServiceUrl
 * plus "brand/", and a call without success throws.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;

namespace LanveTro.App.Services.Implementation
{
    class BrandService : BaseService, IBrandService
    {
        public BrandService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "brand")
        {
        }

        public async Task<IEnumerable<Brand>> GetBrandsAsync() => await GetAsync<List<Brand>>("");
    }
}
