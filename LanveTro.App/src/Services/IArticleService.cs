/*
 * Contract for fetching articles by brand and device, optionally narrowed by part code, a single
 * article by number or by brand and supplier number, and an article image.
 */
using LanveTro.App.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanveTro.App.Services
{
    public interface IArticleService
    {
        Task<List<Article>> GetArticlesAsync(string brandCode, string deviceName);
        Task<List<Article>> GetArticlesAsync(string brandCode, string deviceName, string partCode);
        Task<Article> GetArticleAsync(string articleNumber);
        Task<Article> GetArticleAsync(string brandCode, string supplierNumber);
        Task<ImageSource> GetItemImage(string brandCode, string articleNumberSupplier);
    }


}
