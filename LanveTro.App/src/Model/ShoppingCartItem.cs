/*
 * One cart line: an article number with quantity, debtor number, index number and the article
 * itself.
 */
namespace LanveTro.App.Model
{
    public class ShoppingCartItem
    {
        public string ArticleNumber { get; set; }
        public int Quantity { get; set; }
        public string DebtorNumber { get; set; }
        public short IndexNumber { get; set; }
        public Article Article { get; set; }
    }
}
