/*
 * A primary toolbar item with a menu icon and a translated label. Clicking it sends an "OpenMenu"
 * message, with the item as sender, through the messaging center that it resolves from the app
 * container when it is built.
 */
using System;
using LanveTro.App.Translation;
using Xamarin.Forms;
using Autofac;
using LanveTro.App.Helpers;

namespace LanveTro.App.UIElement
{
    public class MenuToolBarItem : ToolbarItem
    {
		private readonly IMessagingCenter _mc;

        public MenuToolBarItem ()
		{
			IconImageSource = "ic_menu_white.png";
			Text = Translation.Translation.MenuBar;
            Order = ToolbarItemOrder.Primary;
			Priority = 1;
			_mc = ConfigBase.Container.Resolve<IMessagingCenter>();
			Clicked += MenuToolBarItem_Clicked;
        }

		void MenuToolBarItem_Clicked(object sender, EventArgs e)
		{
			_mc.Send(this, "OpenMenu");

        }

    }
}
