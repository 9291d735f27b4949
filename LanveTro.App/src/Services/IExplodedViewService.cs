/*
 * Contract that fetches the exploded view for a part code.
 */
using System.Threading.Tasks;
using LanveTro.App.Model;

namespace LanveTro.App.Services
{
    public interface IExplodedViewService
    {
        Task<ExplodedView> GetExplodedView(string partCode);
    }
}
