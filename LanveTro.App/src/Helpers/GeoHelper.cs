using System;
using System.Threading.Tasks;
using LanveTro.App.Model;
using LanveTro.App.Services;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamvvm;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace LanveTro.App.Helpers
{
    public static class GeoHelper
    {
        /// <summary>
        /// Asks for the location permission and hands the device's position to onPosition. Returns false, without
        /// calling onPosition, when the permission is refused or no position can be had.
        /// </summary>
        public static async Task<bool> TryGetCurrentPositionAsync(BasePageModel pageModel, ILocationPermissionService permissionService, Action<LatLng> onPosition)
        {
            try
            {
                if (await permissionService.AskForLocationServicePermission(pageModel) != PermissionStatus.Granted)
                    return false;

                var location = await Geolocation.GetLastKnownLocationAsync() ?? await Geolocation.GetLocationAsync();
                if (location == null)
                    return false;

                onPosition(new LatLng(location.Latitude, location.Longitude));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
