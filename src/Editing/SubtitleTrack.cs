/*
 * Holds text items on a subtitle track and stores, for each item, a time range next to its frame
 * position. When the track's FrameRate changes, frames are recomputed from that range rather than
 * from positions rounded at the old rate. Adding an item captures its range and subscribes to its
 * changes, so later moves or trims recapture the range; removing an item detaches those handlers.
 * WireUpSubtitleItem also keeps each item's name in step with its text. BuildSrtEntries exports
 * the items as the entries SrtSubtitleParser.FormatSrt takes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.NVResources;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
	/// <summary>
	/// A subtitle track that holds TextItems rendered as a video overlay.
	/// </summary>
	public class SubtitleTrack : Track, IUndoableList<VisualItem>, IUndoableObject
	{
		/// <summary>
		/// Set while FrameRate realigns items, so the StartTime changes this causes are not
		/// captured back as new ranges.
		/// </summary>
		private bool _isUpdatingFrameRate;

		public override string Name
		{
			get
			{
				if (!string.IsNullOrEmpty(base.Name))
					return base.Name;
				return Strings.EditingSubtitle;
			}
			set
			{
				base.Name = value;
			}
		}

		public override TrackType Type
		{
			get
			{
				return TrackType.Subtitle;
			}
		}

		public override AssetType SupportedItemAssetTypes
		{
			get
			{
				return AssetType.Text;
			}
		}

		public override double FrameRate
		{
			get
			{
				return base.FrameRate;
			}
			set
			{
				double oldFrameRate = base.FrameRate;

				// A non-positive rate, or one practically equal to the current rate, changes
				// nothing.
				if (value <= 0 || DoubleUtilities.AreMoreClose(oldFrameRate, value))
					return;

				// Ranges must be captured under the old rate before base.FrameRate changes. Items
				// that already hold a range keep it, so a range survives repeated conversions
				// without drift.
				foreach (TextItem subtitle in Items.OfType<TextItem>())
				{
					if (!subtitle.HasSubtitleTimelineTime)
						subtitle.CaptureSubtitleTimelineTime(oldFrameRate);
				}

				_isUpdatingFrameRate = true;
				try
				{
					base.FrameRate = value;

					// Each item's start and length are recomputed from its stored range at the new
					// rate, with a minimum length of one frame.
					foreach (TextItem subtitle in Items.OfType<TextItem>())
						subtitle.AlignToSubtitleTimelineTime(value);
				}
				finally
				{
					_isUpdatingFrameRate = false;
				}
			}
		}

	public SubtitleTrack(string name) : base(name)
	{
		Items.CollectionChanged += Items_CollectionChanged;
	}

	internal SubtitleTrack(string name, DataNode parent) : base(name)
	{
		Parent = parent;
		Items.CollectionChanged += Items_CollectionChanged;
	}

	public bool HasSubtitles()
	{
		return Items.OfType<TextItem>().Any();
	}

	public List<SrtSubtitleEntry> BuildSrtEntries()
	{
		double frameRate = FrameRate;
		List<SrtSubtitleEntry> entries = new List<SrtSubtitleEntry>();

		// Items are sorted by frame start. Times come from the stored range when it is valid,
		// otherwise from frame positions at the current rate. The text is the value of the first
		// text property, or empty if there is none.
		foreach (TextItem item in Items.OfType<TextItem>().OrderBy(i => i.StartTime))
		{
			FXPropertyText textProp = item.TextEffectProperty.Properties.OfType<FXPropertyText>().FirstOrDefault();
			string text = textProp != null ? textProp.Value : string.Empty;

			entries.Add(new SrtSubtitleEntry
			{
				StartTime = TimeSpan.FromTicks(item.HasSubtitleTimelineTime
					? item.SubtitleStartTime
					: RefTime.FrameCountToDuration(item.StartTime, frameRate)),

				EndTime = TimeSpan.FromTicks(item.HasSubtitleTimelineTime
					? item.SubtitleEndTime
					: RefTime.FrameCountToDuration(item.StartTime + item.Duration, frameRate)),

				Text = text
			});
		}

		return entries;
	}

	/// <summary>
	/// TextItem clamps the range: a negative start becomes 0, and an end not after the start
	/// becomes one frame later. Setting the range does not move the item; it takes effect at the
	/// next FrameRate change unless a move or trim recaptures it first.
	/// </summary>
	public void SetSubtitleTimelineTime(TextItem item, long startTime, long endTime)
	{
		if (item == null)
			throw new ArgumentNullException("item");

		item.SetSubtitleTimelineTime(startTime, endTime);
	}

	private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		if (e.OldItems != null)
		{
			foreach (object oldItem in e.OldItems)
			{
				TextItem textItem = oldItem as TextItem;
				if (textItem != null)
				{
					textItem.PropertyChanged -= SubtitleItem_PropertyChanged;
					UnwireSubtitleItem(textItem);
				}
			}
		}

		if (e.NewItems == null)
			return;

		foreach (object newItem in e.NewItems)
		{
			TextItem textItem = newItem as TextItem;
			if (textItem != null)
			{
				// An item that already carries a range, such as a clone, keeps that range.
				if (!textItem.HasSubtitleTimelineTime)
					textItem.CaptureSubtitleTimelineTime(FrameRate);

				textItem.PropertyChanged += SubtitleItem_PropertyChanged;
				WireUpSubtitleItem(textItem);
			}
		}
	}

	private void SubtitleItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (_isUpdatingFrameRate)
			return;

		// These four properties determine the item's start and Duration, so a change to any of
		// them makes the stored range stale.
		if (e.PropertyName == "StartTime" ||
			e.PropertyName == "Duration" ||
			e.PropertyName == "LeftOffset" ||
			e.PropertyName == "RightOffset")
		{
			TextItem item = sender as TextItem;
			if (item != null)
				item.CaptureSubtitleTimelineTime(FrameRate);
		}
	}

	/// <summary>
	/// Wires the text effect (and its background colour) of a subtitle
	/// TextItem so that:
	/// 1. the object's own Name shows one single line of its text;
	/// 2. the text background opacity is reset to 100 whenever its colour
	///    changes, except during undo/redo.
	/// </summary>
	private static void WireUpSubtitleItem(TextItem item)
	{
		FXPropertyText textProperty = item.TextEffectProperty.Properties.OfType<FXPropertyText>().FirstOrDefault();

		if (textProperty != null)
		{
			item.CustomName = ToSingleLineLabel(textProperty.Value);

			// The handler is stored on the item so that UnwireSubtitleItem can detach this same
			// delegate instance.
			item.SubtitleTextPropertyChangedHandler = (s, e) =>
			{
				if (e.PropertyName == "Value")
					item.CustomName = ToSingleLineLabel(textProperty.Value);
			};

			textProperty.PropertyChanged += item.SubtitleTextPropertyChangedHandler;
		}

		// The opacity rule applies only to items using the subtitle effect. It uses the first
		// colour property and the first long property in the set.
		if (item.NeeGuid == AssetsManager.EffectGuids.Subtitle)
		{
			FXPropertyColor backgroundColorProperty = item.TextEffectProperty.Properties.OfType<FXPropertyColor>().FirstOrDefault();
			FXPropertyLong backgroundOpacityProperty = item.TextEffectProperty.Properties.OfType<FXPropertyLong>().FirstOrDefault();

			if (backgroundColorProperty != null && backgroundOpacityProperty != null)
			{
				item.SubtitleBackgroundColorChangedHandler = (s, e) =>
				{
					if (e.PropertyName == "Value")
					{
						// During undo or redo the opacity is left alone, so the recorded value is
						// restored rather than overwritten.
						if (item.UndoHistory == null || !item.UndoHistory.IsInUndoRedo)
							backgroundOpacityProperty.Value = 100;
					}
				};

				backgroundColorProperty.PropertyChanged += item.SubtitleBackgroundColorChangedHandler;
			}
		}
	}

	private static void UnwireSubtitleItem(TextItem item)
	{
		if (item.SubtitleTextPropertyChangedHandler != null)
		{
			FXPropertyText textProperty = item.TextEffectProperty.Properties.OfType<FXPropertyText>().FirstOrDefault();
			if (textProperty != null)
				textProperty.PropertyChanged -= item.SubtitleTextPropertyChangedHandler;

			item.SubtitleTextPropertyChangedHandler = null;
		}

		if (item.SubtitleBackgroundColorChangedHandler != null)
		{
			FXPropertyColor backgroundColorProperty = item.TextEffectProperty.Properties.OfType<FXPropertyColor>().FirstOrDefault();
			if (backgroundColorProperty != null)
				backgroundColorProperty.PropertyChanged -= item.SubtitleBackgroundColorChangedHandler;

			item.SubtitleBackgroundColorChangedHandler = null;
		}
	}

	private static string ToSingleLineLabel(string text)
	{
		if (string.IsNullOrEmpty(text))
			return text;

		// A CRLF pair is replaced first so that it yields one space, not two.
		return text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();
	}
	}
}
