/*
 * Fetches the debtor's delivery addresses from the "deliveryaddress" route with an empty path, so
 * the request goes to ServiceUrl plus "deliveryaddress/"; a call without success throws.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;

namespace LanveTro.App.Services.Implementation
{
    class DeliveryAddressService : BaseService, IDeliveryAddressService
    {
        public DeliveryAddressService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "deliveryaddress")
        {
        }

        public async Task<List<DeliveryAddress>> GetAddressesAsync() => await GetAsync<List<DeliveryAddress>>("");
    }
}
