/*
 * Code-behind for a list cell whose layout comes from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanveTro.App.UIElement
{
	public partial class ArticleVMCell : ViewCell
	{
		public ArticleVMCell()
		{
			InitializeComponent();
		}
	}
}
