/*
 * Logs in through ILoginService and, on a valid login, stores the credentials and the token in
 * ICredentialStore so later calls can reuse them. TryLoginIfExpired reads those stored credentials
 * back and calls RequestTokenAsync again when the token is absent or past its expiry. It therefore
 * does nothing until RequestTokenAsync has succeeded once. An invalid login returns false and
 * leaves the store untouched.
 */
using System;
using LanveTro.App.Helpers;
using LanveTro.App.Services;
using System.Threading.Tasks;

namespace LanveTro.App.Security
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly ICredentialStore _cs;
        private readonly ILoginService _loginService;
        private readonly IConfig _config;

        public AuthenticationService(ILoginService loginService, ICredentialStore cs, IConfig config)
        {
            _loginService = loginService;
            _cs = cs;
            _config = config;
        }

        public async Task<bool> RequestTokenAsync(string userName, short indexNumber, string password)
        {
            var tokenResponse = await _loginService.LoginAsync(userName, indexNumber, password);

            if (tokenResponse.ValidLogin)
            {
                _cs.SaveCredentials(userName, indexNumber, password);
                // Claims are kept as one comma-joined string, so the claims "a" and "b" are stored
                // as "a,b".
                _cs.SaveToken(tokenResponse.Token, tokenResponse.ValidUntil, string.Join(",", tokenResponse.Claims));
                // An ErrorMessage of "SCMOD|x|y" stores only "x", the segment right after the
                // first bar.
                if (tokenResponse.ErrorMessage != null && tokenResponse.ErrorMessage.StartsWith("SCMOD|"))
                {
                    // parse optional shopping cart migration message
                    _config.Settings.AddOrUpdateValue("ShoppingCartMigrationOnDemand", tokenResponse.ErrorMessage.Split('|')[1]);
                }
            }

            return tokenResponse.ValidLogin;
        }

        public async Task TryLoginIfExpired()
        {
            if (_cs.HasCredentials())
            {
                if (_cs.Token == null || _cs.TokenExpireDate == null || _cs.TokenExpireDate < DateTime.Now)
                {
                    try
                    {
                        await RequestTokenAsync(_cs.Username, _cs.IndexNumber.Value, _cs.Password);
                    }
                    catch (Exception)
                    {
                        // Failed to refresh token. Request token manually!
                    }
                }
            }


        }
    }
}
