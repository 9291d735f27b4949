/*
 * Contract that asks for location permission on behalf of a page model, returning the resulting
 * status.
 */
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Xamvvm;

namespace LanveTro.App.Services
{
    public interface ILocationPermissionService
    {
        Task<PermissionStatus> AskForLocationServicePermission(BasePageModel basePageModel);
    }
}
