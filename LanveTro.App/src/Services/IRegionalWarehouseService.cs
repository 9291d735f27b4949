/*
 * Contract for fetching all regional warehouses, or those for one article number.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanveTro.App.Model;

namespace LanveTro.App.Services
{
    public interface IRegionalWarehouseService
    {
        Task<List<RegionalWarehouse>> GetAsync();

        Task<List<RegionalWarehouse>> GetAsync(string articleNumber);
    }
}
