/*
 * Bindable state for one article row: the article, its part number and whether that number is
 * shown.
 */
using LanveTro.App.Model;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.ViewModel.Partial
{
	public class ArticleViewModel : BasePageModel
	{
		public Article Article { get => GetField<Article>(); set => SetField(value); }

		public int MaxPartLength { get; set; }

		public string PartNumber { get => GetField<string>(); set => SetField(value); }

		/// <summary>
		/// Scales the longest part-number length to a width; for example, 4 characters give 36.
		/// </summary>
		public int PartNumberWidth => MaxPartLength * 9;

		public bool ShowPartNumber { get => GetField<bool>(); set => SetField(value); }
	}
}
