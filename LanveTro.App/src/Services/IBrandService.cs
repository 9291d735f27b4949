/*
 * Contract that asynchronously fetches the full list of brands.
 */
using LanveTro.App.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanveTro.App.Services
{
    public interface IBrandService
    {
        Task<IEnumerable<Brand>> GetBrandsAsync();
    }
}
