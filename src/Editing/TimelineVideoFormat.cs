/*
 * Holds a timeline's video output settings as a plain value: pixel size, TV format, aspect ratio
 * and custom frame rate, with field-by-field equality.
 */
using System;
using System.Drawing;

using SelleVan.Common;
using SelleVan.AssetsManager;

namespace SelleVan.Editing
{
	public struct TimelineVideoFormat
	{
		public int Width;
		public int Height;
		public TVFormat TVFormat;
		public AspectRatio AspectRatio;
		public double CustomFps;
		public Size CustomAspectRatio;
		
		public override bool Equals(object obj)
		{
			if (!(obj is TimelineVideoFormat))
			{
				return false;
			}
			return this.Equals((TimelineVideoFormat)obj);
		}

		/// <summary>
		/// Compares width, height, aspect ratio, TV format and CustomFps in that order and stops at
		/// the first difference. CustomAspectRatio is not compared. CustomFps goes through
		/// Double.Equals, so two NaN values count as equal.
		/// </summary>
		public bool Equals(TimelineVideoFormat obj)
		{
			if (this.Width != obj.Width)
			{
				return false;
			}
			if (this.Height != obj.Height)
			{
				return false;
			}
			if (this.AspectRatio != obj.AspectRatio)
			{
				return false;
			}
			if (this.TVFormat != obj.TVFormat)
			{
				return false;
			}
			if (!object.Equals(this.CustomFps, obj.CustomFps))
			{
				return false;
			}
			return true;
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = this.Width;
				hash = hash * 31 + this.Height;
				hash = hash * 31 + this.AspectRatio.GetHashCode();
				hash = hash * 31 + this.TVFormat.GetHashCode();
				hash = hash * 31 + this.CustomFps.GetHashCode();
				return hash;
			}
		}
	}
}
