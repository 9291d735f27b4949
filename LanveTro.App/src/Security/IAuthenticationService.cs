/*
 * Contract for requesting an auth token and logging in again once it has expired.
 */
using System.Threading.Tasks;

namespace LanveTro.App.Security
{
    public interface IAuthenticationService
    {
        Task<bool> RequestTokenAsync(string userName, short indexNumber,  string password);
        Task TryLoginIfExpired();
    }
}
