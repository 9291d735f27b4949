/*
 * Loads the warehouse detail page's XAML and, each time it appears, runs the base handler and then
 * the bound view model's appearing logic.
 */
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    public partial class RegionalWarehouseDetailPage : BaseContentPage, IBasePage<RegionalWarehouseDetailViewModel>
    {
        /// <summary>
        /// The cast fails unless BindingContext is this view model.
        /// </summary>
        private RegionalWarehouseDetailViewModel VM => (RegionalWarehouseDetailViewModel) BindingContext;

        public RegionalWarehouseDetailPage() : base(false)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            VM.VMOnAppearing();
        }
    }
}
