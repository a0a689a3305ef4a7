/*
 * Holds a frame property whose value is an image file path, with an optional index into a list of
 * ready-made images for image matte and film look effects. While the index is valid, Value is
 * worked out through FrameValueProvider from the effect guid, the index and whether the timeline
 * is SD, so the path follows the project resolution; otherwise the stored path is used. Items,
 * IsSD and NeeGuid are resolved lazily from the owning effect or transition item and cached. Load,
 * deserialize and sync all write the resolved Value to nee, and for motion tracker effects the
 * tracking file's contents also travel with the serialized project.
 */
namespace SelleVan.Editing
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using SelleVan.Common;
    using SelleVan.Editing.Serialization;
    using SelleVan.Utilities.UndoRedo;
    using NFX;

    public sealed class FXPropertyFrame : FXProperty
    {
        /// <summary>
        /// Last path set or computed; the getter overwrites it whenever _valueIndex selects an
        /// item.
        /// </summary>
        private string _value;

        private System.Guid _neeGuid = System.Guid.Empty;

        /// <summary>
        /// -1 means no list entry is selected, and Value falls back to _value.
        /// </summary>
        private int _valueIndex = -1;

        private IList<string> _items;

        /// <summary>
        /// Null until a timeline resolution has been read; see IsSD.
        /// </summary>
        private bool? _isSD;

        /// <summary>
        /// Gets or sets designated Bitmap file path
        /// </summary>
        public string Value
        {
            get
            {
                // Check valid index value
                if (_valueIndex > -1 && _valueIndex < Items.Count)
                {
                    // Example: index 2 on a 720-wide timeline, with no portrait list in use,
                    // returns the SD bitmap at position 2. The result is cached in _value, so it
                    // survives if the index later falls out of range.
                    _value = FrameValueProvider.GetBitmap(this.NeeGuid, _valueIndex, IsSD);
                }


                return _value;
            }

            set
            {
                if (_value != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Value", _value, value);
                    _value = value;

                    NotifyPropertyChanged("Value");
                }
            }
        }

        public int ValueIndex
        {
            get
            {
                return _valueIndex;
            }
            set
            {
                // Only indices below Items.Count are taken. Negative ones also pass this test, so
                // -1 can be set to drop back to the stored path. Items must be non-null here.
                if (_valueIndex != value && value < Items.Count)
                {
                    ObjectUndoUnit.SetProperty(this, "ValueIndex", _valueIndex, value);
                    _valueIndex = value;

                    NotifyPropertyChanged("ValueIndex");
                    // Value depends on the index, so listeners of Value are told as well.
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public IList<string> Items
        {
            get
            {
                // Loaded only for image matte and film look effects; for other items _items stays
                // null, and the lookup runs again on the next access.
                if (_items == null && PropertySet != null)
                {
                    EffectItem item = PropertySet.EffectItem as EffectItem;
                    if (item != null)
                    {
                        if (AssetsManager.EffectGuids.IsImageMatteEffect(item.NeeGuid) || AssetsManager.EffectGuids.IsFilmLook(NeeGuid))
                        {
                            _items = new List<string>(FrameValueProvider.GetThumbnail(this.NeeGuid));
                        }
                    }
                }

                return _items;
            }
        }

        public string DefaultValue { get; internal set; }

        public override bool IsModified
        {
            get
            {
                return base.IsModified || DefaultValue != Value;
            }
        }

        private bool IsSD
        {
            get
            {
                if (!_isSD.HasValue && PropertySet != null)
                {
                    EffectItem item = PropertySet.EffectItem as EffectItem;
                    if (item != null)
                    {
                        if (AssetsManager.EffectGuids.IsImageMatteEffect(item.NeeGuid) || AssetsManager.EffectGuids.IsFilmLook(item.NeeGuid))
                        {
                            Timeline timeline = item.FindParent<Timeline>();
                            if (timeline != null)
                            {
                                // A width above 720 counts as HD: 720 gives SD, 1280 gives HD.
                                _isSD = (timeline.MySetting.Resolution.Width > 720) ? false : true;
                            }
                        }
                    }
                }

                // When no timeline or matching effect is found, the answer is false but is not
                // cached, so a later call can still resolve it.
                if (!_isSD.HasValue)
                {
                    return false;
                }

                return _isSD.Value;
            }
        }

        private Guid NeeGuid
        {
            get
            {
                // Guid.Empty means not yet found. If the owner is neither an effect item nor a
                // transition item it stays empty, and FrameValueProvider then routes to the
                // texture list.
                if (_neeGuid == Guid.Empty && PropertySet != null)
                {
                    if (PropertySet.EffectItem is EffectItem)
                    {
                        EffectItem item = PropertySet.EffectItem as EffectItem;
                        if (item != null)
                        {
                            _neeGuid = item.NeeGuid;
                        }
                    }
                    else if (PropertySet.EffectItem is TransitionItem)
                    {
                        TransitionItem item = PropertySet.EffectItem as TransitionItem;
                        if (item != null)
                        {
                            _neeGuid = item.NeeGuid;
                        }
                    }
                }

                return _neeGuid;
            }
        }

        public FXPropertyFrame()
        {
            _type = FXPropertyType.Frame;
        }

        internal FXPropertyFrame(FXProperty fx)
            : base(fx)
        {
            FXPropertyFrame p = fx as FXPropertyFrame;
            _type = FXPropertyType.Frame;
            _name = p.Name;
            _neeIndex = p.NeeIndex;
            _interplateMethod = p.InterpolateMethod;
            // Reading p.Value and p.Items may trigger the source's lazy lookups, and the clone
            // shares the source's Items list object rather than copying it.
            _value = p.Value;
            _valueIndex = p.ValueIndex;
            DefaultValue = p.DefaultValue;
            _items = p.Items;
            _isSD = p.IsSD;
        }

        /// <summary>
        /// loaded from nee
        /// </summary>
        internal override void LoadFromNee()
        {
            NFX.IFXPropertyFrame p = (NFX.IFXPropertyFrame)_fxProperty;
            _value = p.FilePath;
            DefaultValue = _value;

            // For list-based effects, the nee path is mapped back to a list index, so Value is
            // recomputed for the current resolution and then written to nee.
            if (AssetsManager.EffectGuids.IsImageMatteEffect(NeeGuid) || AssetsManager.EffectGuids.IsFilmLook(NeeGuid))
            {
                _valueIndex = FrameValueProvider.GetIndexByPath(NeeGuid, DefaultValue);
                SyncToNee();
            }
            else if (AssetsManager.EffectGuids.MaskCrossfadeEffect == NeeGuid)
            {
                //For apply current image in Mask-Crossfade.
                object val;
                // Mask crossfade takes the image stored on the effect asset, keyed by nee index,
                // as both the current value and the default.
                if (this.PropertySet.EffectItem.EffectAsset.PropertySet.TryGetValue((int)_neeIndex, out val))
                {
                    //Get property Value from AssetProperty
                    _value = (string)val;
                    DefaultValue = _value;
                    SyncToNee();
                }
            }
        }

        /// <summary>
        /// Sync property to nee
        /// </summary>
        internal override void SyncToNee()
        {
            if (_neeIndex < 0 || _fxPropertySet == null)
            {
                throw new ArgumentException();
            }

            NFX.IFXPropertyFrame p = (NFX.IFXPropertyFrame)_fxProperty;
            // Uses the Value getter, not _value, so nee receives the index-selected path for the
            // current resolution.
            p.FilePath = Value;
            p.InterpolateMethodType = base.ConvertToNee(_interplateMethod);
            _fxPropertySet.SetProperty(_neeIndex, (NFX.IFXProperty)p);
        }

        /// <summary>
        /// Performs the same write as SyncToNee, but is public, so it can be called from outside
        /// the assembly.
        /// </summary>
        public void WriteToNee()
        {
            if (_neeIndex < 0 || _fxPropertySet == null)
            {
                throw new ArgumentException();
            }

            NFX.IFXPropertyFrame p = (NFX.IFXPropertyFrame)_fxProperty;
            p.FilePath = Value;
            p.InterpolateMethodType = base.ConvertToNee(_interplateMethod);
            _fxPropertySet.SetProperty(_neeIndex, (NFX.IFXProperty)p);
        }

        internal override void SyncValueFrom(FXProperty property)
        {
            FXPropertyFrame fxp = (FXPropertyFrame)property;
            this.InterpolateMethod = fxp.InterpolateMethod;
            // The index goes first; while it is valid, the getter returns the list entry
            // regardless of the path copied next.
            this.ValueIndex = fxp.ValueIndex;
            this.Value = fxp.Value;
        }

        /// <summary>
        /// clone
        /// </summary>
        public override object Clone()
        {
            return new FXPropertyFrame(this);
        }

        internal override void Serialize(Serialization.FXProperty property)
        {
            base.Serialize(property);

            Serialization.FXPropertyFrame fx = property as Serialization.FXPropertyFrame;
            if( fx != null )
            {
                // The resolved path is stored, so a list selection is saved as the file path for
                // the resolution current at save time.
                fx.Value = Value;

                //for MotionTracker 
                if (NeeGuid == AssetsManager.EffectGuids.VideoMotionTracker)
                {//save contents of the file into project
                    // The tracking file is read whole and stored compressed in MTContent. Any
                    // failure is logged, and the project is still saved with the path alone.
                    try
                    {
                        FileInfo fi = new FileInfo(Value);
                        long length = fi.Length;
                        //open file
                        FileStream fsr = new FileStream(Value, FileMode.OpenOrCreate);
                        //create byte array
                        byte[] bytes = new byte[length];
                        //read stream from MT file
                        fsr.Read(bytes, 0, (int)length);
                        fsr.Close();
                        fx.MTContent = Compression.CompressBytes(bytes);
                    }
                    catch (Exception exception)
                    {
                        NVTrace.ExceptionOutput(exception);
                    }
                }			
            }
        }

        internal override void Deserialize(Serialization.FXProperty property)
        {
            base.Deserialize(property);

            Serialization.FXPropertyFrame fx = property as Serialization.FXPropertyFrame;
            if (fx != null)
            {
                // Set on the field directly, so restoring adds no undo step and raises no notice.
                _value = fx.Value;

                if (AssetsManager.EffectGuids.IsImageMatteEffect(NeeGuid) || AssetsManager.EffectGuids.IsFilmLook(NeeGuid))
                {
                    // GetValidPath moves a path saved under another config folder onto the current
                    // one before it is matched to an index.
                    _valueIndex = FrameValueProvider.GetIndexByPath(NeeGuid, FrameValueProvider.GetValidPath(NeeGuid, _value));
                    SyncToNee();
                }
                else if (AssetsManager.EffectGuids.MaskCrossfadeEffect == NeeGuid)
                {
                    //For apply current image in Mask-Crossfade.
                    object val;
                    if (this.PropertySet.EffectItem.EffectAsset.PropertySet.TryGetValue((int)_neeIndex, out val))
                    {
                        //Get property Value from AssetProperty
                        _value = (string)val;
                        DefaultValue = _value;

                        SyncToNee();
                    }
                }
				
                else if (NeeGuid == AssetsManager.EffectGuids.VideoMotionTracker)
                {   //deserialize motion tracking sthuff
                    // The tracking file is recreated only when the saved path no longer exists and
                    // content was saved. The temp manager may hand back a different path, which
                    // then replaces _value.
                    if (!File.Exists(_value) && !string.IsNullOrEmpty(fx.MTContent))
                    {
                        try
                        {
                            string newFullPath = SingletonObject<MTProjectManager>.Instance.GetNewPathFromTempFolder(_value);
                            if (!newFullPath.Equals(_value))//if temp file name changed
                            {
                                _value = newFullPath;//modify path to file location
                            }
                            //open file to write contents to
                            using (FileStream fs = new FileStream(newFullPath, FileMode.Create))
                            {
                                //make byte array for file content
                                byte[] bytes = Compression.DecompressStringToBytes(fx.MTContent);
                                fs.Write(bytes, 0, bytes.Length);
                                fs.Flush();
                                fs.Close();
                            }
                        }
                        catch (Exception exception)
                        {
                            NVTrace.ExceptionOutput(exception);
                        }
                    }
                    // Runs even when the file could not be written, so nee always gets the current
                    // path for motion tracker effects.
                    SyncToNee();
                }

            }
        }
    }
}
