/*
 * Contract that posts a shopping cart as an order and returns whether it succeeded.
 */
using LanveTro.App.Model;
using System.Threading.Tasks;

namespace LanveTro.App.Services
{
    public interface IOrderService
    {
        Task<bool> PostAsync(ShoppingCart shoppingCart);
    }
}
