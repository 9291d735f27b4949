/*
 * Backs a popup that shows the exploded view of one device part as a clickable HTML image map.
 * Setting Part starts loading that part's exploded view and listens to the loading task. Once the
 * task completes successfully, the handler sends an analytics event, builds the SVG map into
 * HtmlWebViewSource and stops listening. The map's circles link to partloader.html with a part
 * number. ShowArticleCommand turns such a part number into an article, closes the popup and hands
 * navigation to the parts page's view model.
 */
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Services;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LanveTro.App.ViewModel.Partial;
using Xamarin.Forms;
using Xamvvm;
using Device = LanveTro.App.Model.Device;

namespace LanveTro.App.ViewModel
{
    public class ExplodedViewPopupPageViewModel : BasePageModel
    {
        private readonly IPartService _partService;
        private readonly IArticleService _articleService;
        private readonly IExplodedViewService _explodedViewService;
        private readonly IFirebaseConnect _firebaseConnect;

        public ExplodedViewPopupPageViewModel(
            IPartService partService,
            IArticleService articleService,
            IExplodedViewService explodedViewService,
            IFirebaseConnect firebaseConnect)
        {
            _partService = partService;
            _articleService = articleService;
            _explodedViewService = explodedViewService;
            _firebaseConnect = firebaseConnect;
        }

        public ICommand CloseCommand => new Command(async o => await this.PopPopupAsync()
            .ConfigureAwait(false));

        public PartsPageViewModel PartsPageViewModel
        {
            get => GetField<PartsPageViewModel>();
            set => SetField(value);
        }

        public HtmlWebViewSource HtmlWebViewSource
        {
            get => GetField<HtmlWebViewSource>();
            set => SetField(value);
        }

        public ICommand NavigateToArticle
        {
            get => GetField<ICommand>();
            set => SetField(value);
        }

        public Device Device
        {
            get => GetField<Device>();
            set => SetField(value);
        }

        public Part Part
        {
            get => GetField<Part>();
            set
            {
                SetField(value);
                // Each new part gets a new loading task with the handler attached, and Title is
                // raised for every change the task reports.
                ExplodedView = new NotifyTaskCompletion<ExplodedView>(LoadExplodedView(value.Code));
                ExplodedView.PropertyChanged += ExplodedView_PropertyChanged;
            }
        }

        public NotifyTaskCompletion<ExplodedView> ExplodedView
        {
            get => GetField<NotifyTaskCompletion<ExplodedView>>();
            set => SetField(value);
        }

        public string Title => $"{Device?.Name} > {Part?.Name}";

        /// <summary>
        /// Looks up the article by exact part number among all articles of the device's brand and
        /// name. On a match, the popup is closed before the parts page's NavigateToArticle runs,
        /// and the result tells the caller whether navigation happened.
        /// </summary>
        public async Task<bool> ShowArticleCommand(string partNumber)
        {
            var articlesData = await _articleService.GetArticlesAsync(Device.BrandCode, Device.Name);
            var article = articlesData.FirstOrDefault(a => a.PartNumber == partNumber);

            if (article != null)
            {
                await this.PopPopupAsync().ConfigureAwait(false);
                var model = new ArticleViewModel { Article = article };
                PartsPageViewModel.NavigateToArticle.Execute(model);
                return true;
            }
            return false;
        }

        private async Task<ExplodedView> LoadExplodedView(string partCode)
        {
            return await _explodedViewService.GetExplodedView(partCode);
        }

        private void ExplodedView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a successful completion builds the page, and the handler is removed at that
            // point, so the event and the HTML are produced once per task; every other change only
            // refreshes Title.
            if (e.PropertyName == nameof(NotifyTaskCompletion<ExplodedView>.IsSuccessfullyCompleted))
            {
                _firebaseConnect.SendEvent("ExplodedViewLoaded", new string[] { "DevicePart", ExplodedView.Result.PartCode });
                setWebViewSource(ExplodedView.Result);
                ExplodedView.PropertyChanged -= ExplodedView_PropertyChanged;
            }
            OnPropertyChanged(nameof(Title));
        }

