using System;
using System.Collections.Generic;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Editing.Internal;
using SelleVan.MovieOption.Interface;

namespace SelleVan.Editing.Extensions
{
	/// <summary>
	/// This class extends <see cref="Item"/> class.
	/// </summary>
	public static class ItemExtensions
	{
		/// <summary>
		/// Set the default scale effect value based on the setting
		/// <param name="sItem">The item need be set the default scale</param>
		/// <param name="movieSetting">The setting need be referenced</param>
		/// </summary>
		public static void SetDefaultScaleEffectValueBySetting(this SourceItem sItem, IMovieSetting movieSetting)
		{
			if (sItem != null && movieSetting != null && sItem.BasicEffects.Count > 2)
			{
				FXPropertyScale fxScale = sItem.BasicEffects[2].EffectProperty.Properties[0] as FXPropertyScale;
				if (fxScale != null)
				{
					double scaleValue = fxScale.Horizontal;
					if (sItem.AssetType == AssetType.Image || sItem.AssetType == AssetType.Video)
					{
						ApplyDefaultScale(sItem, fxScale, movieSetting);
						return;
					}

					if (sItem.AssetType == AssetType.Graphics)
					{
						var asset = sItem.MediaAsset;
						if (asset != null && asset.Resolution.Width > 0)
						{
							if (movieSetting.Resolution.Width == 1080 && movieSetting.Resolution.Height == 1920)
							{
								var value = PiPHelper.GetCalcScaleAndFitValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);
								fxScale.Horizontal = value;
								return;
							}

							if (asset.AspectRatio.Is16x9)
							{
								scaleValue = asset.Resolution.Width / 19.2;
							}
							else if (asset.AspectRatio.Is4x3)
							{
								scaleValue = asset.Resolution.Width / 7.68;
							}

							if (!DoubleUtilities.AreClose(scaleValue, fxScale.Horizontal))
							{
								fxScale.Horizontal = scaleValue;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Set the default scale effect value based on the setting for EasyMode (graphics are excluded)
		/// <param name="sItem">The item need be set the default scale</param>
		/// <param name="movieSetting">The setting need be referenced</param>
		/// </summary>
		public static void SetEasyModeDefaultScaleEffectValueBySetting(this SourceItem sItem, IMovieSetting movieSetting)
		{
			if (sItem != null && movieSetting != null && sItem.BasicEffects.Count > 2)
			{
				FXPropertyScale fxScale = sItem.BasicEffects[2].EffectProperty.Properties[0] as FXPropertyScale;
				if (fxScale != null)
				{
					if (sItem.AssetType == AssetType.Image || sItem.AssetType == AssetType.Video)
					{
						ApplyDefaultScale(sItem, fxScale, movieSetting);
					}
				}
			}
		}

		// Shared implementation of default-scale selection and application for image and video clips.
		private static void ApplyDefaultScale(SourceItem sItem, FXPropertyScale fxScale, IMovieSetting movieSetting)
		{
			if (sItem.MediaAsset == null)
			{
				return;
			}

			DefaultScaleType preset = ResolveDefaultScale(sItem, movieSetting);

			// Clips that already carry a pillar-box filler are not pillarboxed twice.
			if (sItem.IsExistPillarBoxEffect && preset == DefaultScaleType.FillOutWithOriginalAspectRatio)
			{
				preset = DefaultScaleType.FillOutToFrame;
			}

			double scaleValue;
			switch (preset)
			{
				case DefaultScaleType.FillOutWithOriginalAspectRatio:
					scaleValue = PiPHelper.GetCalcScaleAndFitValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);
					break;
				case DefaultScaleType.OriginalSize:
					scaleValue = PiPHelper.GetCalcOriginalSizeValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);
					break;
				default:
					preset = DefaultScaleType.FillOutToFrame;
					scaleValue = PiPHelper.GetCalcFitToScreenValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);
					break;
			}

			fxScale.PresetTemplate = (int)preset;

			if (scaleValue > 0 && !DoubleUtilities.AreClose(scaleValue, fxScale.Horizontal))
			{
				fxScale.Horizontal = scaleValue;
			}
		}

		/// <summary>
		/// Resolve the default-scale preset that would currently be applied to <paramref name="sItem"/>
		/// for the given <paramref name="movieSetting"/>. Does NOT mutate the item.
		/// For a 1080x1920 movie, FillOutToFrame is replaced by FillOutWithOriginalAspectRatio;
		/// the caller decides pillar-box handling and scale-value computation.
		/// </summary>
		/// <param name="sItem">The clip item being evaluated.</param>
		/// <param name="movieSetting">The movie setting to consult (its Resolution drives the override).</param>
		/// <returns>The effective default-scale preset that applies to this clip in this setting.</returns>
		public static DefaultScaleType ResolveDefaultScale(this SourceItem sItem, IMovieSetting movieSetting)
		{
			DefaultScaleType preset = EditingSolution.GetEffectiveDefaultScale();

			// Portrait 1080x1920 output keeps the original aspect ratio instead of filling out to the frame.
			if (movieSetting != null && movieSetting.Resolution.Width == 1080 && movieSetting.Resolution.Height == 1920 && preset == DefaultScaleType.FillOutToFrame)
			{
				preset = DefaultScaleType.FillOutWithOriginalAspectRatio;
			}

			return preset;
		}

		/// <summary>
		/// Remove the one-click pillar-box filler effect (used for the "remove black bar" case).
		/// After removing the effect, the scale-and-fit value becomes valid again for this clip.
		/// </summary>
		/// <param name="sItem">The clip item.</param>
		/// <param name="movieSetting">The setting whose Resolution/AspectRatio define the target.</param>
		/// <returns>The scale-and-fit value for the clip after removing the filler effect, or -1 if no removal occurred (no filler effect present).</returns>
		public static double RemoveBlackBarFillerForScaleAndFit(this SourceItem sItem, IMovieSetting movieSetting)
		{
			if (sItem == null || movieSetting == null || !sItem.IsExistPillarBoxEffect)
			{
				return -1;
			}

			sItem.RemoveCustomEffect(EffectGuids.PillarBoxFiller);
			return PiPHelper.GetCalcScaleAndFitValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);
		}

		/// <summary>
		/// Compute the scale value for a specific preset (without mutating the item) for the given setting.
		/// </summary>
		/// <param name="sItem">The clip item.</param>
		/// <param name="preset">The preset to compute for.</param>
		/// <param name="movieSetting">The setting whose Resolution/AspectRatio drive the computation.</param>
		/// <returns>The computed scale value for the preset, or -1 if the item or the setting is null.</returns>
		public static double GetScalePresetValue(this SourceItem sItem, DefaultScaleType preset, IMovieSetting movieSetting)
		{
			if (sItem == null || movieSetting == null)
			{
				return -1;
			}

			switch (preset)
			{
				case DefaultScaleType.FillOutWithOriginalAspectRatio:
					return PiPHelper.GetCalcScaleAndFitValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);
				case DefaultScaleType.OriginalSize:
					return PiPHelper.GetCalcOriginalSizeValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);
				default:
					return PiPHelper.GetCalcFitToScreenValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);
			}
		}

		/// <summary>
		/// Re-compute the scale value for the item's currently STORED preset (FillOutWithOriginalAspectRatio /
		/// OriginalSize) for the given setting, and overwrite FXPropertyScale.Horizontal with the result.
		/// Items with any other preset are left unchanged. Mutates the item.
		/// </summary>
		/// <param name="sItem">The clip item.</param>
		/// <param name="movieSetting">The setting whose Resolution/AspectRatio drive the computation.</param>
		public static void ReapplyScaleTemplateBySetting(this SourceItem sItem, IMovieSetting movieSetting)
		{
			if (sItem == null || movieSetting == null || sItem.BasicEffects.Count <= 2)
			{
				return;
			}

			if (sItem.AssetType != AssetType.Image && sItem.AssetType != AssetType.Video)
			{
				return;
			}

			FXPropertyScale fxScale = sItem.BasicEffects[2].EffectProperty.Properties[0] as FXPropertyScale;
			if (fxScale == null)
			{
				return;
			}

			double scaleValue = -1;
			switch (fxScale.PresetTemplate)
			{
				case (int)DefaultScaleType.FillOutWithOriginalAspectRatio:
					scaleValue = PiPHelper.GetCalcScaleAndFitValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);
					break;
				case (int)DefaultScaleType.OriginalSize:
					scaleValue = PiPHelper.GetCalcOriginalSizeValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);
					break;
				default:
					// FillOutToFrame or anything unrecognized - leave as-is.
					return;
			}

			if (scaleValue > 0 && !DoubleUtilities.AreClose(scaleValue, fxScale.Horizontal))
			{
				fxScale.Horizontal = scaleValue;
			}
		}

		/// <summary>
		/// Prepare a clip for the "remove black bar" case: if the clip's PresetTemplate is
		/// FillOutWithOriginalAspectRatio, demote it to FillOutToFrame and apply the fit-to-screen scale value.
		/// Items without a media asset or scale effect, or with another preset, are unaffected.
		/// </summary>
		public static void PrepareForBlackBarRemoval(this SourceItem sItem, IMovieSetting movieSetting)
		{
			if (sItem == null || movieSetting == null || sItem.MediaAsset == null || sItem.BasicEffects.Count <= 2)
			{
				return;
			}

			FXPropertyScale fxScale = sItem.BasicEffects[2].EffectProperty.Properties[0] as FXPropertyScale;
			if (fxScale == null || fxScale.PresetTemplate != (int)DefaultScaleType.FillOutWithOriginalAspectRatio)
			{
				return;
			}

			// The user is removing the black bar, so demote this clip to FillOutToFrame.
			double scaleValue = PiPHelper.GetCalcFitToScreenValues(sItem, movieSetting.Resolution, movieSetting.AspectRatio);

			fxScale.PresetTemplate = (int)DefaultScaleType.FillOutToFrame;

			if (scaleValue > 0 && !DoubleUtilities.AreClose(scaleValue, fxScale.Horizontal))
			{
				fxScale.Horizontal = scaleValue;
			}
		}

		/// <summary>
		/// Stretch the duration of a specific item
		/// <param name="sourceItem">The SourceItem need be stretched</param>
		/// <param name="offset">The offset of stretch</param>
		/// <param name="type">The stretch type</param>
		/// </summary>
		public static void StretchDuration(this SourceItem sourceItem, long offset, StretchType type)
		{
			if (sourceItem == null)
			{
				return;
			}
			switch (type)
			{
				case StretchType.AfterwardOneSideWithShifting:
					sourceItem.Trim(false, offset, false, 0);
					break;
				case StretchType.BothSides:
					if (offset > 0 && sourceItem.Parent is Track)
					{
						VisualItem visualItem = (sourceItem.Parent as Track).GetNextItem(sourceItem);
						if (visualItem != null)
						{
							(visualItem.Parent as Track).Shift(visualItem.StartTime, offset);
							while (visualItem != null)
							{
								if (visualItem is SourceItem)
								{
									SourceItem proxyItem = (visualItem as SourceItem).LinkedItem;
									if (proxyItem != null && proxyItem.Parent is Track)
									{
										(proxyItem.Parent as Track).Shift(proxyItem.StartTime, offset);
										break;
									}
								}

								visualItem = (sourceItem.Parent as Track).GetNextItem(visualItem);
							}
						}
					}
					sourceItem.Trim(false, offset, false, 0);
					break;
				case StretchType.AfterwardOneSide:
					sourceItem.Trim(false, offset, false, 0);
					if (offset > 0 && sourceItem.Parent is Track)
					{
						(sourceItem.Parent as Track).Move((sourceItem.Parent as Track), sourceItem, 0, TrackOperateMode.OverwriteWithShifting);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Copy text item properties 
		/// <param name="targetText">the target text item.</param>
		/// <param name="sourceText">The source text item.</param>
		/// </summary>
		public static void CopyTextItemProperties(this TextItem targetText, TextItem sourceText)
		{
			targetText.Label = sourceText.Label;
			targetText.ClipMarkerManager = sourceText.ClipMarkerManager.Clone() as MarkerManager;
			targetText.TextEffectProperty.UndoHistory = sourceText.TextEffectProperty.UndoHistory;

			FXPropertyText targetTextProperties = null;
			foreach (FXProperty fxProperty in targetText.TextEffectProperty.Properties)
			{
				if (fxProperty is FXPropertyText)
				{
					targetTextProperties = (FXPropertyText)fxProperty;
					targetTextProperties.UndoHistory = targetText.TextEffectProperty.UndoHistory;
					break;
				}
			}

			FXPropertyText sourceTextProperties = null;
			foreach (FXProperty fxProperty in sourceText.TextEffectProperty.Properties)
			{
				if (fxProperty is FXPropertyText)
				{
					sourceTextProperties = (FXPropertyText)fxProperty;
					break;
				}
			}

			if (targetTextProperties != null && sourceTextProperties != null)
			{
				if (!targetTextProperties.IsMultiLine && sourceTextProperties.IsMultiLine)
				{
					targetTextProperties.Value = sourceTextProperties.Value.Replace("\r\n", string.Empty);
				}
				else
				{
					targetTextProperties.Value = sourceTextProperties.Value;
				}
				targetTextProperties.FontInfo = sourceTextProperties.FontInfo;
				targetTextProperties.Color = sourceTextProperties.Color;
				if (targetTextProperties.Alignment != TextAlignment.None && sourceTextProperties.Alignment != TextAlignment.None)
				{
					targetTextProperties.Alignment = sourceTextProperties.Alignment;
				}
				targetTextProperties.FillMode = sourceTextProperties.FillMode;
				targetTextProperties.Opacity = sourceTextProperties.Opacity;
				targetTextProperties.GradientColor = sourceTextProperties.GradientColor;
				targetTextProperties.GradientAngle = sourceTextProperties.GradientAngle;
				targetTextProperties.Texture = sourceTextProperties.Texture;
				targetTextProperties.ShadowFillMode = sourceTextProperties.ShadowFillMode;
				targetTextProperties.ShadowColor = sourceTextProperties.ShadowColor;
				targetTextProperties.ShadowGradientColor = sourceTextProperties.ShadowGradientColor;
				targetTextProperties.ShadowGradientAngle = sourceTextProperties.ShadowGradientAngle;
				targetTextProperties.ShadowAngle = sourceTextProperties.ShadowAngle;
				targetTextProperties.ShadowDistance = sourceTextProperties.ShadowDistance;
				targetTextProperties.ShadowOpacity = sourceTextProperties.ShadowOpacity;
				targetTextProperties.ShadowSmooth = sourceTextProperties.ShadowSmooth;
				targetTextProperties.OutlineFillMode = sourceTextProperties.OutlineFillMode;
				targetTextProperties.OutlineColor = sourceTextProperties.OutlineColor;
				targetTextProperties.OutlineGradientColor = sourceTextProperties.OutlineGradientColor;
				targetTextProperties.OutlineGradientAngle = sourceTextProperties.OutlineGradientAngle;
				targetTextProperties.OutlineOpacity = sourceTextProperties.OutlineOpacity;
				targetTextProperties.OutlineThickness = sourceTextProperties.OutlineThickness;
				targetTextProperties.OutlineTexture = sourceTextProperties.OutlineTexture;
			}
		}

		/// <summary>
		/// Copy only the style-related properties from source to target text.
		/// Includes: FontInfo, Color, Alignment, Fill, Opacity, Gradient, Texture, Shadow, Outline
		/// Excludes: Value (text content), position/scale which are item-level properties
		/// </summary>
		/// <param name="targetText">The target text item.</param>
		/// <param name="sourceText">The source text item.</param>
		public static void CopyTextStyleProperties(this TextItem targetText, TextItem sourceText)
		{
			FXPropertyText targetTextProperties = null;
			foreach (FXProperty fxProperty in targetText.TextEffectProperty.Properties)
			{
				if (fxProperty is FXPropertyText)
				{
					targetTextProperties = (FXPropertyText)fxProperty;
					break;
				}
			}

			FXPropertyText sourceTextProperties = null;
			foreach (FXProperty fxProperty in sourceText.TextEffectProperty.Properties)
			{
				if (fxProperty is FXPropertyText)
				{
					sourceTextProperties = (FXPropertyText)fxProperty;
					break;
				}
			}

			if (targetTextProperties != null && sourceTextProperties != null)
			{
				targetTextProperties.FontInfo = sourceTextProperties.FontInfo;
				targetTextProperties.Color = sourceTextProperties.Color;
				if (targetTextProperties.Alignment != TextAlignment.None && sourceTextProperties.Alignment != TextAlignment.None)
				{
					targetTextProperties.Alignment = sourceTextProperties.Alignment;
				}
				targetTextProperties.FillMode = sourceTextProperties.FillMode;
				targetTextProperties.Opacity = sourceTextProperties.Opacity;
				targetTextProperties.GradientColor = sourceTextProperties.GradientColor;
				targetTextProperties.GradientAngle = sourceTextProperties.GradientAngle;
				targetTextProperties.Texture = sourceTextProperties.Texture;
				targetTextProperties.ShadowFillMode = sourceTextProperties.ShadowFillMode;
				targetTextProperties.ShadowColor = sourceTextProperties.ShadowColor;
				targetTextProperties.ShadowGradientColor = sourceTextProperties.ShadowGradientColor;
				targetTextProperties.ShadowGradientAngle = sourceTextProperties.ShadowGradientAngle;
				targetTextProperties.ShadowAngle = sourceTextProperties.ShadowAngle;
				targetTextProperties.ShadowDistance = sourceTextProperties.ShadowDistance;
				targetTextProperties.ShadowOpacity = sourceTextProperties.ShadowOpacity;
				targetTextProperties.ShadowSmooth = sourceTextProperties.ShadowSmooth;
				targetTextProperties.OutlineFillMode = sourceTextProperties.OutlineFillMode;
				targetTextProperties.OutlineColor = sourceTextProperties.OutlineColor;
				targetTextProperties.OutlineGradientColor = sourceTextProperties.OutlineGradientColor;
				targetTextProperties.OutlineGradientAngle = sourceTextProperties.OutlineGradientAngle;
				targetTextProperties.OutlineOpacity = sourceTextProperties.OutlineOpacity;
				targetTextProperties.OutlineThickness = sourceTextProperties.OutlineThickness;
				targetTextProperties.OutlineTexture = sourceTextProperties.OutlineTexture;

				CopySubtitleBackgroundProperties(targetText, sourceText);
			}
		}

		private static void CopySubtitleBackgroundProperties(TextItem targetText, TextItem sourceText)
		{
			if (targetText.NeeGuid != EffectGuids.Subtitle || sourceText.NeeGuid != EffectGuids.Subtitle)
			{
				return;
			}

			FXPropertyBool targetBackgroundEnabled = FirstPropertyOfType<FXPropertyBool>(targetText.TextEffectProperty);
			FXPropertyBool sourceBackgroundEnabled = FirstPropertyOfType<FXPropertyBool>(sourceText.TextEffectProperty);
			if (targetBackgroundEnabled != null && sourceBackgroundEnabled != null)
			{
				targetBackgroundEnabled.Value = sourceBackgroundEnabled.Value;
			}

			FXPropertyColor targetBackgroundColor = FirstPropertyOfType<FXPropertyColor>(targetText.TextEffectProperty);
			FXPropertyColor sourceBackgroundColor = FirstPropertyOfType<FXPropertyColor>(sourceText.TextEffectProperty);
			if (targetBackgroundColor != null && sourceBackgroundColor != null)
			{
				targetBackgroundColor.Value = sourceBackgroundColor.Value;
			}

			FXPropertyLong targetBackgroundOpacity = FirstPropertyOfType<FXPropertyLong>(targetText.TextEffectProperty);
			FXPropertyLong sourceBackgroundOpacity = FirstPropertyOfType<FXPropertyLong>(sourceText.TextEffectProperty);
			if (targetBackgroundOpacity != null && sourceBackgroundOpacity != null)
			{
				targetBackgroundOpacity.Value = sourceBackgroundOpacity.Value;
			}
		}

		private static T FirstPropertyOfType<T>(PropertySet propertySet) where T : FXProperty
		{
			if (propertySet == null)
			{
				return null;
			}

			foreach (FXProperty fxProperty in propertySet.Properties)
			{
				T property = fxProperty as T;
				if (property != null)
				{
					return property;
				}
			}

			return null;
		}

		/// <summary>
		/// Check and fix the asset ID for AV file item.
		/// </summary>
		/// <param name="avItem">The AVFileItem to be checked and fixed.</param>
		/// <param name="timeline">The timeline.</param>
		/// <returns>If fix it successfully, return true, else return false.</returns>
		public static bool CheckItemAssetID(this AVFileItem avItem, Timeline timeline)
		{
			TrackOperateMode opeMode = timeline.MovieMode == Movie.Interface.MovieMode.AdvancedMode
									? TrackOperateMode.Overwrite : TrackOperateMode.InsertWithShifting;
			var track = avItem.Parent as Track;
			AssetId assetId;
			if (avItem.AssetID != null)
			{
				assetId = timeline.MyLibrary.GetSameMediaAsset(avItem.AssetID);
			}
			else
			{
				assetId = timeline.MyLibrary.GetMediaAsset(avItem.FullName);
			}

			if (assetId != null)
			{
				if (string.Compare(assetId.MediaAsset.FullName, avItem.FullName, true) != 0)
				{
					timeline.IsModified = true;
				}

				avItem.ResetAssetID(assetId);
				return true;
			}

			if (track != null)
			{
				track.Remove(avItem, opeMode, true);
			}
			NVTrace.TraceOutput("Load Audio/Video file {0} failed!", avItem.FullName);
			return false;
		}

		/// <summary>
		/// Check and fix the asset ID for image item.
		/// </summary>
		/// <param name="imageItem">The ImageItem to be checked and fixed.</param>
		/// <param name="timeline">The timeline.</param>
		/// <returns>If fix it successfully, return true, else return false.</returns>
		public static bool CheckItemAssetID(this ImageItem imageItem, Timeline timeline)
		{
			TrackOperateMode opeMode = timeline.MovieMode == Movie.Interface.MovieMode.AdvancedMode
									? TrackOperateMode.Overwrite : TrackOperateMode.InsertWithShifting;
			var track = imageItem.Parent as Track;
			AssetId assetId;
			if (imageItem.AssetID != null)
			{
				assetId = timeline.MyLibrary.GetSameMediaAsset(imageItem.AssetID);
			}
			else
			{
				assetId = timeline.MyLibrary.GetMediaAsset(imageItem.FullName);
			}
			if (assetId != null)
			{
				if (string.Compare(assetId.MediaAsset.FullName, imageItem.FullName, true) != 0)
				{
					timeline.IsModified = true;
				}
				imageItem.ResetAssetID(assetId);
				return true;
			}

			if (track != null)
			{
				track.Remove(imageItem, opeMode, true);
			}
			NVTrace.TraceOutput("Load image file {0} failed!", imageItem.FullName);
			return false;
		}

		/// <summary>
		/// Check and fix the asset ID for composite item.
		/// </summary>
		/// <param name="compositeItem">The CompositeItem to be checked and fixed.</param>
		/// <param name="timeline">The timeline.</param>
		/// <returns>If fix it successfully, return true, else return false.</returns>
		public static bool CheckItemAssetID(this CompositeItem compositeItem, Timeline timeline)
		{
			List<VisualItem> itemsToRemove = new List<VisualItem>();
			foreach (VisualItem item in compositeItem.NestedItems)
			{
				if (item is AVFileItem)
				{
					if (!CheckItemAssetID(item as AVFileItem, timeline))
					{
						itemsToRemove.Add(item);
					}
				}
				else if (item is ImageItem)
				{
					if (!CheckItemAssetID(item as ImageItem, timeline))
					{
						itemsToRemove.Add(item);
					}
				}
				else if (item is CompositeItem)
				{
					if (!CheckItemAssetID(item as CompositeItem, timeline))
					{
						itemsToRemove.Add(item);
					}
				}
				else if (item is PlaceholderItem)
				{
					if (!CheckItemAssetID(item as PlaceholderItem, timeline))
					{
						itemsToRemove.Add(item);
					}
				}
			}

			foreach (var itemToRemove in itemsToRemove)
			{
				compositeItem.Remove(itemToRemove);
			}

			return true;
		}

		/// <summary>
		/// Check and fix the asset ID for placeholder item.
		/// </summary>
		/// <param name="placeholderItem">The PlaceholderItem to be checked and fixed.</param>
		/// <param name="timeline">The timeline.</param>
		/// <returns>If fix it successfully, return true, else return false.</returns>
		public static bool CheckItemAssetID(this PlaceholderItem placeholderItem, Timeline timeline)
		{
			var opeMode = timeline.MovieMode == Movie.Interface.MovieMode.AdvancedMode
									? TrackOperateMode.Overwrite : TrackOperateMode.InsertWithShifting;
			var track = placeholderItem.Parent as Track;

			AssetId assetId = null;
			if (placeholderItem.AssetID != null)
			{
				assetId = timeline.MyLibrary.GetSameMediaAsset(placeholderItem.AssetID);
			}
			else
			{
				assetId = timeline.MyLibrary.GetMediaAsset(placeholderItem.FullName);
			}
			if (assetId != null)
			{
				if (string.Compare(assetId.MediaAsset.FullName, placeholderItem.FullName, true) != 0)
				{
					timeline.IsModified = true;
				}
				placeholderItem.ResetAssetID(assetId);
				return true;
			}

			if (placeholderItem.ProxyItem != null && placeholderItem.ProxyItem is CompositeItem)
			{
				return CheckItemAssetID(placeholderItem.ProxyItem as CompositeItem, timeline);
			}

			if (track != null)
			{
				track.Remove(placeholderItem, opeMode, true);
			}
			NVTrace.TraceOutput("Load placeholder file {0} failed!", placeholderItem.FullName);
			return false;
		}
	}
}
