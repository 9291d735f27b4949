/*
 * A page for a single brand. On each appearance it lets its view model prepare before the base
 * appearing logic runs, and it shows the search toolbar item.
 */
using LanveTro.App.ViewModel;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrandPage : BaseContentPage, IBasePage<BrandPageViewModel>
    {
        private BrandPageViewModel Vm => (BrandPageViewModel)BindingContext;
        public BrandPage() : base(true)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            Vm.VMOnAppearing();
            base.OnAppearing();
        }
    }
}
