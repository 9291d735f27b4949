/*
 * Lists the devices of one brand and filters them by kind. Setting Brand sends a tracking event
 * when armed and starts a device load; when that load completes, the distinct kinds of the loaded
 * devices replace Kinds, and choosing SelectedKind sets a filter on Devices. Picking a device
 * opens the articles page with that device and brand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Services;
using LanveTro.App.View;
using Xamarin.Forms;
using Xamvvm;
using Device = LanveTro.App.Model.Device;

namespace LanveTro.App.ViewModel
{
    public class BrandPageViewModel : BasePageModel
    {
        /// <summary>
        /// Picker entry meaning no filter; it sorts first in Kinds and clears the filter when
        /// selected.
        /// </summary>
        private const string DEFAULT_KIND = "Filteren";
        private readonly IDeviceService _deviceService;
        private readonly IFirebaseConnect _firebaseConnect;

        private bool doTrack;

        public BrandPageViewModel(IDeviceService deviceService, IFirebaseConnect firebaseConnect)
        {
            _deviceService = deviceService;
            _firebaseConnect = firebaseConnect;
            // Seeds Kinds with only the no-filter entry until a device load reports its kinds.
            SetField(new List<String>() { DEFAULT_KIND }, "Kinds");
        }

        public Brand Brand
        {
            get => GetField<Brand>();

            set
            {
                SetField(value);
                if (value == null)
                {
                    return;
                }
                // Tracking happens before the load starts; a null Brand does neither.
                TryTrackGA();
                // Each new Brand replaces Devices with a fresh load and its own subscription.
                Devices = new NotifyTaskCompletionList<List<Device>, Device>(LoadData(value.Code));
                Devices.PropertyChanged += Devices_PropertyChanged;
            }
        }

        public NotifyTaskCompletionList<List<Device>, Device> Devices
        {
            get => GetField<NotifyTaskCompletionList<List<Device>, Device>>();

            set => SetField(value);
        }

        public List<string> Kinds
        {
            get => GetKindsField();

            set => SetField(value);
        }

        public ICommand NavigateToDevice
        {
            get
            {
                return new Command(async o => {

                    var device = o as Device;

                    var page = this.GetPageAsNewInstance<ArticlesPageViewModel>();
                    await this.PushPageAsync(page, pm =>
                    {
                        pm.Device = device;
                        pm.Brand = Brand;
                    }, (Xamarin.Forms.Device.RuntimePlatform != "UWP"));
                });
            }
        }

        public string SelectedKind
        {
            get
            {
                // Falls back from the stored choice to the first entry of the sorted Kinds, and to
                // the no-filter entry only when Kinds is empty.
                if (GetField<string>("SelectedKind") != null)
                {
                    return GetField<string>("SelectedKind");
                }

                if (Kinds.FirstOrDefault() != null)
                {
                    return Kinds.FirstOrDefault();
                }

                return DEFAULT_KIND;
            }

            set
            {
                SetField(value);
                //Filter.
                if (Devices != null)
                {
                    // Both null and the no-filter entry clear the filter; any other kind keeps
                    // devices whose KindName equals it exactly.
                    if (GetField<string>("SelectedKind") != DEFAULT_KIND && GetField<string>("SelectedKind") != null)
                    {
                        Devices.Filter = device => device.KindName == GetField<string>("SelectedKind");
                    }
                    else
                    {
                        Devices.Filter = null;
                    }
                    OnPropertyChanged("Devices");
                }
            }
        }

        public bool ShowPicker
        {
            get => GetField<bool>("ShowPicker");

            set => SetField(value);
        }

        public async Task<List<Device>> LoadData(string brandCode)
        {
            try
            {
                var devices = await _deviceService.GetDevicesAsync(brandCode);

                // Sorted by name; a failing service call yields an empty list, so the kind list
                // becomes empty too.
                return devices.OrderBy(b => b.Name).ToList();
            }
            catch (Exception)
            {
                return new List<Device>();
            }
        }

        public void VMOnAppearing()
        {
            doTrack = true;
            TryTrackGA();
        }

        private List<string> GetKindsField()
        {
            // The no-filter entry gets key 1 and sorts first, the rest alphabetically: ["Oven",
            // "Filteren", "Droger"] becomes ["Filteren", "Droger", "Oven"].
            return GetField<List<String>>("Kinds").OrderBy(k => k.Equals(DEFAULT_KIND) ? 1 : 2).ThenBy(a => a).ToList();
        }

        private void Devices_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A load that a newer one has replaced is ignored.
            if (e.PropertyName == "IsSuccessfullyCompleted" && sender == Devices)
            {
                // Kinds and ShowPicker are updated on the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    var kinds = Devices.Result.Select(d => d.KindName).Distinct().ToList();
                    // With a single kind, Kinds holds only that kind without the no-filter entry
                    // and ShowPicker is left as it was; with two or more, the picker is shown and
                    // the no-filter entry is added.
                    if (kinds.Count > 1)
                    {
                        ShowPicker = true;
                        kinds.Add(DEFAULT_KIND);
                    }
                    Kinds = kinds;
                });
                // Detached right after scheduling, so only the first completion of this load is
                // handled.
                Devices.PropertyChanged -= Devices_PropertyChanged;
            }
        }

        private void TryTrackGA()
        {
            // Same arming scheme as the articles page: the event goes out once Brand is set and
            // VMOnAppearing has run, in either order.
            if (Brand != null && doTrack)
            {
                _firebaseConnect.SendEvent("Apparaatoverzicht", "BrandName", Brand.Name);
                doTrack = false;
            }
            else
            {
                doTrack = true;
            }
        }
    }
}
