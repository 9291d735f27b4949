/*
 * Shows a popup while the device has no network connection and removes it once connectivity
 * returns. The constructor subscribes to connectivity changes, and OnDisappearing unsubscribes.
 * Neither the back button nor a tap outside the popup closes it.
 */
using Plugin.Connectivity.Abstractions;
using Rg.Plugins.Popup.Services;
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;
using Plugin.Connectivity;

namespace LanveTro.App.Page
{
    public partial class NoConnectionPage : Rg.Plugins.Popup.Pages.PopupPage, IBasePage<NoConnectionPageViewModel>
    {
        public NoConnectionPage()
        {
            InitializeComponent();
            CrossConnectivity.Current.ConnectivityChanged += CheckConnection;
        }

        private void CheckConnection(object sender, ConnectivityChangedEventArgs args)
        {
            // The popup is removed only on connected events; disconnect events leave it open.
            if (args.IsConnected)
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CrossConnectivity.Current.ConnectivityChanged -= CheckConnection;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the background is tapped.
            return false;
        }
    }
}
