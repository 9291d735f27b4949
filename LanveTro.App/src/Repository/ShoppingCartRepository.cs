/*
 * Keeps one local ShoppingCart in step with the remote cart service. Each operation first calls
 * TryLoginIfExpired and then the service. Add and remove change the local item only when the
 * service returns true, and then call Refresh. Refresh pulls the server cart, merges it into the
 * same local instance, fills in missing gross prices and sends "shoppingCartUpdated" and
 * "updateEmail". Add and remove swallow exceptions, while Clear, SetShoppingCartEmail and
 * FillBridaniaShoppingCartAsync let them propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanveTro.App.Model;
using Xamarin.Forms;
using LanveTro.App.Services;
using LanveTro.App.Security;

namespace LanveTro.App.Repository
{
    public class ShoppingCartRepository : IShoppingCartRepository
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IArticleService _articleService;
        private readonly IMessagingCenter _mc;
        private readonly IShoppingCartService _shoppingCartService;

        /// <summary>
        /// The shown code never reassigns this instance after construction, so Refresh updates its
        /// fields and item list in place.
        /// </summary>
        public ShoppingCart ShoppingCart { get; private set; } = new ShoppingCart();

        public ShoppingCartRepository(IShoppingCartService shoppingCartService, IAuthenticationService authenticationService, IArticleService articleService, IMessagingCenter mc)
        {
            _shoppingCartService = shoppingCartService;
            _authenticationService = authenticationService;
            _articleService = articleService;
            _mc = mc;
        }

        public async Task AddShoppingCartItem(Article article, int quantity = 1)
        {
            try
            {
                await _authenticationService.TryLoginIfExpired();

                var existingItem = ShoppingCart.ShoppingCartItems.FirstOrDefault(i => i.ArticleNumber == article.ArticleNumber);

                if (existingItem != null)
                {
                    // The server is sent the new total, not the increment: an existing quantity of
                    // 3 plus a quantity of 2 sends 5.
                    if (await _shoppingCartService.ChangeQuantityAsync(article.ArticleNumber, existingItem.Quantity + quantity))
                    {
                        existingItem.Quantity += quantity;
                        // Refresh then overwrites Quantity with the server's value anyway.
                        await Refresh();
                    }
                }
                else
                {
                    // A new article is only added on the server; it reaches the local list when
                    // Refresh adds server items that are missing locally.
                    if (await _shoppingCartService.AddAsync(article.ArticleNumber, quantity))
                    {
                        await Refresh();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task Clear()
        {
            await _authenticationService.TryLoginIfExpired();
            // The local cart is neither cleared nor refreshed here, so its items remain until the
            // next Refresh.
            await _shoppingCartService.DeleteAsync();
        }

        public Task<ShoppingCartItem> GetShoppingCartItem(string articleNumber)
        {
            // Lookup runs synchronously against the local cart only and yields null when no item
            // has that article number.
            return Task.FromResult(ShoppingCart?.ShoppingCartItems.FirstOrDefault(i => i.ArticleNumber == articleNumber));
        }

        /// <summary>
        /// Returns true only when an item was added or removed; a change in quantity alone yields
        /// false.
        /// </summary>
        public async Task<bool> Refresh()
        {
            await _authenticationService.TryLoginIfExpired();

            // Guarantees a list exists so that the later Where, Remove and Add calls have
            // something to work on.
            if (ShoppingCart.ShoppingCartItems == null)
            {
                ShoppingCart.ShoppingCartItems = new List<ShoppingCartItem>();
            }

            ShoppingCart newShoppingCart = await _shoppingCartService.GetShoppingCartAsync();

            if (newShoppingCart.ShoppingCartItems == null)
            {
                newShoppingCart.ShoppingCartItems = new List<ShoppingCartItem>();
            }

            // Scalar fields are copied onto the existing instance rather than replacing it.
            ShoppingCart.EmailAddress = newShoppingCart.EmailAddress;
            ShoppingCart.OrderExtraReference = newShoppingCart.OrderExtraReference;
            ShoppingCart.OrderReference = newShoppingCart.OrderReference;
            ShoppingCart.DeliveryAddressCode = newShoppingCart.DeliveryAddressCode;

            // Detect changes

            List<ShoppingCartItem> itemsToRemove = ShoppingCart.ShoppingCartItems.Where(oi => newShoppingCart.ShoppingCartItems.All(ni => ni.ArticleNumber != oi.ArticleNumber)).ToList();

            // Items held locally but absent from the server response are removed. For example,
            // local A,B against server B,C removes A, adds C and returns true.
            bool changes = itemsToRemove.Any();

            // Remove items

            try
            {
                // itemsToRemove was materialised with ToList, so removing from the list here does
                // not disturb the enumeration.
                foreach (ShoppingCartItem item in itemsToRemove)
                {
                    ShoppingCart.ShoppingCartItems.Remove(item);
                }
            }
            catch (Exception)
            {

            }

            // Add or update items

            try
            {
                foreach (ShoppingCartItem cartItem in newShoppingCart.ShoppingCartItems)
                {
                    try
                    {
                        var item = ShoppingCart.ShoppingCartItems.FirstOrDefault(i => i.ArticleNumber == cartItem.ArticleNumber);

                        if (item == null)
                        {
                            // The server's object itself is added, so its Article is the one the
                            // price lookup below reads.
                            ShoppingCart.ShoppingCartItems.Add(cartItem);
                            changes = true;
                        }
                        else
                        {
                            // The existing local object is kept and only its index and quantity
                            // are overwritten, so references already held see the update.
                            item.IndexNumber = cartItem.IndexNumber;
                            item.Quantity = cartItem.Quantity;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            // Items whose Article.GrossPrice is -1 are treated as unpriced and fetched one article
            // at a time. If an article comes back null, that item keeps -1.
            try
            {
                // Get gross prices
                var shoppingCartItemsWithoutPrices = ShoppingCart.ShoppingCartItems.Where(x => x.Article.GrossPrice == -1);

                foreach (var cartItem in shoppingCartItemsWithoutPrices)
                {
                    var article = await _articleService.GetArticleAsync(cartItem.ArticleNumber);

                    if (article != null)
                    {
                        cartItem.Article.GrossPrice = article.GrossPrice;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Both messages are sent even when an earlier step threw and was swallowed.
            _mc.Send(this, "shoppingCartUpdated");
            _mc.Send(this, "updateEmail");

            return changes;
        }

        public async Task EmptyShoppingCartForItem(string articleNumber)
        {
            // A quantity of 0 tells the internal method to delete the whole item.
            await RemoveShoppingCartItemInternal(articleNumber, 0);
        }

        public async Task RemoveShoppingCartItem(string articleNumber, int quantityToRemove)
        {
            await RemoveShoppingCartItemInternal(articleNumber, quantityToRemove);
        }

        private async Task RemoveShoppingCartItemInternal(string articleNumber, int quantityToRemove)
        {
            try
            {
                await _authenticationService.TryLoginIfExpired();

                var item = ShoppingCart.ShoppingCartItems.FirstOrDefault(i => i.ArticleNumber == articleNumber);

                if (item == null)
                {
                    return;
                }

                // With Quantity 3, removing 5 (or 0) deletes the item, while removing 2 changes
                // the server quantity to 1.
                if (quantityToRemove == 0 || item.Quantity <= quantityToRemove)
                {
                    if (await _shoppingCartService.DeleteAsync(articleNumber))
                    {
                        item.Quantity = 0;
                        ShoppingCart.ShoppingCartItems.Remove(item);
                    }
                }
                else
                {
                    if (await _shoppingCartService.ChangeQuantityAsync(articleNumber, item.Quantity - quantityToRemove))
                    {
                        item.Quantity -= quantityToRemove;

                        if (item.Quantity < 0)
                        {
                            item.Quantity = 0;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Refresh runs even after the early return for an unknown article or a swallowed
                // exception, and exceptions thrown by Refresh itself propagate from here.
                await Refresh();
            }
        }

        public async Task SetShoppingCartEmail(string email)
        {
            await _authenticationService.TryLoginIfExpired();
            await _shoppingCartService.UpdateEmailAddressAsync(email);
        }

        public async Task<bool> FillBridaniaShoppingCartAsync()
        {
            await _authenticationService.TryLoginIfExpired();
            // The service's boolean is passed through unchanged, with no Refresh afterwards.
            return await _shoppingCartService.FillBridaniaShoppingCartAsync();
        }
    }
}
