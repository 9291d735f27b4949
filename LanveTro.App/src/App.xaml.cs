/*
 * Builds the app's Autofac container at startup and picks the first page. The constructor
 * registers platform services taken from the Xamarin.Forms DependencyService, one shared
 * HttpClient, the service implementations and every page/view model pair found by scanning the
 * assembly for IBasePage<T> implementations. After the container is built, each pair is handed to
 * a Xamvvm factory through reflection, using MakeVmFunc and MakePageFunc to produce delegates that
 * resolve on demand. The container is then stored on ConfigBase and the factory made current
 * before GetPageFromCache chooses between the master page and the login page.
 */
using Autofac;
using LanveTro.App.Helpers;
using LanveTro.App.Repository;
using LanveTro.App.Security;
using LanveTro.App.Services;
using LanveTro.App.Services.Implementation;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamvvm;
using ZXing;
using Plugin.ExternalMaps.Abstractions;
using Plugin.ExternalMaps;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using LanveTro.App.Model;
using LanveTro.App.ViewModel;
using LanveTro.App.ViewModel.Partial;

namespace LanveTro.App
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // Register all services we need

            var builder = new ContainerBuilder();

            // These three come from platform-specific DependencyService registrations and are
            // registered as fixed instances, so the container returns the same objects on every
            // resolve.
            var config = DependencyService.Get<IConfig>();
            var fireBase = DependencyService.Get<IFirebaseService>();
            var store = DependencyService.Get<ICredentialStore>();

            DependencyService.Register<BarcodeReader>();

            builder.RegisterInstance(config);
            builder.RegisterInstance(fireBase);
            builder.RegisterInstance(store);
            builder.RegisterInstance(MessagingCenter.Instance);
            // InstancePerLifetimeScope gives one instance per scope; since everything here is
            // resolved from the root container, each of these three is in effect shared across the
            // app.
            builder.RegisterType<AuthenticationService>().As<IAuthenticationService>().InstancePerLifetimeScope();
            builder.RegisterType<ShoppingCartRepository>().As<IShoppingCartRepository>().InstancePerLifetimeScope();
            builder.RegisterType<FirebaseConnect>().As<IFirebaseConnect>().InstancePerLifetimeScope();

            // One HttpClient is shared by every service that asks for it, and it is also passed
            // directly to the image bank's ImageService below.
            var client = new HttpClient(new HttpClientHandler());
            builder.RegisterInstance(client).AsSelf();

            // No lifetime is given, so Autofac's default applies and each resolve creates a new
            // service instance.
            builder.RegisterType<ArticleService>().As<IArticleService>();
            builder.RegisterType<BrandService>().As<IBrandService>();
            builder.RegisterType<DeliveryAddressService>().As<IDeliveryAddressService>();
            builder.RegisterType<DeviceService>().As<IDeviceService>();
            builder.RegisterType<ErrorCodeService>().As<IErrorCodeService>();
            builder.RegisterType<ImageService>().As<IImageService>();
            builder.RegisterType<LoginService>().As<ILoginService>();
            builder.RegisterType<MessageService>().As<IMessageService>();
            builder.RegisterType<NoDeliveryDatesService>().As<INoDeliveryDatesService>();
            builder.RegisterType<OrderService>().As<IOrderService>();
            builder.RegisterType<PartService>().As<IPartService>();
            builder.RegisterType<RegionalWarehouseService>().As<IRegionalWarehouseService>();
            builder.RegisterType<SearchService>().As<ISearchService>();
            builder.RegisterType<ShoppingCartService>().As<IShoppingCartService>();
            builder.RegisterType<LocationPermissionService>().As<ILocationPermissionService>();
            builder.RegisterType<ExplodedViewService>().As<IExplodedViewService>();

            // Register pages and viewmodel we will need later

            foreach (var t in GetPageAndViewModelTypes())
            {
                // Both sides of each pair are registered as their concrete type, which is what the
                // Resolve calls in MakePageFunc and MakeVmFunc look up.
                builder.RegisterType(t.pageType).AsSelf();
                builder.RegisterType(t.viewModelType).AsSelf();
            }

            // Register componentens

            builder.RegisterType<LoginComponentViewModel>().As<LoginComponentViewModel>().InstancePerDependency();
            builder.RegisterType<PickerDateViewModel>().As<PickerDateViewModel>().InstancePerDependency();
            builder.RegisterType<PickerPartViewModel>().As<PickerPartViewModel>().InstancePerDependency();
            builder.RegisterType<ShoppingCartItemViewModel>().As<ShoppingCartItemViewModel>().InstancePerDependency();

            builder.RegisterInstance(Plugin.ExternalMaps.CrossExternalMaps.Current);

            // Set up containerBuilder to resolve everything if pages/viewmodels will be created
            var buildContainer = builder.Build();

            // Set up Imagebank
            ImageBankRepository.Instance.Initialize(new ImageService(client, store, config));

            // setup Factory
            var factory = new XamvvmFormsFactory(this, actionStackLength: 30);
            //Create page viewmodel pairings
            foreach (var t in GetPageAndViewModelTypes())
            {
                builder.RegisterType(t.pageType).AsSelf();


                // The method names are looked up as strings, and GetRuntimeMethod finds only
                // public methods, so renaming MakeVmFunc or MakePageFunc or making them non-public
                // leaves null here and fails at MakeGenericMethod at runtime.
                var makeVmFuncMethod = this.GetType().GetRuntimeMethod("MakeVmFunc", new[] { typeof(IContainer) }).MakeGenericMethod(t.viewModelType);
                var makePageFuncMethod = this.GetType().GetRuntimeMethod("MakePageFunc", new[] { typeof(IContainer) }).MakeGenericMethod(t.viewModelType, t.pageType);


                var vmFunc = makeVmFuncMethod.Invoke(this, new object[] { buildContainer });
                var pageFunc = makePageFuncMethod.Invoke(this, new object[] { buildContainer });

                // Single throws unless the factory type has exactly one method named RegisterPage;
                // that method is closed over the view model type and given the two delegates.
                factory.GetType().GetRuntimeMethods().Single((m) => m.Name == "RegisterPage").MakeGenericMethod(t.viewModelType).Invoke(factory, new object[] { vmFunc, pageFunc });

            }
            ConfigBase.Container = buildContainer;

            //Register factory
            XamvvmCore.SetCurrentFactory(factory);
            // Any mismatch between the running version and the stored CurrentAppVersion setting
            // forces the login page, even when credentials are saved or login was skipped.
            bool needUpdate = config.Version != config.Settings.GetValueOrDefault("CurrentAppVersion", "");
            var skipLogin = config.Settings.GetValueOrDefault("LoginSkipped", false);

            if ((store.HasCredentials() || skipLogin) && !needUpdate)
            {
                var page = this.GetPageFromCache<MasterPageViewModel>();
                this.MainPage = page as Xamarin.Forms.Page;
            }
            else
            {
                var page = this.GetPageFromCache<LoginPageViewModel>();
                this.MainPage = page as Xamarin.Forms.Page;
            }
        }
        IEnumerable<(Type pageType, Type viewModelType)> GetPageAndViewModelTypes()
        {
            var list = new List<(Type, Type)>();
            var ti = typeof(App).GetTypeInfo();
            foreach (var type in ti.Assembly.DefinedTypes)
            {
                foreach (var i in type.ImplementedInterfaces)
                {
                    // GenericTypeArguments is checked first because GetGenericTypeDefinition
                    // throws for a non-generic interface; a type implementing IBasePage<> for two
                    // view models yields two pairs.
                    if (i.GenericTypeArguments.Any() && i.GetGenericTypeDefinition() == typeof(IBasePage<>))
                    {
                        var vmType = i.GenericTypeArguments[0];

                        var ourPageType = type.AsType();
                        list.Add((ourPageType, vmType));
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Returns a delegate rather than an instance, so each call by the factory resolves a new
        /// view model, since view models are registered with Autofac's default per-dependency
        /// lifetime.
        /// </summary>
        public Func<T> MakeVmFunc<T>(IContainer buildContainer)
            where T : IBasePageModel
        {
            T Function()
            {
                return buildContainer.Resolve<T>();
            }
            return Function;
        }

        /// <summary>
        /// Same pattern for pages: TPage is resolved as its concrete type but returned typed as
        /// IBasePage&lt;TPageModel&gt;.
        /// </summary>
        public Func<IBasePage<TPageModel>> MakePageFunc<TPageModel, TPage>(IContainer buildContainer)
           where TPageModel : class, IBasePageModel
           where TPage : IBasePage<TPageModel>
        {
            IBasePage<TPageModel> Function()
            {
                return buildContainer.Resolve<TPage>();
            }
            return Function;
        }
    }
}
