/*
 * A brands page that pushes the articles page or a brand page onto its own navigation stack when
 * the messaging center asks. The "navArticles" handlers last for the page's lifetime, while
 * "navBrand" is handled only while the page is visible.
 */
using LanveTro.App.Helpers;
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrandsPage : BaseContentPage, IBasePage<BrandsPageViewModel>
    {
        private readonly IMessagingCenter _mc;
        private BrandsPageViewModel Vm => (BrandsPageViewModel)BindingContext;

        public BrandsPage(IMessagingCenter mc) : base(true)
        {
            InitializeComponent();
            // Without an injected center, a new MessagingCenter is used. These subscriptions then
            // only see messages sent through that instance.
            _mc = mc ?? new MessagingCenter();

            // Both article detail view models can request the articles page. The helper supplies
            // the page with its view model updated, and animation is off on UWP.
            _mc.Subscribe<ArticleDetailPageViewModel, MessageCenterNavHelper<ArticlesPageViewModel>>(this, "navArticles", async (vm, pageHelper) =>
            {
                await Navigation.PushAsync(pageHelper.GetPageAndUpdateVM(), Device.RuntimePlatform != "UWP");
            });
            _mc.Subscribe<NonAssortmentArticleDetailPageViewModel, MessageCenterNavHelper<ArticlesPageViewModel>>(this, "navArticles", async (vm, pageHelper) =>
            {
                await Navigation.PushAsync(pageHelper.GetPageAndUpdateVM(), Device.RuntimePlatform != "UWP");
            });
        }

        protected override void OnAppearing()
        {
            Vm.TrackGA();
            // Subscribed on each appearance and removed in OnDisappearing, so only a visible
            // brands page reacts to "navBrand".
            _mc.Subscribe<BrandsPageViewModel, MessageCenterNavHelper<BrandPageViewModel>>(this, "navBrand", async (vm, pageHelper) =>
            {
                await Navigation.PushAsync(pageHelper.GetPageAndUpdateVM(), Device.RuntimePlatform != "UWP");
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            _mc.Unsubscribe<BrandsPageViewModel, MessageCenterNavHelper<BrandPageViewModel>>(this, "navBrand");
            base.OnDisappearing();
        }
    }
}
