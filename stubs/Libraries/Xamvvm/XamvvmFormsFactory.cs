// Stands in for the Xamvvm package, which no registry serves: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Xamvvm
{
    public static class XamvvmCore
    {
        public static XamvvmFormsFactory CurrentFactory { get; private set; }

        public static void SetCurrentFactory(XamvvmFormsFactory factory)
        {
            CurrentFactory = factory;
        }
    }

    /// <summary>
    /// Creates pages and their page models with the registered functions, binds them and remembers
    /// which page each page model is bound to, so a page model navigates through its own page.
    /// </summary>
    public class XamvvmFormsFactory
    {
        readonly Application _application;
        readonly Dictionary<Type, Func<object>> _pageModelCreators = new Dictionary<Type, Func<object>>();
        readonly Dictionary<Type, Func<object>> _pageCreators = new Dictionary<Type, Func<object>>();
        readonly Dictionary<Type, Page> _pageCache = new Dictionary<Type, Page>();
        readonly ConditionalWeakTable<IBasePageModel, Page> _pageOfModel = new ConditionalWeakTable<IBasePageModel, Page>();

        /// <summary>
        /// The stand-in keeps no action stack, so actionStackLength has no effect.
        /// </summary>
        public XamvvmFormsFactory(Application application, int actionStackLength)
        {
            _application = application;
        }

        public void RegisterPage<TPageModel>(Func<TPageModel> createPageModel, Func<IBasePage<TPageModel>> createPage)
            where TPageModel : class, IBasePageModel
        {
            _pageModelCreators[typeof(TPageModel)] = createPageModel;
            _pageCreators[typeof(TPageModel)] = createPage;
        }

        public IBasePage<TPageModel> GetPageFromCache<TPageModel>() where TPageModel : class, IBasePageModel
        {
            if (!_pageCache.TryGetValue(typeof(TPageModel), out var page))
            {
                page = CreatePage(typeof(TPageModel), null);
                _pageCache[typeof(TPageModel)] = page;
            }
            return (IBasePage<TPageModel>)page;
        }

        /// <summary>
        /// A new page bound to the given page model instance.
        /// </summary>
        public Page GetPageAsNewInstance(IBasePageModel pageModel) => CreatePage(pageModel.GetType(), pageModel);

        internal Page CreatePage(Type pageModelType, IBasePageModel pageModel)
        {
            var page = (Page)_pageCreators[pageModelType]();
            pageModel = pageModel ?? (IBasePageModel)_pageModelCreators[pageModelType]();
            page.BindingContext = pageModel;
            if (pageModel is BasePageModel baseModel)
            {
                page.Appearing += (sender, e) => baseModel.OnAppearing();
                page.Disappearing += (sender, e) => baseModel.OnDisappearing();
            }
            _pageOfModel.Remove(pageModel);
            _pageOfModel.Add(pageModel, page);
            return page;
        }

        /// <summary>
        /// The navigation of the page bound to the page model, else that of the main page.
        /// </summary>
        internal INavigation GetNavigation(IBasePageModel pageModel)
        {
            return _pageOfModel.TryGetValue(pageModel, out var page) ? page.Navigation : _application.MainPage.Navigation;
        }
    }
}
