/*
 * Base for media items whose timeline length is the native media length stretched by a zoom ratio.
 * Setting ZoomRatio first records an undo unit and recomputes TotalFrameDuration. Outside
 * undo/redo replay it also pushes the ratio to every effect, rescales both trim offsets from their
 * unzoomed values, refreshes effect durations and rescales clip markers by the relative change. It
 * then raises the ZoomRatio, Duration and zoom duration notifications. Name falls back to the
 * asset's name, and PatchOffset pulls an offset equal to the native length back by one frame.
 * Subclasses raise the two zoom events through the protected Notify helpers.
 */
using System;

using SelleVan.Assets.Interface;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    public abstract class AVFileItem : MediaItem, IStretchableItem
    {
        public event EventHandler<ZoomRatioChangedEventArgs> ZoomRatioChanged;

        public event EventHandler<ZoomRatioChangedEventArgs> ZoomRatioPreviewChanged;

        public override double ZoomRatio
        {
            get
            {
                return base.ZoomRatio;
            }
            internal set
            {
                // The procedure runs when the value changes; outside loading it also runs for an
                // unchanged value, which re-applies it to effects, offsets and markers.
                if (_zoomRatio != value || EditingSolution.CurrentStatus != Interface.EditingStatus.IsInLoading)
                {
                    // Stays true for the whole procedure and is cleared only after all
                    // notifications below have been raised.
                    _isZoomRatioChanging = true;

                    // The undo unit is recorded with the old value before the field is
                    // overwritten.
                    ObjectUndoUnit.SetProperty(this, "ZoomRatio",_zoomRatio, value);

                    // Kept so the marker rescale below can use the relative factor; for example,
                    // going from 2.0 to 1.0 scales markers by 0.5.
                    double oldZoomRatio = _zoomRatio;

                    _zoomRatio = value;
                    // The cast truncates; for example, 301 native frames at ratio 1.5 give 451.5,
                    // which becomes 451.
                    this.TotalFrameDuration = (long)(NativeMediaDuration * _zoomRatio);

                    // The dependent updates are skipped while the history is replaying an undo or
                    // redo, and whenever the item has no history.
                    if (this.UndoHistory != null && !this.UndoHistory.IsInUndoRedo)
                    {
                        foreach (EffectItem effectItem in this.BasicEffects)
                        {
                            effectItem.ZoomRatio = value;
                        }

                        foreach (EffectItem effectItem in this.CustomEffects)
                        {
                            effectItem.ZoomRatio = value;
                        }
                       
                        // Offsets are always rebuilt from the stored 1X offset, not from the
                        // current zoomed one, and are rounded up; for example, 7 frames at ratio
                        // 1.5 give 10.5, which becomes 11.
                        long left = (long)Math.Ceiling((double)this._leftOffset1X * _zoomRatio);
                        // The property setter is used only when the scaled value actually differs
                        // from the current offset.
                        if (this._leftOffset != left)
                        {                           
                            this.LeftOffset = left;
                        }

                        long right = (long)Math.Ceiling((double)this._rightOffset1X * _zoomRatio);
                        if (this._rightOffset != right)
                        {
                            this.RightOffset = right;
                        }

                        // Runs after both offsets are final, because the effect durations depend
                        // on the trimmed length.
                        UpdateEffectsDuration();

                        // Marker positions are scaled by the ratio of new to old zoom, not by the
                        // absolute zoom.
                        this.ZoomClipMarkers(value / oldZoomRatio);
                    }

                    // end of a zoom ratio change procedure
                    NotifyPropertyChanged("ZoomRatio");
                    // These notifications fire even during undo/redo, so listeners always see the
                    // new duration.
                    NotifyPropertyChanged("Duration");
                    NotifyDurationChanged(DurationChangedAction.Zoom);
                    
                    _isZoomRatioChanging = false;


                }
            }
        }

        /// <summary>
        /// An empty stored name shows the media asset's name. The setter still stores only what is
        /// assigned, so an empty value keeps the fallback.
        /// </summary>
        public override string Name
        {
            get 
            {
                if (String.IsNullOrEmpty(base.Name) && this.MediaAsset != null)
                {
                    return this.MediaAsset.Name;
                }
                else
                {
                    return base.Name;
                }
               
            }
            set 
            {
                base.Name = value;
            }
        }

        protected AVFileItem()
            : base()
        {        
        }


        protected AVFileItem(AVFileItem avFileItem) : base(avFileItem)
        {
            
        }

        protected AVFileItem(AssetId assetID, long startTime, long duration, double frameRate)
            : base(assetID, startTime, duration, frameRate)
        {

        }

        /// <summary>
        /// An offset that equals the whole native length is reduced by one frame; for example, 300
        /// becomes 299 when NativeMediaDuration is 300. Any other value is left untouched.
        /// </summary>
        protected override void PatchOffset(ref long offset, double frameRate)
        {
            if (NativeMediaDuration == offset)
            {
                offset = offset - 1;
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so the null check and the call use the same
        /// delegate.
        /// </summary>
        protected void NotifyZoomRatioChanged(ZoomRatioChangedEventArgs args)
        {
            EventHandler<ZoomRatioChangedEventArgs> handler = ZoomRatioChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected void NotifyZoomRatioPreviewChanged(ZoomRatioChangedEventArgs args)
        {
            EventHandler<ZoomRatioChangedEventArgs> handler = ZoomRatioPreviewChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #region IStretchableItem Members

        /// <summary>
        /// The explicit interface member returns the same value as the public ZoomRatio property.
        /// </summary>
        double IStretchableItem.ZoomRatio
        {
            get { return this.ZoomRatio; }
        }

        #endregion
    }
}
