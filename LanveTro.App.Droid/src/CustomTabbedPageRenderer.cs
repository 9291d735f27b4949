/*
 * Tabbed page renderer that sends a reset message when one particular tab is tapped again.
 * OnElementChanged keeps the page only when it is a MasterPage, and OnTabReselected uses that
 * field as a guard, so plain tabbed pages never send the message.
 */
using LanveTro.App.Droid;
using LanveTro.App.Page;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using AndroidX.DrawerLayout.Widget;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Tabs;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using Android.Graphics;

[assembly: ExportRenderer(typeof(TabbedPage), typeof(CustomTabbedPageRenderer))]
namespace LanveTro.App.Droid
{
    public class CustomTabbedPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer, TabLayout.IOnTabSelectedListener
    {
        private MasterPage _masterPage;
        public CustomTabbedPageRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (e.NewElement is MasterPage masterPage)
                {
                    _masterPage = masterPage;
                }
            }
        }

        public void OnTabReselected(TabLayout.Tab tab)
        {
            // Position is zero-based, so only reselecting the third tab of a MasterPage goes on to
            // send the message.
            if (_masterPage == null || tab.Position != 2)
            {
                return;
            }

            // The renderer itself is the sender, and the string argument is always null.
            MessagingCenter.Send<object, string>(this, "resetRegionalWarehouses", null);
        }
    }
}
