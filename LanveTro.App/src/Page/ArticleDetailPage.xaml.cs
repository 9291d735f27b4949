/*
 * A popup that shows one article, sizes its product image to the window and passes quantity events
 * through the injected messaging center. While it is visible, it shows each "ItemQuantityMessage"
 * text from its own view model in an alert. When the amount entry loses focus it sends
 * "ItemQuantityUnfocused", and the entry keeps only digit text.
 */
using LanveTro.App.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleDetailPage : PopupPage, IBasePage<ArticleDetailPageViewModel>
    {
        private readonly IMessagingCenter _mc;
        public ArticleDetailPage(IMessagingCenter mc)
        {
            InitializeComponent();
            _mc = mc;
            // Image size depends on the page's Height and Width, so it is recomputed whenever the
            // page is resized.
            SizeChanged += SetImageHeight;
            SetImageHeight();
            SetItemAmount();
        }

        protected override void OnAppearing()
        {
            // Paired with the Unsubscribe in OnDisappearing, so quantity alerts only appear while
            // this popup is visible, and only those of its own view model.
            _mc.Subscribe<ArticleDetailPageViewModel, string>(this, "ItemQuantityMessage", async (sender, text) =>
            {
                await DisplayAlert("Artikel bestellen", text, "Sluit");
            }, (ArticleDetailPageViewModel)BindingContext);
            base.OnAppearing();
            SetImageHeight();
        }
        protected override void OnDisappearing()
        {
            _mc.Unsubscribe<ArticleDetailPageViewModel, string>(this, "ItemQuantityMessage");
            base.OnDisappearing();
        }

        /// <summary>
        /// Caps the image at 405 units but shrinks it to leave 150 units for the rest of the popup:
        /// a Height of 500 gives 350, and a Height of 700 keeps 405.
        /// </summary>
        private void SetImageHeight(object sender = null, EventArgs e = null)
        {
            var maxHeight = Height - 150;
            var height = 405d;
            height = height > maxHeight ? maxHeight : height;
            ProductImage.HeightRequest = height;
            ProductImage.WidthRequest = Width;
            NoProductImage.HeightRequest = height;
            NoProductImage.WidthRequest = Width;
        }

        private void SetItemAmount()
        {
            ItemAmount.FontAttributes = FontAttributes.Bold;
            ItemAmount.HorizontalTextAlignment = TextAlignment.Center;
            ItemAmount.VerticalTextAlignment = TextAlignment.Center;
        }

        /// <summary>
        /// Signals through the messaging center, with this page as sender, that amount editing has
        /// finished.
        /// </summary>
        void ItemAmount_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e) { _mc.Send(this, "ItemQuantityUnfocused"); }

        /// <summary>
        /// Any character outside '0'..'9' restores the previous text, so typing "1a" over "1"
        /// reverts to "1". Empty text passes, so the field can be cleared.
        /// </summary>
        void ItemAmount_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (e.NewTextValue == null)
                return;

            for (int i = 0; i < e.NewTextValue.Length; i++)
            {
                if (e.NewTextValue[i] < '0' || e.NewTextValue[i] > '9')
                {
                    ItemAmount.Text = e.OldTextValue;
                    return;
                }
            }
        }
    }
}
