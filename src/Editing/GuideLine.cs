/*
 * A guide line on the editing timeline, with a fixed type and a movable position. It raises change
 * notification for the position and converts to and from a serialization record.
 */
using System;

using SelleVan.Common;

namespace SelleVan.Editing
{
	public class GuideLine : DataModel
	{
		private GuideLineType _type;

		private double _position;

		public GuideLine(GuideLineType type, double position)
		{
			_type = type;
			_position = position;
		}

		public double Position
		{
			get
			{
				return _position;
			}
			set
			{
				// The notification is raised only on a real change, so assigning the current value
				// is silent.
				if (_position != value)
				{
					_position = value;
					NotifyPropertyChanged("Position");
				}
			}
		}

		public GuideLineType Type
		{
			get
			{
				return _type;
			}
		}

		internal SelleVan.Editing.Serialization.GuideLine Serialize()
		{
			return new SelleVan.Editing.Serialization.GuideLine()
			{
				Type = _type,
				Position = _position
			};
		}

		/// <summary>
		/// Both fields are overwritten straight from the record with no Position change
		/// notification raised.
		/// </summary>
		internal void Deserialize(SelleVan.Editing.Serialization.GuideLine guideline)
		{
			_type = guideline.Type;
			_position = guideline.Position;
		}
	}
}
