/*
 * The root tabbed page that switches tabs in response to messages from view models. A login
 * request opens the settings tab and records which tab to return to. Requests for "navToTab", a
 * search article, regional warehouses or articles select the matching child. A child is matched by
 * the exact type of its binding context.
 */
using System;
using System.Linq;
using LanveTro.App.Helpers;
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : BaseTabbedPage, IBasePage<MasterPageViewModel>
    {
        public MasterPage(IMessagingCenter mc)
        {
            InitializeComponent();

            #region messagingcenter

            //When request login
            void SubscribeLoginRequest<T, returnTab>() where T : class where returnTab : class =>
                mc.Subscribe<T>(this, "navLogin", (sender) => { NavigateToSettings(typeof(returnTab)); });
            // The first type is the sender and the second is the tab recorded for return. Cart
            // requests return to the cart, while article detail and errors requests return to
            // brands.
            SubscribeLoginRequest<ShoppingCartPageViewModel, ShoppingCartPageViewModel>();
            SubscribeLoginRequest<ArticleDetailPageViewModel, BrandsPageViewModel>();
            SubscribeLoginRequest<ErrorsPageViewModel, BrandsPageViewModel>();


            //Return to page if login failed
            mc.Subscribe<SettingsPageViewModel, Type>(this, "navToTab", (sender, type) => { NavigateToVM(type); });
            // Settings and article detail can send a view model type here to select that tab.
            mc.Subscribe<ArticleDetailPageViewModel, Type>(this, "navToTab", (sender, pageType) => { NavigateToVM(pageType); });
            //close search page after article selection.
            mc.Subscribe<SearchPageViewModel, Xamarin.Forms.Page>(this, "navArticle", (vm, page) => NavigateToVM(typeof(BrandsPageViewModel)));

            // The helper payload is not used; only the tab is switched.
            mc.Subscribe<ArticleDetailPageViewModel, MessageCenterNavHelper<RegionalWarehousesViewModel>>(this, "navRegionalWarehouses", (vm, page) => NavigateToVM(typeof(RegionalWarehousesViewModel)));
            mc.Subscribe<object, string>(this, "resetRegionalWarehouses", (vm, pg) =>
            {
                // First throws if no tab has a RegionalWarehousesViewModel. Pages pushed on that
                // tab are popped, without awaiting, before the tab is selected.
                var warehouses = Children.First(p => p.BindingContext.GetType() == typeof(RegionalWarehousesViewModel));
                if (warehouses.Navigation.NavigationStack.Count > 1)
                    warehouses.Navigation.PopToRootAsync();
                CurrentPage = warehouses;
            });

            // Here only the brands tab is selected. The brands page's own "navArticles" handler
            // pushes the articles page.
            mc.Subscribe<ArticleDetailPageViewModel, MessageCenterNavHelper<ArticlesPageViewModel>>(this, "navArticles", (vm, page) => NavigateToVM(typeof(BrandsPageViewModel)));
            mc.Subscribe<NonAssortmentArticleDetailPageViewModel, MessageCenterNavHelper<ArticlesPageViewModel>>(this, "navArticles", (vm, page) => NavigateToVM(typeof(BrandsPageViewModel)));

            #endregion
        }

        protected override bool OnBackButtonPressed()
        {
            // True means the press is handled. That happens when neither the navigation stack nor
            // the popup stack holds anything; otherwise the base decides.
            var navCount = Navigation.NavigationStack.Count;
            var popupCount = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count;
            return navCount + popupCount == 0 || base.OnBackButtonPressed();
        }

        /// <summary>
        /// The switch must come first, because CurrentPage has to be the settings page before its
        /// binding context is cast and given the return type.
        /// </summary>
        private void NavigateToSettings(Type returnType)
        {
            NavigateToVM(typeof(SettingsPageViewModel));
            ((SettingsPageViewModel)(CurrentPage).BindingContext).RedirectViewModel = returnType;
        }

        private void NavigateToVM(Type vmType)
        {
            // First throws when no child's binding context has exactly vmType. Subclasses do not
            // match.
            var page = Children.First(p => p.BindingContext.GetType() == vmType);
            CurrentPage = page;
        }
    }
}
