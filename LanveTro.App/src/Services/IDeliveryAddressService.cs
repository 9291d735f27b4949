/*
 * Contract that asynchronously fetches the delivery addresses, taking no parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanveTro.App.Model;

namespace LanveTro.App.Services
{
    public interface IDeliveryAddressService
    {
        Task<List<DeliveryAddress>> GetAddressesAsync();
    }
}