        private void setWebViewSource(ExplodedView explodedView)
        {
            var webViewSource = new HtmlWebViewSource();

            // The image is embedded as a base64 PNG data URI, so the HTML carries the picture
            // inside itself.
            var imageAsBase64 = $"data:image/png;base64,{explodedView.Image}";
            string svgTagWithParts = @"<svg xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" ";
            // The viewBox uses the image's own width and height, so tag coordinates in image units
            // line up with the image stretched to 100%; with Width 1000 and Height 800, a tag at
            // 500, 400 sits in the centre.
            svgTagWithParts += $@"viewBox=""0 0 {explodedView.Width} {explodedView.Height}"" class=""v-image-map"">";
            svgTagWithParts += $@"<image width=""100%"" height=""100%"" xlink:href=""{imageAsBase64}""/>";
            // Without any tags, the whole image becomes one transparent link with the search
            // parameter, so tapping it still leads somewhere.
            if (explodedView.Tags.Count == 0)
            {
                svgTagWithParts += addNoTagsOverlay(explodedView);
            }
            else
            {
                foreach (var tag in explodedView.Tags)
                {
                    svgTagWithParts += addTag(tag.PartNumber, tag.XPosition, tag.YPosition, tag.Radius, tag.IsEmpty);
                }
            }

            svgTagWithParts += @"</svg>";

            // The map and the overlay are transparent so the image shows through, and only tag
            // circles get a green outline 2 units wide.
            var htmlString = "<html>";
            htmlString += @"   <head>";
            htmlString += @"       <style>";
            htmlString += @"           .v-image-map {";
            htmlString += @"               background-color: transparent;";
            htmlString += @"           }";
            htmlString += @"           .v-image-map-shape {";
            htmlString += @"               fill: transparent;";
            htmlString += @"               stroke: green;";
            htmlString += @"               stroke-width:2";
            htmlString += @"           }";
            htmlString += @"           .v-image-map-overlay {";
            htmlString += @"               fill: transparent;";
            htmlString += @"           }";
            htmlString += @"       </style>";
            htmlString += @"   </head>";
            htmlString += @"   <body>";
            htmlString += svgTagWithParts;
            htmlString += @"   </body>";
            htmlString += @"</html>";

            webViewSource.Html = htmlString;
            HtmlWebViewSource = webViewSource;
        }

        private string addTag(string partNumber, int xpos, int ypos, int radius, bool isEmpty)
        {
            var tagHtmlString = "";
            var partEmptyParam = isEmpty ? "1" : "0";
            // The query is the part number and 1 or 0 for an empty part, joined by &; an empty
            // part 123 gives partloader.html?123&1.
            var partParams = partNumber + "&" + partEmptyParam;

            // Both href and xlink:href are set, so the link works whether the viewer reads the SVG
            // 2 attribute or the older XLink one.
            tagHtmlString += @"<a href=""partloader.html?" + partParams + @""" xlink:href=""partloader.html?" + partParams + @""">";
            tagHtmlString += $@"<circle class=""v-image-map-shape"" cx=""{xpos}"" cy=""{ypos}"" r=""{radius}""/>";
            tagHtmlString += "</a>";

            return tagHtmlString;
        }

        private string addNoTagsOverlay(ExplodedView explodedView)
        {
            var overlayHtmlString = "";
            overlayHtmlString += @"<a href=""partloader.html?search&0"" xlink:href=""partloader.html?search&0"">";
            // The rectangle spans the full viewBox, so a tap anywhere on the image follows the
            // search link.
            overlayHtmlString += $@"<rect class=""v-image-map-overlay"" x=""0"" y=""0"" width=""{explodedView.Width}"" height=""{explodedView.Height}""/>";
            overlayHtmlString += "</a>";
            return overlayHtmlString;
        }
    }
}
