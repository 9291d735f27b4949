/*
 * Holds one catalogue item's data: identifiers, prices, stock, images and related parts and
 * revisions. Read-only properties derive display strings and flags from the stored values for
 * binding. The two image properties ask ImageBankRepository for a picture keyed by ArticleNumber
 * on every read.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using LanveTro.App.Repository;
using LanveTro.App.Services;
using Xamvvm;

namespace LanveTro.App.Model
{
    public class Article : BaseNotifyPropertyChanged
    {
        public string ArticleNumber { get; set; }
        public string BrandCode { get; set; }
        public string SupplierNumber { get; set; }
        public int ElasticSearchOrder { get; set; }
        public string Gtin { get; set; }
        public string Description { get; set; }
        public int OrderUnit { get; set; }
        public bool IsOrderUnitMandatory { get; set; }
        public bool IsServiceArticle { get; set; }
        /// <summary>
        /// Computed on every read as the inverse of IsServiceArticle, so the two never disagree.
        /// </summary>
        public bool IsNoServiceArticle => !IsServiceArticle;
        public string ArticleNumberOriginal { get; set; }

        public decimal GrossPrice { get; set; }
        public string GrossPriceWithEuro
        {
            get
            {
                // The "0.00" format always shows two decimals, e.g. 7.5 becomes "€ 7.50". The
                // decimal separator follows the current culture because no format provider is
                // passed.
                return String.Format("€ {0:0.00}", GrossPrice);
            }
        }
        public string GrossPriceDisplayFormat
        {
            get
            {
                // Same value as GrossPriceWithEuro, with a suffix marking it as excluding BTW.
                return String.Format("€ {0:0.00} (excl. BTW)", GrossPrice);
            }
        }
        public decimal CustomerPrice { get; set; }
        public string CustomerPriceWithEuro
        {
            get
            {
                return String.Format("€ {0:0.00}", CustomerPrice);
            }
        }
        public int Stock { get; set; }
        public bool HasStock { get; set; }
        public bool HasStockWarning { get; set; }
        public string DeliveryTime { get; set; }
        public string PartNumber { get; set; }
        /// <summary>
        /// Each read calls the repository again and uses ArticleNumber as it is at that moment, so
        /// ArticleNumber must be set before a view binds to this.
        /// </summary>
        public ImageSource ImageSource => ImageBankRepository.Instance.GetImage(ArticleNumber, ImageSize.small);
        public ImageSource ImageSourceBig => ImageBankRepository.Instance.GetImage(ArticleNumber, ImageSize.big);
        public ImageSource ItemImage { get; set; }
        public ICollection<DevicePartArticle> DevicePartArticles { get; set; }
        public ICollection<Article> RevisionArticles { get; set; }

        public bool IsInMultipleDevices { get; set; }
        public int ProductStatus { get; set; }
        /// <summary>
        /// Tests only bit 0 of ProductStatus, e.g. 5 (binary 101) gives true and 4 (binary 100)
        /// gives false.
        /// </summary>
        public bool IsNonAssortment => (ProductStatus & 1) > 0;
    }
}
