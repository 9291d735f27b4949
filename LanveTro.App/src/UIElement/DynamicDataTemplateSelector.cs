using LanveTro.App.ViewModel.Partial;
using Xamarin.Forms;

namespace LanveTro.App.UIElement
{
    /// <summary>
    /// Article rows get an ArticleVMCell, part rows a cell with the part's name.
    /// </summary>
    public class DynamicDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _articleTemplate = new DataTemplate(typeof(ArticleVMCell));

        private readonly DataTemplate _partTemplate = new DataTemplate(() =>
        {
            var cell = new TextCell();
            cell.SetBinding(TextCell.TextProperty, "Part.Name");
            return cell;
        });

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is PickerPartViewModel ? _partTemplate : _articleTemplate;
        }
    }
}
