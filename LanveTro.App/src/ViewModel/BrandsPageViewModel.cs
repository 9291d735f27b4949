/*
 * Loads all brands sorted by name as soon as the view model is built, falling back to an empty
 * list on any error. Choosing a brand does not navigate here: it sends a "navBrand" message
 * carrying a new brand page and an action that sets that page's Brand, leaving the push to whoever
 * subscribes to that message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Services;
using LanveTro.App.View;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.ViewModel
{
    public class BrandsPageViewModel : BasePageModel
    {
        private readonly IBrandService _brandService;
        private readonly IMessagingCenter _mc;
        private readonly IFirebaseConnect _firebaseConnect;

        public BrandsPageViewModel(IBrandService brandService, IMessagingCenter mc, IFirebaseConnect firebaseConnect)
        {
            _brandService = brandService;
            _mc = mc;
            _firebaseConnect = firebaseConnect;
            // The load starts in the constructor, so the brand service is called once per
            // instance.
            Brands = new NotifyTaskCompletion<List<Brand>>(LoadData());
        }

        public NotifyTaskCompletion<List<Brand>> Brands { get; set; }

        public string Icon
        {
            get
            {
                return "ic_list.png";
            }
        }

        public ICommand NavigateToBrand
        {
            get
            {
                return new Command(o =>
                {
                    var page = this.GetPageAsNewInstance<BrandPageViewModel>();
                    MessageCenterNavHelper<BrandPageViewModel> navHelper = new MessageCenterNavHelper<BrandPageViewModel>()
                    {
                        Page = page,
                        VMAction = (vm) =>
                        {
                            vm.Brand = o as Brand;
                        }
                    };
                    // The message carries both the page and the action that fills its view model,
                    // so the receiver needs nothing else from this view model.
                    _mc.Send<BrandsPageViewModel, MessageCenterNavHelper<BrandPageViewModel>>(this, "navBrand", navHelper);
                });
            }
        }

        public string PageTitle
        {
            get
            {
                return TabTitle;
            }
        }

        public string TabTitle
        {
            get
            {
                return "Merken";
            }
        }

        /// <summary>
        /// Sends the event on every call, without the arming flag the brand and articles pages use.
        /// </summary>
        public void TrackGA()
        {
            _firebaseConnect.SendEvent("Merken");
        }

        private async Task<List<Brand>> LoadData()
        {
            try
            {
                var brands = await _brandService.GetBrandsAsync();

                // Sorted by name before being exposed through Brands.
                return brands.OrderBy(b => b.Name).ToList();
            }
            catch (Exception)
            {
                return new List<Brand>();
            }
        }
    }
}
