/*
 * Backs the list of regional warehouses, shown either plainly or, once an article number is
 * assigned, with stock per warehouse. Assigning ArticleNumber starts an authenticated load whose
 * completion is observed through a NotifyTaskCompletion, while the constructor starts a background
 * request for the device position. Each completion calls TrySetLocation, and only the later of the
 * two finds both the list and the position, so distances are computed and the list is reordered
 * whichever arrives first. Tapping a warehouse sends a navigation message that carries a fresh
 * detail view model filled with this list's article context.
 */
namespace LanveTro.App.ViewModel
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Helpers;
    using Model;
    using Security;
    using Services;
    using Xamarin.Forms;
    using Xamvvm;

    public class RegionalWarehousesViewModel : BasePageModel
    {
        private readonly IAuthenticationService _auth;
        private readonly IConfig _config;
        private readonly IFirebaseConnect _firebaseConnect;
        private readonly IMessagingCenter _mc;
        private readonly IRegionalWarehouseService _regionalWarehouseService;
        private bool articleNumberSet;
        private bool doTrack;

        public RegionalWarehousesViewModel(IRegionalWarehouseService regionalWarehouseService, IMessagingCenter messagingCenter, IFirebaseConnect firebaseConnect, IConfig config, IAuthenticationService auth, ILocationPermissionService locationPermissionService)
        {
            _mc = messagingCenter;
            _firebaseConnect = firebaseConnect;
            _auth = auth;
            _config = config;
            _regionalWarehouseService = regionalWarehouseService;
            // The position lookup runs on a thread-pool task that is not awaited; the callback
            // wraps the supplied value in a task so its completion is observed through the same
            // property-changed pattern as the list load.
            Task.Run(async () => await GeoHelper.TryGetCurrentPositionAsync(this, locationPermissionService, result =>
            {
                CurrentPosition = new NotifyTaskCompletion<LatLng>(Task.Run(() => result));
                CurrentPosition.PropertyChanged += CurrentPosition_PropertyChanged;
            }));
        }

        public string ArticleDescription
        {
            get => GetField<string>();
            set => SetField(value);
        }

        public string ArticleNumber
        {
            get => GetField<string>();
            set
            {
                SetField(value);
                // Each assignment, even with an unchanged value, starts a new load and replaces
                // the previous tracker.
                NotifyRegionalWarehouses = new NotifyTaskCompletion<List<RegionalWarehouse>>(LoadData(value));
                NotifyRegionalWarehouses.PropertyChanged += RegionalWarehouses_PropertyChanged;
                OnPropertyChanged(nameof(PageTitle));
                // Marked after the load starts, so the page-view event fires once the page has
                // also appeared, whichever happens first.
                articleNumberSet = true;
                TryTrackGA();
            }
        }

        public ImageSource ArticleImage
        {
            get { return GetField<ImageSource>(); }
            set { SetField(value); }
        }

        public NotifyTaskCompletion<LatLng> CurrentPosition
        {
            get => GetField<NotifyTaskCompletion<LatLng>>();
            set => SetField(value);
        }

        public string Icon => "ic_store_mall_directory.png";

        public ICommand NavigateToRegionalWarehouse => new Command(
            (o) =>
            {
                var model = new MessageCenterNavHelper<RegionalWarehouseDetailViewModel>
                {
                    Page = this.GetPageAsNewInstance<RegionalWarehouseDetailViewModel>(),
                    VMAction = (vm) =>
                    {
                        // The warehouse is assigned before the article number, so the detail
                        // model's tracking already sees a warehouse when its article setter runs.
                        vm.RegionalWarehouse = o as RegionalWarehouse;
                        vm.ArticleNumber = this.ArticleNumber;
                        vm.ArticleDescription = this.ArticleDescription;
                        vm.ArticleImage = this.ArticleImage;
                    }
                };
                // Navigation is handed off by message; this command does not push the page itself.
                _mc.Send(this, "navRegionalWarehouse", model);
            });

        public NotifyTaskCompletion<List<RegionalWarehouse>> NotifyRegionalWarehouses
        {
            get => GetField<NotifyTaskCompletion<List<RegionalWarehouse>>>();
            set => SetField(value);
        }

        public string PageTitle
        {
            // Only null selects the plain title; an empty article number still selects the stock
            // title.
            get => this.ArticleNumber != null ? "Voorraad per balie" : "Servicebalies";
        }

        public List<RegionalWarehouse> RegionalWarehouses
        {
            get => GetField<List<RegionalWarehouse>>();
            set => SetField(value);
        }

        public string TabTitle
        {
            get => "Servicebalies";
        }

        /// <summary>
        /// Refreshes the login first if it has expired, then fetches warehouses for the article,
        /// passing a null article number through unchanged.
        /// </summary>
        public async Task<List<RegionalWarehouse>> LoadData(string articleNumber)
        {
            await _auth.TryLoginIfExpired();
            return await _regionalWarehouseService.GetAsync(articleNumber);
        }

        public void VMOnAppearing()
        {
            doTrack = true;
            TryTrackGA();
        }

        private void CurrentPosition_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CurrentPosition.IsSuccessfullyCompleted))
            {
                // The handler detaches itself after the success notification, so the position is
                // applied at most once.
                CurrentPosition.PropertyChanged -= CurrentPosition_PropertyChanged;
                TrySetLocation();
            }
        }

        private void RegionalWarehouses_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A load that a newer one has replaced is ignored.
            if (e.PropertyName != nameof(NotifyRegionalWarehouses.IsSuccessfullyCompleted) || sender != NotifyRegionalWarehouses)
                return;

            // Detaching keeps a later change on this same tracker from applying the result twice.
            NotifyRegionalWarehouses.PropertyChanged -= RegionalWarehouses_PropertyChanged;

            foreach (var r in NotifyRegionalWarehouses.Result)
                r.ShowStock = this.ArticleNumber != null;
            RegionalWarehouses = NotifyRegionalWarehouses.Result;
            TrySetLocation();
        }

        private void TrySetLocation()
        {
            // With no list yet there is nothing to place; the load handler calls this again once
            // the list arrives.
            if (RegionalWarehouses == null)
                return;

            var coordinate = CurrentPosition?.Result;
            // Without a position the list keeps the service's order until the position handler
            // calls this again.
            if (coordinate != null)
            {
                foreach (var regionalWarehouse in RegionalWarehouses)
                {
                    regionalWarehouse.CalculateAndSetDistance(coordinate);
                    // Distance is hidden only for the central warehouse while an article is being
                    // looked up.
                    regionalWarehouse.ShowDistance = regionalWarehouse.Code != _config.CentralWarehouseCode || string.IsNullOrEmpty(ArticleNumber);
                }

                // The central warehouse sorts first, then ascending distance with an unknown
                // distance counted as 99999 km, then name; for example distances 12, none and 3
                // give the order 3, 12, none.
                RegionalWarehouses = RegionalWarehouses
                    .OrderByDescending(r => r.Code == _config.CentralWarehouseCode)
                    .ThenBy(r => r.DistanceInKilometers.GetValueOrDefault(99999))
                    .ThenBy(r => r.Name)
                    .ToList();
            }
        }

        private void TryTrackGA()
        {
            // Same once-per-appearance rule as the detail page, but the event carries only the
            // article number, or nothing for the plain list.
            if (articleNumberSet && doTrack)
            {
                if (ArticleNumber != null)
                {
                    _firebaseConnect.SendEvent("Balievoorraad", "ArticleNumber", ArticleNumber);
                }
                else
                {
                    _firebaseConnect.SendEvent("Servicebalies");
                }
                doTrack = false;
            }
        }
    }
}
