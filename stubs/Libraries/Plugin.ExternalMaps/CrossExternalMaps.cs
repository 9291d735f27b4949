// Stands in for the Plugin.ExternalMaps package, which no registry serves: written from its callers in this
// repository. It hands a maps address to the platform, which opens the maps app for it.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType
    {
        Default,
        Driving
    }

    public interface IExternalMaps
    {
        Task<bool> NavigateTo(string name, string street, string city, string state, string zip, string country,
            string countryCode, NavigationType navigationType = NavigationType.Default);
    }
}

namespace Plugin.ExternalMaps
{
    using Plugin.ExternalMaps.Abstractions;

    public static class CrossExternalMaps
    {
        public static IExternalMaps Current { get; } = new ExternalMapsImplementation();
    }

    class ExternalMapsImplementation : IExternalMaps
    {
        /// <summary>
        /// Driving asks for a route to the address, Default only shows it on the map.
        /// </summary>
        public Task<bool> NavigateTo(string name, string street, string city, string state, string zip, string country,
            string countryCode, NavigationType navigationType = NavigationType.Default)
        {
            var address = Uri.EscapeDataString(string.Join(", ",
                new[] { street, (zip + " " + city).Trim(), state, country }.Where(p => !string.IsNullOrWhiteSpace(p))));
            var uri = navigationType == NavigationType.Driving
                ? "google.navigation:q=" + address + "&mode=d"
                : "geo:0,0?q=" + address + "(" + Uri.EscapeDataString(name) + ")";
#pragma warning disable CS0618 // The platform services open the address as the platform's maps intent would.
            Device.OpenUri(new Uri(uri));
#pragma warning restore CS0618
            return Task.FromResult(true);
        }
    }
}
