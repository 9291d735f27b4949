/*
 * Lists regional warehouses, either all of them via the empty path or those for one article
 * number. The article number is appended without PathEncode, so it is sent exactly as passed.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;

namespace LanveTro.App.Services.Implementation
{
    class RegionalWarehouseService : BaseService, IRegionalWarehouseService
    {
        public RegionalWarehouseService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "RegionalWarehouse")
        {
        }
        public async Task<List<RegionalWarehouse>> GetAsync() => await GetAsync<List<RegionalWarehouse>>("");
        public async Task<List<RegionalWarehouse>> GetAsync(string articleNumber) => await GetAsync<List<RegionalWarehouse>>(articleNumber);
    }
}
