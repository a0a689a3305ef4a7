/*
 * Collects the picture-in-picture templates from the Ellemex content on the background worker and
 * passes the list on as the result; on the UI thread, AddToLibrary wraps them in one "All" group
 * and appends it to the template category.
 */
using System.Collections.Generic;
using System.ComponentModel;
using SelleVan.NVResources;

namespace SelleVan.AssetsManager.AssetsLoader
{
    /// <summary>
    /// Loads the picture-in-picture templates of the Ellemex content into their category.
    /// </summary>
    internal sealed class PictureInPictureLoader : ContentLoader
    {
        protected override void DoWork(object sender, DoWorkEventArgs e)
        {
            PipAssetCreator pipCreator = new PipAssetCreator();
            AcmeAdapter.OpenAcme(pipCreator);

            NVTrace.TraceOutput("Load {0} picture in picture templates from Ellemex Content.", pipCreator.AssetList.Count);
            e.Result = pipCreator.AssetList;
        }

        protected override void AddToLibrary(object result)
        {
            IList<Asset> templates = result as IList<Asset>;
            // A missing or empty list adds no group at all, so the category never gets an empty
            // one.
            if (templates == null || templates.Count == 0)
            {
                return;
            }

            StaticGroup group = new StaticGroup(Strings.AssetsManagerGroupAll, MediaTypes.PictureInPictureTemplate);
            foreach (Asset template in templates)
            {
                group.Assets.Add(template);
            }
            // Each call appends a new group to the category.
            CategoryManager.Instance.GetCategory(CategoryType.PictureInPictureTemplate).Groups.Add(group);
        }
    }
}
