/*
 * Holds a marker's type and position. Position changes are recorded in an undo history that is
 * held weakly, and the marker converts to and from a serialization record.
 */
using SelleVan.Editing.Serialization;
using SelleVan.Utilities;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
	/// <summary>
	/// Describes a marker which can be placed either on a clip or the whole project
	/// </summary>
	public class ClipMarker : DataModel, IUndoableObject
	{
		///<summary>
		/// Default constructor
		///</summary>
		public ClipMarker(ClipMarkerType type, double position)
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
				// A value within AreClose of the current one is ignored: no undo unit is recorded
				// and no change is notified.
				if (!DoubleUtilities.AreClose(_position, value))
				{
					// The old value is recorded before the field changes.
					ObjectUndoUnit.SetProperty(this, "Position", _position, value);
					_position = value;
					NotifyPropertyChanged("Position");
				}
			}
		}

		public ClipMarkerType MarkerType
		{
			get
			{
				return _type;
			}
		}

		/// <summary>
		/// Offset is neither serialized nor undoable.
		/// </summary>
		internal long Offset
		{
			get
			{
				return _offset;
			}

			set
			{
				_offset = value;
			}
		}
		#region IUndoableObject
		public History UndoHistory
		{
			get
			{
				if (_undoHistory == null || !_undoHistory.IsAlive)
				{
					return null;
				}

				return _undoHistory.Target as History;
			}

			set
			{
				_undoHistory = new System.WeakReference(value);
			}
		}
		#endregion

		internal Serialization.ClipMarker Serialize()
		{
			// Only type and position are copied; Offset and the undo history are not.
			var clipMarker = new Serialization.ClipMarker();
			clipMarker.MarkerType = _type;
			clipMarker.Position = _position;
			return clipMarker;
		}

		internal void Deserialize(Serialization.ClipMarker clipMarker)
		{
			// Writes the fields directly, so no undo unit is recorded and no change is notified.
			_type = clipMarker.MarkerType;
			_position = clipMarker.Position;
		}

		ClipMarkerType _type;
		double _position;
		long _offset;
		System.WeakReference _undoHistory;
	}
}
