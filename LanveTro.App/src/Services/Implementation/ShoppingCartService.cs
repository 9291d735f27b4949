/*
 * Wraps the "shoppingcart" endpoints of BaseService. Lines are read, added, changed and deleted by
 * article number as the path. ShoppingCartRequest is the shared body for the two posts to the
 * empty path.
 */
using LanveTro.App.Model;
using LanveTro.App.Security;
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;

namespace LanveTro.App.Services.Implementation
{
    public class ShoppingCartRequest
    {
        public UpdateEmailAddressRequest UpdateEmailAddressRequest { get; set; }
        public FillBridaniaShoppingCartRequest FillBridaniaShoppingCartRequest { get; set; }
    }

    public class UpdateEmailAddressRequest
    {
        public string EmailAddress { get; set; }
    }

    public class FillBridaniaShoppingCartRequest
    {
        public ShoppingCart ShoppingCart { get; set; }
    }

    class ShoppingCartService : BaseService, IShoppingCartService
    {
        private ICredentialStore _credentialStore;
        public ShoppingCartService(HttpClient httpClient, ICredentialStore credentialStore, IConfig config)
            : base(httpClient, credentialStore, config, "shoppingcart")
        {
            _credentialStore = credentialStore;
        }

        public async Task<ShoppingCart> GetShoppingCartAsync() => await GetAsync<ShoppingCart>("");
        /// <summary>
        /// Adding uses POST with the bare quantity as the body. ChangeQuantityAsync uses PUT on the
        /// same article path.
        /// </summary>
        public async Task<bool> AddAsync(string articleNumber, int quantity) => await PostAsync<bool>(articleNumber, quantity);

        /// <summary>
        /// This posts to the same empty path as the Bridania fill and differs only by which request
        /// property is set.
        /// </summary>
        public async Task<bool> UpdateEmailAddressAsync(string newEmailAddress)
        {
            var request = new ShoppingCartRequest() { UpdateEmailAddressRequest = new UpdateEmailAddressRequest { EmailAddress = newEmailAddress } };
            return await PostAsync<bool>("", request);
        }

        public async Task<bool> ChangeQuantityAsync(string articleNumber, int newQuantity) => await PutAsync<bool>(articleNumber, newQuantity);
        public async Task<bool> DeleteAsync(string articleNumber) => await DeleteAsync<bool>(articleNumber);
        /// <summary>
        /// Unlike the overload above, no article segment is sent, so this targets the cart path
        /// itself.
        /// </summary>
        public async Task<bool> DeleteAsync() => await DeleteAsync<bool>("");

        public async Task<bool> FillBridaniaShoppingCartAsync()
        {
            // The cart is fetched first and then posted back inside the request, which takes two
            // round trips. The post carries the cart as it was fetched, so changes made between
            // the two calls are not included.
            var cart = await GetAsync<ShoppingCart>("");
            var request = new ShoppingCartRequest() { FillBridaniaShoppingCartRequest = new FillBridaniaShoppingCartRequest { ShoppingCart = cart } };
            return await PostAsync<bool>("", request);
        }
    }
}
