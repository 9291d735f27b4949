/*
 * Backs the detail page for one regional warehouse, optionally in the context of an article whose
 * stock is being looked up. The list view model assigns RegionalWarehouse and then the article
 * fields on a fresh instance, and the page calls VMOnAppearing when shown. A page-view analytics
 * event is sent once, from TryTrackGA, only after the warehouse, the article number setter and
 * appearance have all happened, in any order. Each command logs a tap event and then dials, emails
 * or starts driving navigation through the platform launcher, the configuration or the external
 * maps service.
 */
namespace LanveTro.App.ViewModel
{
    using Helpers;
    using Model;
    using Plugin.ExternalMaps.Abstractions;
    using LanveTro.App.Security;
    using System;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamvvm;

    public class RegionalWarehouseDetailViewModel : BasePageModel
    {
        private readonly IConfig _config;
        private readonly ICredentialStore _cs;
        private readonly IFirebaseConnect _firebaseConnect;
        private readonly IExternalMaps _maps;
        /// <summary>
        /// Becomes true on the first assignment of ArticleNumber, even a null one, so tracking
        /// waits until the article context has been supplied.
        /// </summary>
        private bool articleNumberIsSet;
        /// <summary>
        /// Armed by VMOnAppearing and cleared once an event is sent, so each appearance reports at
        /// most once.
        /// </summary>
        private bool doTrack;

        public RegionalWarehouseDetailViewModel(ICredentialStore cs, IFirebaseConnect firebaseConnect, IConfig config, IExternalMaps maps)
        {
            _firebaseConnect = firebaseConnect;
            _cs = cs;
            _config = config;
            _maps = maps;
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

                articleNumberIsSet = true;
                // Setting the article can be the last of the three tracking conditions to be met.
                TryTrackGA();
            }
        }

        public ImageSource ArticleImage
        {
            get => GetField<ImageSource>();
            set => SetField(value);
        }

        /// <summary>
        /// Each read of this property builds a new Command; the event name and the dialled number
        /// both come from the currently assigned RegionalWarehouse.
        /// </summary>
        public ICommand CallCommand => new Command(() =>
        {
            _firebaseConnect.SendEvent("Warehouse", "TapAction", "Call", "WarehouseName", RegionalWarehouse.Name);
            Call(RegionalWarehouse.PhoneNumber);
        });

        public ICommand CallWeekendCommand => new Command(() =>
        {
            _firebaseConnect.SendEvent("Warehouse", "TapAction", "CallWeekend", "WarehouseName", RegionalWarehouse.Name);
            Call(RegionalWarehouse.WeekendServiceNumber);
        });

        public ICommand EmailCommand => new Command(() =>
        {
            _firebaseConnect.SendEvent("Warehouse", "TapAction", "Email", "WarehouseName", RegionalWarehouse.Name);
            Email(RegionalWarehouse.EmailAddress);
        });

        public string PageTitle
        {
            get => !string.IsNullOrEmpty(ArticleNumber) ? "Voorraad op de balie" : "Servicesbalies";
        }

        public bool IsWeekDay
        {
            // Uses local device time, so Saturday and Sunday give false and every other day gives
            // true.
            get => DateTime.Now.DayOfWeek != DayOfWeek.Saturday && DateTime.Now.DayOfWeek != DayOfWeek.Sunday;
        }

        public RegionalWarehouse RegionalWarehouse
        {
            get => GetField<RegionalWarehouse>();
            set
            {
                SetField(value);
                if (value != null)
                {
                    // The visibility flags depend on the warehouse, so bindings are told to reread
                    // them; a null assignment skips both notifications and tracking.
                    OnPropertyChanged(nameof(ShowPhoneNumber));
                    OnPropertyChanged(nameof(ShowWeekendPhoneNumber));
                    TryTrackGA();
                }
            }
        }

        public ICommand RouteCommand => new Command(() =>
        {
            _firebaseConnect.SendEvent("Warehouse", "TapAction", "Route", "WarehouseName", RegionalWarehouse.Name);
            NavigateTo();
        });

        /// <summary>
        /// At most one number shows at a time: the regular number on weekdays and the weekend
        /// service number on Saturday and Sunday, each only when it is not blank.
        /// </summary>
        public bool ShowPhoneNumber => IsWeekDay ? !string.IsNullOrWhiteSpace(RegionalWarehouse?.PhoneNumber) : false;

        public bool ShowWeekendPhoneNumber => !IsWeekDay ? !string.IsNullOrWhiteSpace(RegionalWarehouse?.WeekendServiceNumber) : false;

        public void VMOnAppearing()
        {
            doTrack = true;
            TryTrackGA();
        }

        private void Call(string number)
        {
            // Builds a tel: URI from the raw number and hands it to the platform launcher without
            // awaiting the returned task.
            Launcher.OpenAsync(new Uri("tel:" + number));
        }

        private void Email(string email)
        {
            // Example: user "jan" with index "123" gives "Lanvetro App opmerking van jan
            // (123) ", with the article part appended after the trailing space.
            var subject = $"Lanvetro App opmerking van {_cs.Username} ({_cs.IndexNumber}) ";
            // Without an article number the subject is sent as is, still ending in its trailing
            // space.
            if (!string.IsNullOrEmpty(this.ArticleNumber))
                subject += $"over artikelnr {this.ArticleNumber} ({this.ArticleDescription})";
            _config.SendEmail(email, subject);
        }

        private void NavigateTo()
        {
            // Navigation is skipped without notice when the warehouse, its address or its city is
            // missing; the postal code may be empty and the country is fixed as Netherlands with
            // code NL.
            if (RegionalWarehouse != null && !string.IsNullOrEmpty(RegionalWarehouse.Address) && !string.IsNullOrEmpty(RegionalWarehouse.City))
            {
                _maps.NavigateTo(
                    RegionalWarehouse.Name,
                    RegionalWarehouse.Address,
                    RegionalWarehouse.City,
                    string.Empty,
                    RegionalWarehouse.PostalCode,
                    "Netherlands",
                    "NL",
                    NavigationType.Driving);
            }
        }

        private void TryTrackGA()
        {
            // All three conditions must hold; because doTrack is cleared afterwards, later setter
            // calls send nothing until the next VMOnAppearing.
            if (articleNumberIsSet && doTrack && RegionalWarehouse != null)
            {
                // An article number that was set to null reports a plain branch view instead of
                // article stock.
                if (ArticleNumber != null)
                {
                    _firebaseConnect.SendEvent("Balievoorraad", "WarehouseName", RegionalWarehouse.Name, "ArticleNumber", ArticleNumber);
                }
                else
                {
                    _firebaseConnect.SendEvent("Vestiging", "WarehouseName", RegionalWarehouse.Name);
                }
                doTrack = false;
            }
        }
    }
}
