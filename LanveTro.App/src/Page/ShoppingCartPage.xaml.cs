/*
 * Code-behind for the shopping cart page, which turns messages from its ShoppingCartPageViewModel
 * into navigation. While the page is visible it listens for requests to open the scanner, order
 * detail or Bridania cart page, or a scanner popup carrying a code. The subscriptions are added
 * when the page appears and removed when it disappears, so a hidden cart page does not navigate. A
 * button handler asks the user to confirm before moving the cart contents to Bridania.nl.
 */
using System;
using LanveTro.App.Helpers;
using LanveTro.App.ViewModel;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.Page
{
    public partial class ShoppingCartPage : BaseContentPage, IBasePage<ShoppingCartPageViewModel>
    {
        private readonly IMessagingCenter _mc;

        /// <summary>
        /// Casts BindingContext on every access. If the context is missing or of another type,
        /// calls such as VM.TrackGA fail.
        /// </summary>
        private ShoppingCartPageViewModel VM => (ShoppingCartPageViewModel)BindingContext;

        public ShoppingCartPage(IMessagingCenter mc) : base(true)
        {
            InitializeComponent();

            _mc = mc;

        }

        /// <summary>
        /// Subscribing on every appearance adds no duplicate handlers, because OnDisappearing
        /// removes each subscription with the same sender type, argument type and message name.
        /// </summary>
        protected override void OnAppearing()
        {
            _mc.Subscribe<ShoppingCartPageViewModel, MessageCenterNavHelper<ScannerPageViewModel>>(this, "navBarcode",
                async (sender, pageHelper) =>
                {
                    // The push is animated on every platform except UWP.
                    await Navigation.PushAsync(pageHelper.GetPageAndUpdateVM(), Device.RuntimePlatform != Device.UWP);
                });

            _mc.Subscribe<ShoppingCartPageViewModel, MessageCenterNavHelper<OrderDetailPageViewModel>>(this, "navOrderpage",
                async (sender, pageHelper) =>
                {
                    await Navigation.PushAsync(pageHelper.GetPageAndUpdateVM(), Device.RuntimePlatform != Device.UWP);
                });

            _mc.Subscribe<ShoppingCartPageViewModel, MessageCenterNavHelper<BridaniaShoppingCartPageViewModel>>(this, "navBridaniaShoppingCartPage",
                async (sender, pageHelper) =>
                {
                    await Navigation.PushAsync(pageHelper.GetPageAndUpdateVM(), Device.RuntimePlatform != Device.UWP);
                });


            _mc.Subscribe<ShoppingCartPageViewModel, string>(this, "BypassScannerForUWP",
                async (sender, code) =>
                {
                    // A new popup page and view model are created for each message, so no code is
                    // carried over from an earlier scan.
                    var popupPage = this.GetPageAsNewInstance<ScannerPopupPageViewModel>();

                    // first set the code to the viewmodel and BINDING CONTEXT of popup page
                    popupPage.GetPageModel().Code = code;

                    // then push it
                    await Navigation.PushPopupAsync((PopupPage)popupPage, true);
                });

            // Runs on each appearance, including when the user returns from a page pushed by this
            // one.
            VM.TrackGA();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Each removal needs the exact type arguments and message name used in OnAppearing. If
            // they differ, the handler stays registered and can navigate from a page that is not
            // shown.
            _mc.Unsubscribe<ShoppingCartPageViewModel, MessageCenterNavHelper<ScannerPageViewModel>>(this, "navBarcode");
            _mc.Unsubscribe<ShoppingCartPageViewModel, MessageCenterNavHelper<OrderDetailPageViewModel>>(this, "navOrderpage");
            _mc.Unsubscribe<ShoppingCartPageViewModel, MessageCenterNavHelper<BridaniaShoppingCartPageViewModel>>(this, "navBridaniaShoppingCartPage");
            _mc.Unsubscribe<ShoppingCartPageViewModel, string>(this, "BypassScannerForUWP");

            base.OnDisappearing();
        }

        private async void BridaniaCartClicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Let op!", "Verplaatsen naar winkelwagen Bridania.nl verwijdert alle artikelen uit de LanveTro winkelwagen.\n\nMogen de artikelen nu verplaatst worden?", "Ja", "Nee");

            // Returns with the cart unchanged if the user answers "Nee".
            if (!answer)
            {
                return;
            }

            // Set before the await so bound UI can show the move in progress. This handler does
            // not clear the flag afterwards.
            VM.ShowMovingToShoppingCartBridaniaNL = true;

            // A false result means the move failed. The user is told that the articles were not
            // moved.
            if (!await VM.MoveToShoppingCartBridaniaNLCommand())
            {
                await DisplayAlert("Let op!", "Er is iets fout gegaan!\n\nDe artikelen zijn niet verplaatst naar de winkelwagen van Bridania.nl", "Ok");
            }
        }
    }
}
