/*
 * Plain data holder for a named, typed category and its assets; every property can be set.
 */
using System.Collections.Generic;

namespace SelleVan.Assets.New
{
    public class Category
    {
        public string Name { get; set; }

        public CategoryType CategoryType { get; set; }

        public IEnumerable<IAsset> Assets { get; set; }
    }
}
