/*
 * Contract for shopping cart operations: add, change quantity, delete one article or the whole
 * cart, update the email and fill the Bridania cart, each returning success, plus fetching the
 * cart itself.
 */
using System.Threading.Tasks;
using LanveTro.App.Model;

namespace LanveTro.App.Services
{
    public interface IShoppingCartService
    {
        Task<bool> AddAsync(string articleNumber, int quantity);
        Task<bool> ChangeQuantityAsync(string articleNumber, int newQuantity);
        Task<bool> DeleteAsync();
        Task<bool> DeleteAsync(string articleNumber);
        Task<ShoppingCart> GetShoppingCartAsync();
        Task<bool> UpdateEmailAddressAsync(string newEmailAddress);

        Task<bool> FillBridaniaShoppingCartAsync();
    }
}
