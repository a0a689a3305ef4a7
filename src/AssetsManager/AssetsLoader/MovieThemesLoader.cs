using System.Collections.Generic;
using System.ComponentModel;
using SelleVan.NVResources;

namespace SelleVan.AssetsManager.AssetsLoader
{
    /// <summary>
    /// Loads the movie themes from the Ellemex content and the bonus themes from the custom theme folder
    /// into the movie wizard category, one group for each theme category.
    /// </summary>
    internal sealed class MovieThemesLoader : ContentLoader
    {
        protected override void DoWork(object sender, DoWorkEventArgs e)
        {
            MovieThemesCreator themesCreator = new MovieThemesCreator();
            AcmeAdapter.OpenAcme(themesCreator);

            CustomMovieWizardLoader customLoader = new CustomMovieWizardLoader();
            customLoader.Load();

            List<Asset> themes = new List<Asset>(themesCreator.AssetList);
            themes.AddRange(customLoader.AssetList);

            NVTrace.TraceOutput("Load {0} movie themes from Ellemex Content and {1} bonus themes.", themesCreator.AssetList.Count, customLoader.AssetList.Count);
            e.Result = themes;
        }

        /// <summary>
        /// Adds each theme to the group of its category; the groups are kept in the order of their sort priority.
        /// </summary>
        protected override void AddToLibrary(object result)
        {
            IList<Asset> themes = result as IList<Asset>;
            if (themes == null)
            {
                return;
            }

            Category category = CategoryManager.Instance.GetCategory(CategoryType.MovieWizardTemplate);
            foreach (MovieThemeAsset theme in themes)
            {
                string groupName = string.IsNullOrEmpty(theme.Category) ? Strings.AssetsManagerGroupAll : theme.Category;

                StaticGroup group = null;
                foreach (StaticGroup item in category.Groups)
                {
                    if (item.Name == groupName)
                    {
                        group = item;
                        break;
                    }
                }

                if (group == null)
                {
                    MovieThemeGroup themeGroup = new MovieThemeGroup(groupName, theme.PackageAffiliation, MediaTypes.MovieWizardTemplate,
                        theme.PackageAffiliation == 0 && !theme.IsBonus, theme.SortPriority, theme.IsPortrait, theme.IsBonus);

                    int index = 0;
                    while (index < category.Groups.Count && ((MovieThemeGroup)category.Groups[index]).SortPriority <= themeGroup.SortPriority)
                    {
                        index++;
                    }
                    category.Groups.Insert(index, themeGroup);
                    group = themeGroup;
                }

                group.Assets.Add(theme);
            }
        }
    }
}
