/*
 * Builds the main tabbed view model from tab page models resolved out of the container and handles
 * app-wide navigation. A "navSearch" message from any BaseContentPage opens the search page as a
 * popup, while NavigateSearch pushes it as a normal page. From construction on, the view model
 * watches connectivity and shows the no-connection popup when the app starts offline or whenever
 * the connection drops.
 */
using Autofac;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using LanveTro.App.Helpers;
using LanveTro.App.Page;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.ViewModel
{
    public class MasterPageViewModel : BasePageModel
    {
        public IEnumerable<BasePageModel> TabPages { get; set; }

        public MasterPageViewModel(IMessagingCenter mc )
        {
            var regionalWarehousesPageViewModel = ConfigBase.Container.Resolve<RegionalWarehousesViewModel>();
            // The warehouses tab is cleared of any article number, so it opens without one.
            regionalWarehousesPageViewModel.ArticleNumber = null;
            TabPages = new List<BasePageModel>
            {
                ConfigBase.Container.Resolve<BrandsPageViewModel>(),
                ConfigBase.Container.Resolve<ShoppingCartPageViewModel>(),
                regionalWarehousesPageViewModel,
                ConfigBase.Container.Resolve<SettingsPageViewModel>(),
            };

            mc.Subscribe<BaseContentPage>(this, "navSearch", async sender =>
            {
                var page = this.GetPageAsNewInstance<SearchPageViewModel>();
                await this.PushPopupAsync(page);
            });

            CrossConnectivity.Current.ConnectivityChanged += CheckConnection;
            if (!CrossConnectivity.Current.IsConnected)
            {
                ShowNoConnectionPage();
            }
        }

        public void NavigateSearch()
        {
            var page = this.GetPageAsNewInstance<SearchPageViewModel>();
            // The empty action leaves the new search view model as it was created, and the last
            // argument is false only on UWP.
            this.PushPageAsync(
                page,
                vm =>
                {
                },
                Device.RuntimePlatform != Device.UWP
            );
        }

        private void CheckConnection(object sender, ConnectivityChangedEventArgs args)
        {
            // Only a lost connection is acted on; regaining the connection does nothing here.
            if (!args.IsConnected)
            {
                ShowNoConnectionPage();
            }
        }

        private void ShowNoConnectionPage()
        {
            var page = this.GetPageAsNewInstance<NoConnectionPageViewModel>();
            this.PushPopupAsync(page);
        }
    }
}
