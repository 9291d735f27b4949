/*
 * Backs one shopping-cart line. It shows the article with the net or gross price, depending on
 * whether the credential store has terms, and flags quantities above stock. It opens the article
 * detail popup and removes the line through the cart repository, then logs the removal to
 * analytics.
 */
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Repository;
using LanveTro.App.Security;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.ViewModel.Partial
{
	public class ShoppingCartItemViewModel : BasePageModel
	{
		/// <summary>
		/// Blocks a second remove while the first repository call is still being awaited.
		/// </summary>
		private bool IsDeleting = false;

		private readonly ICredentialStore _cs;

		private readonly IFirebaseConnect _firebaseConnect;

		private readonly IShoppingCartRepository _shopCartRepo;

		public ShoppingCartItemViewModel(IFirebaseConnect firebaseConnect, ICredentialStore cs, IShoppingCartRepository shopCartRepo)
		{
			_firebaseConnect = firebaseConnect;
			_cs = cs;
            _shopCartRepo = shopCartRepo;
		}

		public Article Article { get; set; }

		public string ArticleNumber { get => GetField<string>(); set => SetField(value); }

		public string DebtorNumber { get => GetField<string>(); set => SetField(value); }

		public short IndexNumber { get => GetField<short>(); set => SetField(value); }

		public ICommand NavigateToArticle => new Command(async o =>
		{
			var page = this.GetPageAsNewInstance<ArticleDetailPageViewModel>();
			await this.PushPopupAsync(page, vm => vm.Article = Article, true);
		});

		/// <summary>
		/// For example, stock 3 and quantity 5 give true; the Quantity setter raises this change.
		/// </summary>
		public bool NoStock => Article.Stock < Quantity;

		public decimal Price => _cs.HasTerms ? Article.CustomerPrice : Article.GrossPrice;

		public string PriceHeader => _cs.HasTerms ? "Nettoprijs:" : "Brutoprijs:";

		public string PriceWithEuro => _cs.HasTerms ? Article.CustomerPriceWithEuro : Article.GrossPriceWithEuro;

		public int Quantity { get => GetField<int>(); set {
				SetField(value);
				OnPropertyChanged(nameof(NoStock));
		} }

		public ICommand RemoveCommand => new Command(async o =>
		{
			if (IsDeleting)
				return;

			IsDeleting = true;
			try
			{
				// Removes the cart entry by article number rather than by this view model.
				await _shopCartRepo.EmptyShoppingCartForItem(ArticleNumber);
			}
			finally
			{
				// Also when the call throws, so that a later tap can remove the item.
				IsDeleting = false;
			}
			// Runs only after the removal succeeds, because a throw from the repository leaves the
			// command before this point; analytics errors are ignored.
			try
			{
				_firebaseConnect.SendEvent("Purchase",
						new List<Article> { Article },
					"RemoveFromCart", "Winkelwagen", "ProductAction", GAProductAction.ACTION_REMOVE.ToString());
			}
			catch { }
		});
	}
}
