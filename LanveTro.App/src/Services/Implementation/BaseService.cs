using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Security;
using Newtonsoft.Json;

namespace LanveTro.App.Services.Implementation
{
    /// <summary>
    /// Calls ServiceUrl + route + "/" + path of the current application mode, with the stored token as bearer,
    /// and (de)serializes the bodies as JSON. A call the server does not answer with success throws.
    /// </summary>
    abstract class BaseService
    {
        private readonly HttpClient _client;
        private readonly ICredentialStore _cs;
        private readonly IConfig _config;
        private readonly string _route;

        protected BaseService(HttpClient client, ICredentialStore cs, IConfig config, string route)
        {
            _client = client;
            _cs = cs;
            _config = config;
            _route = route;
        }

        protected Uri GetUri(string path) => new Uri(_config.ServiceUrl + _route + "/" + path);

        protected Task<T> GetAsync<T>(string path) => SendAsync<T>(HttpMethod.Get, path, null);

        protected Task<T> PostAsync<T>(string path, object content) => SendAsync<T>(HttpMethod.Post, path, content);

        protected Task<T> PutAsync<T>(string path, object content) => SendAsync<T>(HttpMethod.Put, path, content);

        protected Task<T> DeleteAsync<T>(string path) => SendAsync<T>(HttpMethod.Delete, path, null);

        protected async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object content)
        {
            var request = new HttpRequestMessage(method, GetUri(path));
            if (_cs.Token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _cs.Token);
            }
            if (content != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
            }
            // A call over the network ends after the caller has its task, never within the call; the view
            // models' task watchers count on that, also when the server answers at once over loopback.
            await Task.Yield();
            return await _client.SendAsync(request);
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object content)
        {
            using (var response = await SendAsync(method, path, content))
            {
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
