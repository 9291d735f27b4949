/*
 * Contract for the locally held shopping cart: it exposes the current cart and async calls to add,
 * remove, look up and clear items by article number, set the cart's email, refresh it and report
 * success, and fill the Bridania cart.
 */
using LanveTro.App.Model;
using System.Threading.Tasks;

namespace LanveTro.App.Repository
{
    public interface IShoppingCartRepository
    {
        ShoppingCart ShoppingCart { get; }

        Task AddShoppingCartItem(Article article, int quantity);
        Task Clear();
        Task<ShoppingCartItem> GetShoppingCartItem(string articleNumber);
        Task<bool> Refresh();
        Task EmptyShoppingCartForItem(string articleNumber);
        Task RemoveShoppingCartItem(string articleNumber, int quantity);
        Task SetShoppingCartEmail(string email);
        /// <summary>
        /// Returns whether the Bridania cart could be filled.
        /// </summary>
        Task<bool> FillBridaniaShoppingCartAsync();
    }
}
