/*
 * Shows the error codes of one device. Setting Device stores it, tries to send the page's
 * analytics event and starts loading that device's errors asynchronously through the error code
 * service. Choosing an error through ActiveItem or ErrorCommand marks only the error with the
 * matching Id as selected, bolds its caption and sets the error panel flag, which only iOS reports
 * as shown. VMOnAppearing and the Device setter share the doTrack flag, so the event goes out once
 * whichever of them runs first.
 */
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamvvm;
using System;
using Device = LanveTro.App.Model.Device;

namespace LanveTro.App.ViewModel
{
    public class ErrorsPageViewModel : BasePageModel
    {
        private readonly IErrorCodeService _errorCodeService;
        private readonly IFirebaseConnect _firebaseConnect;
        private bool doTrack;
        private double _PopupHeight = 0;

        public double ScreenHeight { get; set; }
        public double PopupHeight
        {
            get => _PopupHeight;
            set
            {
                _PopupHeight = value;
                OnPropertyChanged(nameof(FrameScrollHeight));
                OnPropertyChanged(nameof(PopupHeight));
            }
        }
        /// <summary>
        /// The height used is at least 500, plus 100: a PopupHeight of 300 gives 600, and one of
        /// 450 gives 550.
        /// </summary>
        public double FrameScrollHeight => (PopupHeight < 400 ? 500 : PopupHeight) + 100;

        public ErrorsPageViewModel(
            IErrorCodeService errorCodeService,
            IFirebaseConnect firebaseConnect)
        {
            _errorCodeService = errorCodeService;
            _firebaseConnect = firebaseConnect;
            // This is three quarters of the main page's height, read once here, so a main page
            // must already exist when this view model is built; a page 800 high gives 600.
            ScreenHeight = Application.Current.MainPage.Height * 0.75;
        }

        public Error ActiveItem
        {
            get => GetField<Error>();
            set
            {
                // Selection is matched by Id, so rows sharing an Id would be selected together;
                // LoadErrorsData renumbers all-zero Ids for this reason.
                foreach (var error in Errors.Result)
                {
                    error.IsSelectedAndHasReasons = error.Id == value?.Id;
                }

                SetField(value);
                ShowErrorPanel = ActiveItem != null;
            }
        }

        public ICommand CloseErrorCommand => new Command(() => ActiveItem = null);

        public Device Device
        {
            get => GetField<Device>();
            set
            {
                SetField(value);
                TryTrackGA();
                Init();
            }
        }

        public ICommand ErrorCommand =>
            new Command<object>(e =>
            {
                var error = e as Error;
                // Tapping the error that is already active clears the selection, and tapping
                // another error moves the selection to it.
                ActiveItem = error?.Id == ActiveItem?.Id ? null : error;

                foreach (var existingError in Errors.Result)
                {
                    existingError.FontAttributesCaption = FontAttributes.None;
                }
                error.FontAttributesCaption = ActiveItem != null ? FontAttributes.Bold : FontAttributes.None;

            });


        public NotifyTaskCompletionList<List<Error>, Error> Errors
        {
            get => GetField<NotifyTaskCompletionList<List<Error>, Error>>();
            set => SetField(value);
        }

        public string PageTitle => $"{Device?.Name} > Storingscodes";

        public bool ShowErrorPanel { get => Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS && GetField<bool>(); set => SetField(value); }


        public void Init()
        {
            // The order key pads each code with zeros to 50 characters, so that as strings "7"
            // compares below "12" instead of above it.
            Errors = new NotifyTaskCompletionList<List<Error>, Error>(LoadErrorsData(Device.Name, Device.BrandCode))
            {
                Order = error => error.Code?.PadLeft(50, '0'),
            };
        }

        // Google Analytics
        public void VMOnAppearing()
        {
            doTrack = true;
            TryTrackGA();
        }

        private async Task<List<Error>> LoadErrorsData(String deviceName, String brandcode)
        {
            var errors = await _errorCodeService.GetAsync(brandcode, deviceName);
            // All is also true for an empty list, which then stays empty; three errors that all
            // have Id 0 get Ids 0, 1 and 2.
            if (errors.All(a => a.Id == 0))
            {
                errors = errors.Select((error, index) =>
                {
                    error.Id = index;
                    return error;
                }).ToList();
            }
            return errors;
        }

        // Google Analytics
        private void TryTrackGA()
        {
            // Either call may run first; one that finds no device leaves doTrack set so that
            // setting the device sends the event.
            if (Device != null && doTrack)
            {
                _firebaseConnect.SendEvent("Storingscodes", new string[] { "BrandCode", Device.BrandCode, "DeviceName", Device.Name });
                doTrack = false;
            }
            else if (Device == null)
                doTrack = true;
        }
    }
}
