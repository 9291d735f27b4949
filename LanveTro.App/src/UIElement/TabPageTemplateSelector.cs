using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.UIElement
{
    /// <summary>
    /// Makes a tab for a page model: a NavigationPage rooted at a page bound to that very page model, titled
    /// with its TabTitle and showing its Icon.
    /// </summary>
    public class TabPageTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return new DataTemplate(() =>
            {
                var tab = new NavigationPage(XamvvmCore.CurrentFactory.GetPageAsNewInstance((IBasePageModel)item));
                tab.SetBinding(Xamarin.Forms.Page.TitleProperty, "TabTitle");
                tab.SetBinding(Xamarin.Forms.Page.IconImageSourceProperty, "Icon");
                return tab;
            });
        }
    }
}
