/*
 * Contract that logs in with debtor number, index number and password, returning a token response.
 */
using System.Threading.Tasks;
using LanveTro.App.Security;

namespace LanveTro.App.Services
{
    public interface ILoginService
    {
        Task<TokenResponse> LoginAsync(string debtorNumber, short indexNumber, string password);
    }
}
