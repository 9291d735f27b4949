using System;
using Xamvvm;

namespace LanveTro.App.Helpers
{
    /// <summary>
    /// A navigation request sent through MessagingCenter: the new page, and what to set on its page model
    /// before the receiver shows it.
    /// </summary>
    public class MessageCenterNavHelper<TPageModel> where TPageModel : class, IBasePageModel
    {
        public IBasePage<TPageModel> Page { get; set; }

        public Action<TPageModel> VMAction { get; set; }

        public Xamarin.Forms.Page GetPageAndUpdateVM()
        {
            VMAction?.Invoke(Page.GetPageModel());
            return (Xamarin.Forms.Page)Page;
        }
    }
}
