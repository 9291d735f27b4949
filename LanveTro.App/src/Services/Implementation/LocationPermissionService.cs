/*
 * Returns the location permission status, asking the user only when it is not granted yet.
 */
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamvvm;

namespace LanveTro.App.Services.Implementation
{
    /// <summary>
    /// Asks the platform for the location permission when it is not granted yet.
    /// </summary>
    class LocationPermissionService : ILocationPermissionService
    {
        public async Task<PermissionStatus> AskForLocationServicePermission(BasePageModel basePageModel)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (status == PermissionStatus.Granted)
                return status;

            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
            // When the platform's answer has no entry for Location the status is Unknown, which
            // GeoHelper treats like a refusal.
            return results.TryGetValue(Permission.Location, out var result) ? result : PermissionStatus.Unknown;
        }
    }
}
