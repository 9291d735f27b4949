using Xamarin.Forms;

namespace LanveTro.App.UIElement
{
    /// <summary>
    /// A picker bound to its items and selected item.
    /// </summary>
    public class BoundPicker : Picker
    {
    }
}
