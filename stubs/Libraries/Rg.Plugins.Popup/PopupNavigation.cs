// Stands in for the Rg.Plugins.Popup package, which no registry serves: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page)
        {
            Page = page;
        }

        public PopupPage Page { get; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Events;

    /// <summary>
    /// The stack of open popups. The platform shows a page on Pushed and hides it on Popped.
    /// </summary>
    public class PopupNavigation
    {
        readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => _popupStack.ToList();

        public event EventHandler<PopupNavigationEventArgs> Pushed;

        public event EventHandler<PopupNavigationEventArgs> Popped;

        /// <summary>
        /// Here animate is ignored and the task is already complete when returned; the package's
        /// PushAsync animates the page in and throws for a page already on the stack.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            _popupStack.Add(page);
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the topmost popup; fails when none is open.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            if (_popupStack.Count == 0)
                throw new InvalidOperationException("No Page in PopupStack");
            return RemovePageAsync(_popupStack[_popupStack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (_popupStack.Count > 0)
                await PopAsync(animate);
        }

        /// <summary>
        /// A page that is not on the stack is passed over here without raising Popped, where the
        /// package throws.
        /// </summary>
        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (_popupStack.Remove(page))
                Popped?.Invoke(this, new PopupNavigationEventArgs(page));
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Services;

    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
