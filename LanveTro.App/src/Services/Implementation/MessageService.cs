/*
 * Fetches messages for an OS id and app version given as two path segments. Unlike the device and
 * part lookups, neither value goes through PathEncode, so each is appended as given.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;

namespace LanveTro.App.Services.Implementation
{
    class MessageService : BaseService, IMessageService
    {

        public MessageService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "message")
        {
        }

        public async Task<IEnumerable<Message>> GetAsync(string osId, string appVersion)
            => await GetAsync<List<Message>>($"{osId}/{appVersion}");
    }
}
