/*
 * Sizes the product image and its placeholder in this popup to the full page width and a height of
 * at most 405 units, keeping 150 units of page height free. The sizing is recalculated at
 * construction, on every size change and again when the popup appears.
 */
using System;

using Rg.Plugins.Popup.Pages;
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NonAssortmentArticleDetailPage : PopupPage, IBasePage<NonAssortmentArticleDetailPageViewModel>
    {
        public NonAssortmentArticleDetailPage()
        {
            InitializeComponent();

            SizeChanged += SetImageHeight;

            SetImageHeight();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetImageHeight();
        }

        void SetImageHeight(object sender = null, EventArgs e = null)
        {
            var maxHeight = Height - 150;
            // The smaller of 405 and the page height minus 150 wins: a 500-high page gives 350 and
            // a 700-high page gives 405. A page shorter than 150 gives a negative request.
            var height = 405 > maxHeight ? maxHeight : 405;

            ProductImage.HeightRequest = height;
            ProductImage.WidthRequest = Width;
            NoProductImage.HeightRequest = height;
            NoProductImage.WidthRequest = Width;
        }
    }
}
