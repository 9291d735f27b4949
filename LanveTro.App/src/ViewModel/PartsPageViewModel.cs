/*
 * Shows the articles that fit one part of one device. It lets the user switch parts and open
 * either an article's detail popup or an exploded-view popup. The caller sets Device and
 * PartsForPicker, then SelectedItem. Each part selection starts a new article load; its completion
 * handler builds ArticleViewModel entries, fetching images for non-assortment articles one at a
 * time, and sorts them by part number. Analytics for the device and part go out through
 * TryTrackGA, gated by the doTrack flag that VMOnAppearing arms.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;
using LanveTro.App.Services;
using LanveTro.App.ViewModel.Partial;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.ViewModel
{
    public class PartsPageViewModel : BasePageModel
    {
        private readonly IArticleService _articleService;
        private readonly IAuthenticationService _auth;
        private readonly IFirebaseConnect _firebaseConnect;
        /// <summary>
        /// Arming flag for TryTrackGA; see that method for how it flips.
        /// </summary>
        bool doTrack = false;

        public NotifyTaskCompletion<List<Article>> Articles { get; set; }

        public List<ArticleViewModel> ArticleVMs
        {
            get => GetField<List<ArticleViewModel>>();
            set => SetField(value);
        }

        /// <summary>
        /// The page title includes the device name, so it is raised whenever the device changes.
        /// </summary>
        public Model.Device Device
        {
            get => GetField<Model.Device>();
            set
            {
                SetField(value);
                OnPropertyChanged(nameof(PageTitle));
                TryTrackGA();
            }
        }

        /// <summary>
        /// Reads Device and SelectedItem at tap time, so both must be set before the command runs.
        /// </summary>
        public ICommand ExplodedViewCommand => new Command(
            async (o) =>
            {
                var page = this.GetPageAsNewInstance<ExplodedViewPopupPageViewModel>();
                await this.PushPopupAsync(page, model =>
                {
                    model.PartsPageViewModel = this;
                    model.Device = Device;
                    model.Part = SelectedItem.Part;
                }, true);
                _firebaseConnect.SendEvent("ViewDetails", "TapExplodedView", Device.Name+" "+SelectedItem.Part.Name);
            });

        public ICommand NavigateToArticle => new Command(
            async (o) =>
            {
                // The command parameter must be an ArticleViewModel.
                var articleVM = o as ArticleViewModel;
                // Non-assortment articles open a different detail popup. Both popups receive the
                // same "brand - name" label and the article.
                if (articleVM.Article.IsNonAssortment)
                {
                    var page = this.GetPageAsNewInstance<NonAssortmentArticleDetailPageViewModel>();
                    await this.PushPopupAsync(page, vm =>
                    {
                        vm.SelectedDeviceItem = Device.BrandCode + " - " + Device.Name;
                        vm.Article = articleVM.Article;
                    }, Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.UWP);
                }
                else
                {
                    var page = this.GetPageAsNewInstance<ArticleDetailPageViewModel>();
                    await this.PushPopupAsync(page, vm =>
                    {
                        vm.SelectedDeviceItem = Device.BrandCode + " - " + Device.Name;
                        vm.Article = articleVM.Article;
                    }, Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.UWP);
                }
            });

        public string PageTitle
        {
            get
            {
                // With device "X" and part text "Y", the title is "X > Y", except on iOS, where it
                // is just "Y". With no part selected, it falls back to "Onderdeel".
                var partPageTitle = SelectedItem == null ? "Onderdeel" : SelectedItem.ToString();
                // just return partPageTitle if running on iOS
                return Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS || Device == null ? partPageTitle : $"{Device.Name} > {partPageTitle}";
            }
        }

        public List<PickerPartViewModel> PartsForPicker
        {
            get => GetField<List<PickerPartViewModel>>();
            set => SetField(value);
        }

        public PickerPartViewModel SelectedItem
        {
            get => PartsForPicker?.FirstOrDefault(p => p.Selected);
            set
            {
                // Parts are matched by their ToString text, not by reference, and the loop stops
                // at the first match. PartsForPicker and value must both be non-null.
                foreach (PickerPartViewModel pickerPart in PartsForPicker)
                {
                    pickerPart.Selected = pickerPart.ToString() == value.ToString();
                    if (pickerPart.Selected) break;
                }
                // The part picker is shown only when there is more than one part to choose from.
                ShowPartSelect = PartsForPicker.Count > 1;

                // The old list is emptied in place, so the page clears before the new load
                // finishes.
                if (ArticleVMs != null)
                    ArticleVMs.Clear();

                // Each selection starts a fresh load with its own handler.
                Articles = new NotifyTaskCompletion<List<Article>>(LoadArticleData());
                Articles.PropertyChanged += Articles_PropertyChanged;

                OnPropertyChanged(nameof(SelectedItem));
                OnPropertyChanged(nameof(ArticleVMs));
                OnPropertyChanged(nameof(ShowExplodedViewButton));
                OnPropertyChanged(nameof(PageTitle));
                TryTrackGA();
            }
        }

        public bool ShowArticleList
        {
            get => GetField<bool>();
            set => SetField(value);
        }

        /// <summary>
        /// False when no part is selected or the selection has no part.
        /// </summary>
        public bool ShowExplodedViewButton =>
            SelectedItem?.Part?.HasExplodedView == true;

        public bool ShowPartSelect
        {
            get => GetField<bool>();
            set => SetField(value);
        }

        public PartsPageViewModel(IArticleService articleService, IFirebaseConnect firebaseConnect, IAuthenticationService auth)
        {
            _articleService = articleService;
            _firebaseConnect = firebaseConnect;
            _auth = auth;
        }

        public void VMOnAppearing()
        {
            // Arms tracking. The call below sends at once if the device and part are already set;
            // otherwise the next setter that completes the pair sends.
            doTrack = true;
            TryTrackGA();
        }

        private async void Articles_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Articles.IsSuccessfullyCompleted))
            {
                return;
            }

            // A null result returns before detaching, so the handler stays attached.
            if (Articles.Result == null) return;

            Articles.PropertyChanged -= Articles_PropertyChanged;

            // The length of the selected part's code, or 0 when unknown. Every entry receives it
            // as MaxPartLength.
            int longestPartLength = SelectedItem?.Part?.Code?.Length ?? 0;
            List<ArticleViewModel> sortedArticleVMs = new List<ArticleViewModel>();
            if (Articles != null || Articles.Result.Any())
            {
                foreach (var article in Articles.Result)
                {
                    if (article.IsNonAssortment)
                    {
                        // The image fetch is awaited inside the loop, so images load one after
                        // another and the list is published only after the last one.
                        article.ItemImage = await _articleService.GetItemImage(article.BrandCode, article.SupplierNumber);
                    }

                    ArticleViewModel articleVM = new ArticleViewModel()
                    {
                        Article = article, MaxPartLength = longestPartLength,
                        PartNumber = article.PartNumber, ShowPartNumber = true
                    };

                    sortedArticleVMs.Add(articleVM);
                }

                // Entries are sorted by PartNumber with NaturalComparer under the current culture.
                sortedArticleVMs.Sort(p => p.PartNumber,
                    new NaturalComparer(CultureInfo.CurrentCulture));
            }

            ArticleVMs = sortedArticleVMs;
        }

        private async Task<List<Article>> LoadArticleData()
        {
            try
            {
                await _auth.TryLoginIfExpired();
                // Uses the device and part current at call time. Any failure yields an empty list,
                // so the completion handler always gets a result.
                return await _articleService.GetArticlesAsync(Device.BrandCode, Device.Name, SelectedItem.Part.Code);
            }
            catch
            {
                return new List<Article>();
            }
        }

        private void TryTrackGA()
        {
            // Sends only when the device, the part and the flag are all set, then disarms. Any
            // call that cannot send re-arms the flag. Starting from a new instance: setting Device
            // arms it, setting SelectedItem sends, and VMOnAppearing sends again.
            if(SelectedItem != null && Device != null && doTrack)
            { 
                _firebaseConnect.SendEvent("Apparaat-gedeelte", "DeviceName",Device.Name, "PartName", SelectedItem.Part.Name);
                doTrack = false;
            }
            else { doTrack = true; }

        }
    }
}
