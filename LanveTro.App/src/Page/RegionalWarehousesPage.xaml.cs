/*
 * Drives navigation for the regional warehouses page through a messaging center. A subscription
 * made at construction pushes the page carried by ArticleDetailPageViewModel messages. A second
 * subscription, live only between appearing and disappearing, pushes warehouse detail pages
 * requested by this page's own view model. Pushes animate on every platform except UWP.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;
using LanveTro.App.Helpers;
using LanveTro.App.ViewModel;

namespace LanveTro.App.Page
{
    public partial class RegionalWarehousesPage : BaseContentPage, IBasePage<RegionalWarehousesViewModel>
    {
        private readonly IMessagingCenter _mc;

        private RegionalWarehousesViewModel VM => (RegionalWarehousesViewModel) BindingContext;

        public RegionalWarehousesPage(IMessagingCenter mc) : base(false)
        {
            InitializeComponent();
            _mc = mc;
            _mc.Subscribe<ArticleDetailPageViewModel, MessageCenterNavHelper<RegionalWarehousesViewModel>>(this,
                "navRegionalWarehouses", (vm, helper) =>
                {
                    // A null context or a null ArticleNumber both lead to the push, while any set
                    // article number skips it.
                    if (((RegionalWarehousesViewModel) BindingContext)?.ArticleNumber == null)
                    {
                        Navigation.PushAsync(helper.GetPageAndUpdateVM(), Device.RuntimePlatform != Device.UWP);
                    }
                });
        }

        protected override void OnAppearing()
        {
            // This subscribes before VM.VMOnAppearing so a request sent during that call is
            // received, and OnDisappearing removes it so repeat visits don't stack handlers.
            _mc.Subscribe<RegionalWarehousesViewModel, MessageCenterNavHelper<RegionalWarehouseDetailViewModel>>(this,
                "navRegionalWarehouse", (vm, pageHelper) =>
                {
                    Navigation.PushAsync(pageHelper.GetPageAndUpdateVM(), Device.RuntimePlatform != Device.UWP);
                });
            
            VM.VMOnAppearing();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            _mc.Unsubscribe<RegionalWarehousesViewModel, MessageCenterNavHelper<RegionalWarehouseDetailViewModel>>(this,
                "navRegionalWarehouse");
            base.OnDisappearing();
        }
    }
}
