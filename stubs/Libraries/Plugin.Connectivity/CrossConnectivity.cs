// Stands in for the Plugin.Connectivity package, which no registry serves: written from its callers in this
// repository. It reports the machine's own network state.
using System;
using System.Net.NetworkInformation;
using Xamarin.Forms;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation : IConnectivity
    {
        public ConnectivityImplementation()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => OnConnectivityChanged(e.IsAvailable);
        }

        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Raised on the main thread, as the platform's connectivity broadcast is.
        /// </summary>
        public void OnConnectivityChanged(bool isConnected)
        {
            Device.BeginInvokeOnMainThread(() =>
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = isConnected }));
        }
    }
}
