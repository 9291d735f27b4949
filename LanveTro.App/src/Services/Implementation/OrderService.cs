/*
 * Places an order by posting an anonymous object with the cart's delivery date, delivery address
 * code and two references. The cart lines and the rest of ShoppingCart are not part of the body.
 */
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanveTro.App.Services.Implementation
{
    class OrderService : BaseService, IOrderService
    {
        public OrderService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "order")
        {
        }

        public async Task<bool> PostAsync(ShoppingCart shoppingCart)
            => await PostAsync<bool>("", new { shoppingCart.DeliveryDate, shoppingCart.DeliveryAddressCode, shoppingCart.OrderReference, shoppingCart.OrderExtraReference });
    }
}
