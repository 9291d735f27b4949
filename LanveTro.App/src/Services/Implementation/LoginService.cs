/*
 * Posts the login details to the empty path under "connect" and returns the TokenResponse. The
 * short index number widens to SequenceNumber, and the secret comes from IConfig rather than from
 * the caller.
 */
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Security;

namespace LanveTro.App.Services.Implementation
{
    class LoginService : BaseService, ILoginService
    {
        private readonly IConfig _config;

        public LoginService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "connect")
        {
            _config = config;
        }

        public async Task<TokenResponse> LoginAsync(string debtorNumber, short indexNumber, string password)
            => await PostAsync<TokenResponse>("", new TokenRequest() {DebtorNumber = debtorNumber, SequenceNumber = indexNumber, Password = password, Secret = _config.SecretKey});
    }
}
