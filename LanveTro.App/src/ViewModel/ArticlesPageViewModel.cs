/*
 * Builds the grouped list for one device's article overview: setting Device starts two independent
 * loads, one for parts and one for articles, each wrapped in a NotifyTaskCompletion whose
 * completion handler adds groups to ListItems. The parts group is inserted at the front and the
 * article groups are appended, so the parts group comes first whichever load finishes first.
 * Commands open an article detail popup, a parts page or an errors page, handing each the current
 * Device. A tracking event is sent once both a Device has been set and VMOnAppearing has run, in
 * either order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;
using LanveTro.App.Services;
using LanveTro.App.View;
using LanveTro.App.ViewModel.Partial;
using Xamarin.Forms;
using Xamvvm;
using Device = LanveTro.App.Model.Device;

namespace LanveTro.App.ViewModel
{
    public class ArticlesPageViewModel : BasePageModel
    {
        private readonly IArticleService _articleService;
        private readonly IAuthenticationService _auth;
        private readonly IFirebaseConnect _firebaseConnect;
        private readonly IPartService _partService;
        /// <summary>
        /// Armed by VMOnAppearing or by a TryTrackGA call that could not send yet, and cleared once
        /// the event is sent; see TryTrackGA.
        /// </summary>
        private bool doTrack;

        public ArticlesPageViewModel(IArticleService articleService, IPartService partService, IFirebaseConnect firebaseConnect, IAuthenticationService auth)
        {
            _articleService = articleService;
            _partService = partService;
            _firebaseConnect = firebaseConnect;
            _auth = auth;

            // Starts empty and is only added to, so the groups built by the two completion
            // handlers accumulate here.
            ListItems = new ObservableCollection<ArticleListGroup<BasePageModel>>();
        }

        public NotifyTaskCompletion<List<Article>> Articles
        {
            get => GetField<NotifyTaskCompletion<List<Article>>>();

            set => SetField(value);
        }

        public Brand Brand
        {
            get => GetField<Brand>();
            set => SetField(value);
        }

        public ICommand CloseCommand
        {
            get
            {
                // A new Command is built on every read of this property; it pops the current
                // popup.
                return new Command(async o => { await this.PopPopupAsync(); });
            }
        }

        public Device Device
        {
            get => GetField<Device>();

            set
            {
                SetField(value);
                // A null Device only stores the value; no load starts and nothing is tracked.
                if (value != null)
                {
                    // The parts and article loads run concurrently; each handler is attached right
                    // after its wrapper is created and detaches itself on completion.
                    Parts = new NotifyTaskCompletion<List<Part>>(LoadPartsData(value.Name, value.BrandCode));
                    Parts.PropertyChanged += Parts_PropertyChanged;

                    Articles = new NotifyTaskCompletion<List<Article>>(LoadArticleData(value.Name, value.BrandCode));
                    Articles.PropertyChanged += Articles_PropertyChanged;
                    // On the first Device this only arms tracking unless VMOnAppearing already
                    // ran; see TryTrackGA.
                    TryTrackGA();
                }
            }
        }

        public ObservableCollection<ArticleListGroup<BasePageModel>> ListItems
        {
            get => GetField<ObservableCollection<ArticleListGroup<BasePageModel>>>();

            set => SetField(value);
        }

        public ICommand NavigateTo
        {
            get
            {
                return new Command(async o =>
                {
                    // Articles open a detail popup whose page type depends on IsNonAssortment,
                    // picker parts open the parts page, and any other parameter does nothing.
                    if (o is ArticleViewModel)
                    {
                        var articleVM = o as ArticleViewModel;
                        if (articleVM.Article.IsNonAssortment)
                        {
                            var page = this.GetPageAsNewInstance<NonAssortmentArticleDetailPageViewModel>();
                            await this.PushPopupAsync(page, (vm) =>
                            {
                                // Brand code, a dash and the device name, e.g. code "AB" and name
                                // "X1" give "AB - X1".
                                vm.SelectedDeviceItem = Device.BrandCode + " - " + Device.Name;
                                if (articleVM != null)
                                {
                                    vm.Article = articleVM.Article;
                                }
                            }, (Xamarin.Forms.Device.RuntimePlatform != "UWP"));
                        }
                        else
                        {
                            var page = this.GetPageAsNewInstance<ArticleDetailPageViewModel>();
                            await this.PushPopupAsync(page, (vm) =>
                            {
                                vm.SelectedDeviceItem = Device.BrandCode + " - " + Device.Name;
                                if (articleVM != null)
                                {
                                    vm.Article = articleVM.Article;
                                }
                            }, (Xamarin.Forms.Device.RuntimePlatform != "UWP"));
                        }
                    }
                    else if (o is PickerPartViewModel)
                    {
                        await NavigateToPart(o as PickerPartViewModel);
                    }
                });
            }
        }

        public ICommand NavigateToError
        {
            get
            {
                return new Command(async o =>
                {
                    var page = this.GetPageAsNewInstance<ErrorsPageViewModel>();
                    await this.PushPageAsync(page, (vm) =>
                    {
                        vm.Device = Device;
                    }, (Xamarin.Forms.Device.RuntimePlatform != "UWP"));
                });
            }
        }

        public string PageTitle
        {
            get
            {
                // Only on iOS and only when Brand is set is the brand prefixed, e.g. brand "A" and
                // device "B" give "A > B"; otherwise it is just the device name, or null without a
                // Device.
                return Xamarin.Forms.Device.RuntimePlatform != "iOS" || Brand == null ? Device?.Name : Brand.Name + " > " + Device?.Name;
            }
        }

        public NotifyTaskCompletion<List<Part>> Parts
        {
            get => GetField<NotifyTaskCompletion<List<Part>>>();

            set => SetField(value);
        }

        public void VMOnAppearing()
        {
            doTrack = true;
            TryTrackGA();
        }

        private async void Articles_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSuccessfullyCompleted")
            {
                return;
            }

            // Detached before any awaited work, so the groups are built from the first successful
            // completion only.
            Articles.PropertyChanged -= Articles_PropertyChanged;
            if (Articles.Result == null)
            {
                return;
            }

            foreach (var article in Articles.Result)
            {
                if (article.IsNonAssortment)
                {
                    // Images are fetched one after another and all awaited before any group is
                    // added, so no article group appears until every non-assortment image has
                    // loaded.
                    article.ItemImage = await _articleService.GetItemImage(article.BrandCode, article.SupplierNumber);
                }
            }

            // meest besteld.
            var topOrdered = new ArticleListGroup<BasePageModel>()
            { LongName = "Meest bestelde onderdelen", ShortName = "T" };

            // Lowest ElasticSearchOrder first, at most three; with fewer articles the group holds
            // them all.
            topOrdered.AddRange(Articles.Result.OrderBy(a => a.ElasticSearchOrder).Take(3).Select(a => new ArticleViewModel() { Article = a, PartNumber = null }));

            ListItems.Add(topOrdered);

            // alphabetisch
            var groupOrdered = new ArticleListGroup<BasePageModel>()
            { LongName = "Alle onderdelen (alfabetisch)", ShortName = "A" };
            // Holds every article again, including the top three, sorted by Description.
            groupOrdered.AddRange(Articles.Result.OrderBy(a => a.Description).Select(a => new ArticleViewModel() { Article = a, PartNumber = null }));
            ListItems.Add(groupOrdered);

            // Raised in addition to the collection's own change events, for bindings on the
            // property itself.
            OnPropertyChanged("ListItems");
        }

        private async Task<List<Article>> LoadArticleData(string deviceName, string brandCode)
        {
            try
            {
                // Refreshes the login before the article call; any failure here or in the call
                // yields an empty list, which the handler turns into empty groups.
                await _auth.TryLoginIfExpired();

                // Arguments go in brand, device order, the reverse of this method's parameters.
                return await _articleService.GetArticlesAsync(brandCode, deviceName);
            }
            catch (Exception)
            {
                return new List<Article>();
            }
        }

        private async Task<List<Part>> LoadPartsData(string deviceName, string brandCode)
        {
            try
            {
                // Unlike the article load, no login refresh happens first; failures still yield an
                // empty list.
                return await _partService.GetPartsAsync(brandCode, deviceName);
            }
            catch (Exception)
            {
                return new List<Part>();
            }
        }

        private async Task NavigateToPart(PickerPartViewModel o)
        {
            //While loop that will capture the articles, even when the call of the articles takes longer than the call of the parts.
            var page = this.GetPageAsNewInstance<PartsPageViewModel>();

            // Polls every 10 ms until the article load has a result, so the parts page always gets
            // the article list; Parts may still be unfinished, in which case PartsForPicker is
            // null.
            while (Articles.Result == null)
            {
                await Task.Delay(10);
            }

            await this.PushPageAsync(page, (vm) =>
            {
                vm.Device = Device;
                // Fresh wrapper view models are built, so the parts page does not share item
                // objects with ListItems.
                vm.ArticleVMs = Articles.Result?.Select(a => new ArticleViewModel() { Article = a, PartNumber = null }).ToList();
                vm.PartsForPicker = Parts.Result?.Select(p => new PickerPartViewModel() { Part = p }).ToList();
                vm.SelectedItem = o;
            }, (Xamarin.Forms.Device.RuntimePlatform != "UWP"));
        }

        private void Parts_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSuccessfullyCompleted")
            {
                return;
            }

            Parts.PropertyChanged -= Parts_PropertyChanged;

            var convertedParts = new List<PickerPartViewModel>();
            // An empty or failed parts load still produces the group, just with no items.
            if (Parts?.Result != null)
            {
                convertedParts.AddRange(Parts.Result.OrderBy(p => p.Name).Select(p => new PickerPartViewModel() { Part = p }));
            }

            var apparatusPart = new ArticleListGroup<BasePageModel>()
            { LongName = "Apparaat-gedeelte", ShortName = "AG" };

            foreach (var p in convertedParts)
            {
                // With exactly one part, that part's own Name is overwritten with the group title,
                // changing the Part model itself.
                if (convertedParts.Count == 1)
                {
                    p.Part.Name = "Apparaat-gedeelte";
                }
                apparatusPart.Add(p);
            }

            // Index 0 keeps this group above the article groups even when the articles finished
            // first.
            ListItems.Insert(0, apparatusPart);
            OnPropertyChanged("ListItems");
        }

        private void TryTrackGA()
        {
            // Sends only when a Device is set and the flag is armed, otherwise arms it. Trace:
            // setting Device first arms the flag and VMOnAppearing then sends; VMOnAppearing first
            // arms it with no Device and setting Device then sends. Each send disarms it.
            if (Device != null && doTrack)
            {
                _firebaseConnect.SendEvent("Artikelenoverzicht", "BrandCode", Device.BrandCode, "DeviceName", Device.Name);
                doTrack = false;
            }
            else
            {
                doTrack = true;
            }
        }
    }
}
