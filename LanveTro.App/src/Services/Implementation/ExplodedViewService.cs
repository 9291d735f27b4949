/*
 * Loads an exploded view for a part code, running the code through PathEncode and falling back to
 * an empty path when that returns null.
 */
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;

namespace LanveTro.App.Services.Implementation
{
    class ExplodedViewService : BaseService, IExplodedViewService
    {
        public ExplodedViewService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "explodedview")
        {
        }
        public async Task<ExplodedView> GetExplodedView(string partCode) => await GetAsync<ExplodedView>(partCode.PathEncode() ?? "");
    }
}
