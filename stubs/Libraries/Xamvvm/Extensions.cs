// Stands in for the Xamvvm package, which no registry serves: written from its callers in this repository.
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Xamvvm
{
    public static class ApplicationExtensions
    {
        public static IBasePage<TPageModel> GetPageFromCache<TPageModel>(this Application application)
            where TPageModel : class, IBasePageModel
        {
            return XamvvmCore.CurrentFactory.GetPageFromCache<TPageModel>();
        }
    }

    public static class PageExtensions
    {
        public static IBasePage<TPageModel> GetPageAsNewInstance<TPageModel>(this Page currentPage)
            where TPageModel : class, IBasePageModel
        {
            return (IBasePage<TPageModel>)XamvvmCore.CurrentFactory.CreatePage(typeof(TPageModel), null);
        }

        public static TPageModel GetPageModel<TPageModel>(this IBasePage<TPageModel> page)
            where TPageModel : class, IBasePageModel
        {
            return (TPageModel)((BindableObject)page).BindingContext;
        }
    }

    /// <summary>
    /// Navigation from a page model goes through the page it is bound to; popups go to the popup stack.
    /// </summary>
    public static class PageModelExtensions
    {
        public static IBasePage<TPageModel> GetPageAsNewInstance<TPageModel>(this IBasePageModel currentPageModel)
            where TPageModel : class, IBasePageModel
        {
            return (IBasePage<TPageModel>)XamvvmCore.CurrentFactory.CreatePage(typeof(TPageModel), null);
        }

        /// <summary>
        /// A new page with a new page model of the same type as this one.
        /// </summary>
        public static IBasePage<TPageModel> GetPageAsNewInstance<TPageModel>(this TPageModel currentPageModel)
            where TPageModel : class, IBasePageModel
        {
            return (IBasePage<TPageModel>)XamvvmCore.CurrentFactory.CreatePage(typeof(TPageModel), null);
        }

        public static Task PushPageAsync<TPageModel>(this IBasePageModel currentPageModel, IBasePage<TPageModel> page,
            Action<TPageModel> executeOnPageModel = null, bool animated = true)
            where TPageModel : class, IBasePageModel
        {
            executeOnPageModel?.Invoke(page.GetPageModel());
            return XamvvmCore.CurrentFactory.GetNavigation(currentPageModel).PushAsync((Page)page, animated);
        }

        public static Task PopPageAsync(this IBasePageModel currentPageModel, bool animated = true)
        {
            return XamvvmCore.CurrentFactory.GetNavigation(currentPageModel).PopAsync(animated);
        }

        public static Task PopPagesToRootAsync(this IBasePageModel currentPageModel, bool animated = true)
        {
            return XamvvmCore.CurrentFactory.GetNavigation(currentPageModel).PopToRootAsync(animated);
        }

        public static Task PushPopupAsync<TPageModel>(this IBasePageModel currentPageModel, IBasePage<TPageModel> page,
            Action<TPageModel> executeOnPageModel = null, bool animated = true)
            where TPageModel : class, IBasePageModel
        {
            executeOnPageModel?.Invoke(page.GetPageModel());
            return PopupNavigation.Instance.PushAsync((PopupPage)page, animated);
        }

        public static Task PopPopupAsync(this IBasePageModel currentPageModel, bool animated = true)
        {
            return PopupNavigation.Instance.PopAsync(animated);
        }

        public static Task PopAllPopupAsync(this IBasePageModel currentPageModel, bool animated = true)
        {
            return PopupNavigation.Instance.PopAllAsync(animated);
        }
    }
}
