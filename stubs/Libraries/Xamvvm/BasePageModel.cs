// Stands in for the Xamvvm package, which no registry serves: written from its callers in this repository.
namespace Xamvvm
{
    public interface IBasePageModel
    {
    }

    /// <summary>
    /// Marks a page as the view of TPageModel; the factory makes the page model its BindingContext.
    /// </summary>
    public interface IBasePage<TPageModel> where TPageModel : class, IBasePageModel
    {
    }

    public abstract class BasePageModel : BaseNotifyPropertyChanged, IBasePageModel
    {
        /// <summary>
        /// Called when the page bound to this page model appears.
        /// </summary>
        public virtual void OnAppearing()
        {
        }

        /// <summary>
        /// Called when the page bound to this page model disappears.
        /// </summary>
        public virtual void OnDisappearing()
        {
        }
    }
}
