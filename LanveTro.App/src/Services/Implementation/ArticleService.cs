/*
 * Fetches from the "article" route: the articles of a brand's device or of one of its parts, one
 * article by its number or by brand and supplier number, and an article's image. Every path
 * segment is escaped, so a device name containing a slash stays one segment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;
using Xamarin.Forms;

namespace LanveTro.App.Services.Implementation
{
    class ArticleService : BaseService, IArticleService
    {
        public ArticleService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "article")
        {
        }

        public async Task<List<Article>> GetArticlesAsync(string brandCode, string deviceName)
            => await GetAsync<List<Article>>(brandCode.PathEncode() + "/" + deviceName.PathEncode());

        public async Task<List<Article>> GetArticlesAsync(string brandCode, string deviceName, string partCode)
            => await GetAsync<List<Article>>(brandCode.PathEncode() + "/" + deviceName.PathEncode() + "/" + partCode.PathEncode());

        public async Task<Article> GetArticleAsync(string articleNumber) => await GetAsync<Article>(articleNumber.PathEncode());

        public async Task<Article> GetArticleAsync(string brandCode, string supplierNumber)
            => await GetAsync<Article>("supplier/" + brandCode.PathEncode() + "/" + supplierNumber.PathEncode());

        /// <summary>
        /// Null when the server has no image for the article, or the image cannot be fetched: the
        /// article is then shown without it.
        /// </summary>
        public async Task<ImageSource> GetItemImage(string brandCode, string articleNumberSupplier)
        {
            try
            {
                // The raw response is used instead of GetAsync so a 404 can be told apart from
                // other failures and the body read as bytes rather than JSON.
                using (var response = await SendAsync(HttpMethod.Get, "itemimage/" + brandCode.PathEncode() + "/" + articleNumberSupplier.PathEncode(), null))
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        return null;
                    response.EnsureSuccessStatusCode();
                    var image = await response.Content.ReadAsByteArrayAsync();
                    // The bytes are read once; each call of the factory wraps them in a new
                    // MemoryStream, so the image can load more than once after the response is
                    // disposed.
                    return ImageSource.FromStream(() => new MemoryStream(image));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
