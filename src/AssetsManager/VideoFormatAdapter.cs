using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelleVan.Assets;
using SelleVan.Assets.Interface;
using SelleVan.Editing;
using SelleVan.MovieOption.Interface;
using SelleVan.NVResources;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Adapts the library to the format of the movie: the sample files of a media category and the clip art
    /// are those made for the asset format of the movie setting.
    /// </summary>
    public sealed class VideoFormatAdapter : IDisposable
    {
        private SampleFileProvider _sampleFileProvider;
        private GraphicObjectProvider _graphicObjectProvider;
        private bool _hasApplied;

        public VideoFormatAdapter(SampleFileProvider sampleFileProvider, GraphicObjectProvider graphicObjectProvider)
        {
            _sampleFileProvider = sampleFileProvider;
            _graphicObjectProvider = graphicObjectProvider;
        }

        /// <summary>
        /// Gets whether a movie setting has been applied to the library.
        /// </summary>
        public bool HasApplied
        {
            get { return _hasApplied; }
        }

        /// <summary>
        /// Replaces the sample files of the media category by those of the setting's asset format, keeping the
        /// names, ranges and sub clips of the samples it held, and fills the clip art with the graphic objects
        /// that suit the format.
        /// </summary>
        public void ApplyMovieSettingToCategory(MediaCategory mediaCategory, IMovieSetting movieSetting)
        {
            if (mediaCategory == null || movieSetting == null)
            {
                return;
            }

            AssetFormat format = FormatConverter.ConvertToAssetFormat(movieSetting);
            if (!mediaCategory.IsSampleFileLoaded || mediaCategory.AssetFormat != format)
            {
                _sampleFileProvider.PrepareSampleAssets(format);
                foreach (MediaTypes mediaType in new MediaTypes[] { MediaTypes.Video, MediaTypes.Image })
                {
                    EditableGroup group = mediaCategory.GetMediaGroupByType(mediaType) as EditableGroup;
                    if (group == null)
                    {
                        continue;
                    }

                    Collection<Asset> oldSamples = new Collection<Asset>();
                    foreach (Asset asset in group.Assets)
                    {
                        FileAsset fileAsset = asset as FileAsset;
                        if (fileAsset != null && fileAsset.IsSampleFile)
                        {
                            oldSamples.Add(asset);
                        }
                    }
                    foreach (Asset asset in oldSamples)
                    {
                        group.RemoveAsset(asset, false);
                    }

                    foreach (FileAsset sample in _sampleFileProvider.GetSampleFiles(format, mediaType, mediaCategory.IsSampleFileLoaded ? oldSamples : null))
                    {
                        mediaCategory.AddMediaAsset(sample);
                    }
                }

                mediaCategory.AssetFormat = format;
                mediaCategory.IsSampleFileLoaded = true;
            }

            ApplyGraphicObjects(format);

            _hasApplied = true;
            EditingSolution.GetEvent<MovieOptionApplyChangedEvent>().Publish(new MovieOptionApplyChangedEventArgs(_hasApplied));
        }

        /// <summary>
        /// Fills the clip art category, all but its favorites, with the graphic objects for the format, each in
        /// the group of all and in its own group.
        /// </summary>
        private void ApplyGraphicObjects(AssetFormat format)
        {
            Category clipArt = CategoryManager.Instance.GetCategory(CategoryType.Graphics);
            foreach (StaticGroup group in clipArt.Groups)
            {
                EditableGroup editableGroup = group as EditableGroup;
                if (editableGroup == null || !editableGroup.IsFavoritesGroup)
                {
                    group.Assets.Clear();
                }
            }

            // The provider files 4:3 graphics under Format16x9SD and 16:9 ones under Format16x9Big, each with those of no ratio.
            IList<GraphicsAsset> graphicObjects = _graphicObjectProvider.GetGraphicObjects(format == AssetFormat.NTSC_4_3 || format == AssetFormat.PAL_4_3
                ? AssetFormat.Format16x9SD : format == AssetFormat.Unknown ? format : AssetFormat.Format16x9Big);
            if (graphicObjects == null)
            {
                return;
            }

            foreach (GraphicsAsset graphicObject in graphicObjects)
            {
                clipArt.GetGraphicGroupByName(Strings.AssetsManagerGroupAll).Assets.Add(graphicObject);
                if (!string.IsNullOrEmpty(graphicObject.GroupName))
                {
                    clipArt.GetGraphicGroupByName(graphicObject.GroupName).Assets.Add(graphicObject);
                }
            }
        }

        public void Dispose()
        {
            _sampleFileProvider.ClearSampleFileLibrary();
        }
    }
}
