/*
 * Two list types that carry a short and a long name alongside their items, one fixed to Article
 * and one generic over any item type.
 */
using LanveTro.App.Model;
using System.Collections.Generic;

namespace LanveTro.App.ViewModel.Partial
{
    public class ArticleGroup : List<Article>
    {
        public string ShortName { get; set; }
        public string LongName { get; set; }
    }

    public class ArticleListGroup<T> : List<T>
    {
        public string ShortName { get; set; }
        public string LongName { get; set; }
    }
}
