/*
 * Contract that searches articles by a free-text string and returns the resulting list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanveTro.App.Model;

namespace LanveTro.App.Services
{
    public interface ISearchService
    {
        Task<List<Article>> SearchAsync(string searchString);
    }
}
