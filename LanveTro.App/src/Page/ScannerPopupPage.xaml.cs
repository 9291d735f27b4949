/*
 * Popup page where an amount is entered for a scanned article. Alerts sent by its view model under
 * ItemQuantityMessage are shown only while the popup is visible, because the subscription is added
 * on appearing and removed on disappearing. The amount field is limited to digits, and losing
 * focus is reported through the messaging center.
 */
using System;
using Rg.Plugins.Popup.Pages;
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    public partial class ScannerPopupPage : PopupPage, IBasePage<ScannerPopupPageViewModel>
    {
        readonly IMessagingCenter _mc;
        public ScannerPopupPage(IMessagingCenter mc)
        {
            InitializeComponent();
            _mc = mc;
        }

        protected override void OnAppearing()
        {
            _mc.Subscribe<ScannerPopupPageViewModel, string>(this, "ItemQuantityMessage", async (sender, text) =>
            {
                await DisplayAlert("Artikel bestellen", text, "Sluit");
            });
            base.OnAppearing();
        }
        
        protected override void OnDisappearing()
        {
            _mc.Unsubscribe<ScannerPopupPageViewModel, string>(this, "ItemQuantityMessage");
            base.OnDisappearing();
        }

        /// <summary>
        /// Sends ItemQuantityUnfocused with this page as the sender and no payload.
        /// </summary>
        void ItemAmount_Unfocused(object sender, FocusEventArgs e)
        {
            _mc.Send(this, "ItemQuantityUnfocused");
        }

        void ItemAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With null text there is nothing to check, so the entry is left as it is.
            if (e.NewTextValue == null) return;
            for (var i = 0; i < e.NewTextValue.Length; i++)
            {
                // Only '0' to '9' are allowed. Any other character, such as a minus, decimal point
                // or space, restores the previous text. Empty text passes.
                if (e.NewTextValue[i] < '0' || e.NewTextValue[i] > '9')
                {
                    ItemAmount.Text = e.OldTextValue;
                    return;
                }
            }
        }
    }
}
