/*
 * A base for content pages that can add a "Zoeken" toolbar item. That item sends "navSearch"
 * through the messaging center resolved from the shared container. Subclasses hook into appearing
 * and disappearing by overriding UnSubscribeEvents.
 */
using LanveTro.App.Helpers;
using Autofac;
using Xamarin.Forms;

namespace LanveTro.App.Page
{
    /// <summary>
    /// XAML child content is assigned to BorderContent, which forwards to the page's Content.
    /// </summary>
    [ContentProperty("BorderContent")]
    public abstract class BaseContentPage : ContentPage
    {
        protected BaseContentPage(bool hasSearch = true)
        {
            SubscribeEvents();

            // Pages built with false, such as the login page, get no search item.
            if (!hasSearch)
                return;
            var mc = ConfigBase.Container.Resolve<IMessagingCenter>();
            var ti = new ToolbarItem
            {
                Text = "Zoeken",
                IconImageSource = "ic_search_white.png",
                Command = new Command(e => { mc.Send(this, "navSearch"); })
            };

            ToolbarItems.Add(ti);
        }

        public Xamarin.Forms.View BorderContent { get => Content; set => Content = value; }

        /// <summary>
        /// Only calls UnSubscribeEvents. It runs in the constructor and on each appearance.
        /// </summary>
        protected void SubscribeEvents()
        {
            UnSubscribeEvents();
        }

        protected virtual void UnSubscribeEvents() { }

        protected override void OnAppearing()
        {
            SubscribeEvents();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            UnSubscribeEvents();
            base.OnDisappearing();
        }
    }

    public abstract class BaseTabbedPage : TabbedPage
    {
        protected BaseTabbedPage()
        {

        }
    }
}
