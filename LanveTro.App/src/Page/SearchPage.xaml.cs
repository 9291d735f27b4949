/*
 * Popup page bound to SearchPageViewModel that focuses its search bar whenever it appears.
 */
using Rg.Plugins.Popup.Pages;
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.Page
{
    public partial class SearchPage : PopupPage, IBasePage<SearchPageViewModel>
    {
        public SearchPage()
        {
            // Builds the XAML-declared controls, including Searchbar, which OnAppearing later
            // focuses.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Searchbar.Focus();
        }
    }
}
