using Rg.Plugins.Popup.Extensions;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;
using LanveTro.App.Services;
using LanveTro.App.ViewModel.Partial;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.ViewModel
{
    /// <summary>
    /// The viewmodel for the searchpage.
    /// </summary>
    public class SearchPageViewModel : BasePageModel
    {
        /// <summary>
        /// A formatstring for the grouping of the bridania articles. Contains a representation of the amount of found
        /// bridania articles.
        /// </summary>
        private const string BridaniaGroupHeader = "Bridania artikelen ({0})";

        /// <summary>
        /// A formatstring for the grouping of the service articles. Contains a representation of the amount of found
        /// service articles.
        /// </summary>
        private const string ServiceGroupHeader = "Service artikelen ({0})";

        /// <summary>
        /// A private authentication service. Used to login the user when their session has expired.
        /// </summary>
        private readonly IAuthenticationService _auth;

        /// <summary>
        /// A private usagetracker.
        /// </summary>
        private readonly IFirebaseConnect _firebaseConnect;

        /// <summary>
        /// A private service that provides tools for loading articles from webservices.
        /// </summary>
        private readonly ISearchService _searchService;

        /// <summary>
        /// Constructs the viewmodel for the search page.
        /// </summary>
        /// <param name="searchService">A service that provides tools for loading articles from webservices.</param>
        /// <param name="firebaseConnect">A usagetracker.</param>
        /// <param name="auth">A authentication service. Used to login the user when their session has expired.</param>
        public SearchPageViewModel(ISearchService searchService, IFirebaseConnect firebaseConnect, IAuthenticationService auth)
        {
            _firebaseConnect = firebaseConnect;
            _auth = auth;
            _searchService = searchService;

            PageTitle = "Zoeken";
        }

        /// <summary>
        /// The articles resulting from the searchoperation.
        /// </summary>
        public NotifyTaskCompletion<List<Article>> Articles
        {
            get
            {
                return GetField<NotifyTaskCompletion<List<Article>>>();
            }
            set
            {
                SetField(value);
            }
        }

        /// <summary>
        /// Closes this popup.
        /// </summary>
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return new Command(async (o) => await this.PopPopupAsync());
            }
        }

        /// <summary>
        /// The articles resulting from the searchoperation, grouped by <see cref="Article.IsServiceArticle"/>.
        /// </summary>
        public List<ArticleGroup> GroupedArticles
        {
            get
            {
                return GetField<List<ArticleGroup>>();
            }
            set
            {
                SetField(value);
            }
        }

        /// <summary>
        /// Whether the searchoperation is underway.
        /// </summary>
        public bool IsSearching
        {
            get
            {
                return GetField<bool>();
            }
            set
            {
                SetField(value);
            }
        }

        /// <summary>
        /// Whether more results were found than shown.
        /// </summary>
        public bool MoreResults
        {
            get
            {
                return GetField<bool>();
            }
            set
            {
                SetField(value);
            }
        }

        /// <summary>
        /// Navigates to the details page for an article.
        /// </summary>
        public System.Windows.Input.ICommand NavigateToArticle
        {
            get
            {
                return new Command(async (o) =>
                {
                    var article = o as Article;
                    var page = this.GetPageAsNewInstance<ArticleDetailPageViewModel>();

                    await this.PushPopupAsync(page, (vm) => vm.Article = article, true);
                });
            }
        }

        /// <summary>
        /// Whether no results were found.
        /// </summary>
        public bool NoResults
        {
            get
            {
                return GetField<bool>();
            }
            set
            {
                SetField(value);
            }
        }

        /// <summary>
        /// The query of the user.
        /// </summary>
        public string PageTitle
        {
            get
            {
                return GetField<string>();
            }
            set
            {
                SetField(value);
            }
        }
        /// <summary>
        /// Performs the search operation.
        /// </summary>
        public System.Windows.Input.ICommand SearchCommand => new Command((o) => {
            // Searches with the current SearchText. Since SearchText raises no change
            // notification, the UI must write it before the command runs.
            Search(SearchText);
        });

        public string SearchText { get; set; }

        #region Methods

        /// <summary>
        /// Performs the search operation.
        /// </summary>
        public void Search(string searchValue)
        {
            IsSearching = true;
            // The title shows the query while results are on screen.
            PageTitle = searchValue;
            OnPropertyChanged("PageTitle");
            // Logs the query for usage tracking before the search starts, so a failed search is
            // still recorded.
            _firebaseConnect.SendEvent("Zoekresultaten", new[] { "SearchValue", searchValue });
            Articles = new NotifyTaskCompletion<List<Article>>(LoadData(searchValue));
            // The handler is attached after the task has started, so a task that completes
            // synchronously gives no notification and IsSearching stays true.
            Articles.PropertyChanged += Articles_PropertyChanged;
        }

        #region Private methods

        private void Articles_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A search that a newer one has replaced shows nothing and leaves the busy flag to it.
            if (sender != Articles) return;
            // Always produces both groups, service articles first, even when one of them is empty,
            // so the header counts can read 0.
            if (e.PropertyName == "IsSuccessfullyCompleted")
            {
                var groups = new List<ArticleGroup>();
                var serviceGroup = new ArticleGroup()
                {
                    LongName = string.Format(ServiceGroupHeader, Articles.Result.Count(a => a.IsServiceArticle)),
                    ShortName = "S"
                };
                var bridaniaGroup = new ArticleGroup()
                {
                    LongName = string.Format(BridaniaGroupHeader, Articles.Result.Count(a => a.IsServiceArticle == false)),
                    ShortName = "R"
                };

                serviceGroup.AddRange(Articles.Result.Where(a => a.IsServiceArticle).ToList());
                bridaniaGroup.AddRange(Articles.Result.Where(a => a.IsServiceArticle == false).ToList());

                groups.Add(serviceGroup);
                groups.Add(bridaniaGroup);

                GroupedArticles = groups;
                Articles.PropertyChanged -= Articles_PropertyChanged;
            }
            // Checked apart from the success branch so that a failed or cancelled search still
            // clears the busy flag. The handler is only detached on success.
            if (e.PropertyName == "IsCompleted")
            {
                IsSearching = false;
            }
        }

        /// <summary>
        /// Loads the articles from the webservice. Updates the current login session when it has expired.
        /// </summary>
        /// <param name="searchValue">The query of the user.</param>
        /// <returns></returns>
        private async Task<List<Article>> LoadData(string searchValue)
        {
            await _auth.TryLoginIfExpired();
            return await _searchService.SearchAsync(searchValue);
        }

        #endregion Private methods

        #endregion Methods
    }
}
