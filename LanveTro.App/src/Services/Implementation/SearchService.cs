using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;

namespace LanveTro.App.Services.Implementation
{
    class SearchService : BaseService, ISearchService
    {
        public SearchService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "search")
        {
        }

        /// <summary>
        /// The search text is encoded, so "&amp;", "#" or spaces reach the server as typed.
        /// </summary>
        public async Task<List<Article>> SearchAsync(string searchString)
            => await GetAsync<List<Article>>("?searchValue=" + searchString.PathEncode());
    }
}
