/*
 * Code-behind for the shopping cart page, which builds its XAML-defined content and pairs with its
 * view model through IBasePage.
 */
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BridaniaShoppingCartPage : ContentPage, IBasePage<BridaniaShoppingCartPageViewModel>
    {
        public BridaniaShoppingCartPage()
        {
            InitializeComponent();
        }
    }
}
