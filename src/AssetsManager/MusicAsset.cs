/*
 * Models an audio file asset. It tracks the chosen audio stream, the format and the duration, and
 * raises property-change notifications from most setters. It also builds favorite and XML records
 * from its fields. Every instance shows the same static default thumbnail, which the constructors
 * and the skin-changed handler switch between dark and light images according to the editor's
 * dark-mode setting. The copy constructor rebuilds the sub-clips and the inner clip so that they
 * belong to the new asset.
 */
using System;
using System.Collections.ObjectModel;

using SelleVan.AssetsManager.Serialization;
using SelleVan.Assets.Interface;
using System.Windows;
using SelleVan.Common;
using System.Drawing;
using SelleVan.Editing;

namespace SelleVan.AssetsManager
{
    public class MusicAsset : AVFile, IFavorite
    {
        /// <summary>
        /// Gets or sets the current audio stream index.
        /// </summary>
        public int AudioStreamIndex
        {
            get
            {
                return this._audioStreamIndex;
            }

            internal set
            {
                // Notifies only on an actual change, so setting the same index again raises
                // nothing.
                if (this._audioStreamIndex != value)
                {
                    this._audioStreamIndex = value;
                    NotifyPropertyChanged("AudioStreamIndex");
                }
            }
        }

        public AudioFormat AudioFormat
        {
            get 
            {
                // The field starts with an instance, so this branch runs only after null was
                // stored through the setter or copied from another asset; the getter itself never
                // returns null.
                if (this._audioFormat == null)
                {
                    this._audioFormat = new AudioFormat();
                }

                return this._audioFormat;
            }

            internal set
            {
                this._audioFormat = value;
                NotifyPropertyChanged("AudioFormat");
            }
        }
        private AudioFormat _audioFormat = new AudioFormat();

        public bool CanUse
        {
            get
            {
                return _canUse;
            }
            set
            {
                this._canUse = value;
                NotifyPropertyChanged("CanUse");
            }
        }

        /// <summary>
        /// Starts true, so a new music asset is usable until something sets it false.
        /// </summary>
        private bool _canUse = true;

        private long _audioStreamDuration;

        /// <summary>
        /// Gets or sets the duration of the audio stream.
        /// </summary>
        public long AudioStreamDuration
        {
            get
            {
                return _audioStreamDuration;
            }
            set
            {
                this._audioStreamDuration = value;
                // Keeps the base Duration equal to the stream duration, so code reading either
                // property sees the same value.
                base.Duration = value;
            }
        }

        public override long MediaDuration
        {
            get { return AudioStreamDuration; }
        }


        private int _audioStreamIndex = -1;

        /// <summary>
        /// Static, so one frame source is shared by every music asset, and each constructor call
        /// replaces it for all of them.
        /// </summary>
        public static FrameSource DefaultMusicThumbnail;

        public override FrameSource ThumbnailSource
        {
            get
            {
                // Returns the shared default; a value given to the setter is stored on the base
                // property but is not returned here.
                return DefaultMusicThumbnail;
            }
            internal set
            {
                base.ThumbnailSource = value;
            }
        }

        public string Artist { get; set; }

        public string Genre { get; set; }

        public string Year { get; set; }

        /// <summary>
        /// Initializes a new instance of the MusicAsset class.
        /// </summary>
        /// <param name="fileName">
        /// The fileName specified.
        /// </param>
        public MusicAsset(string fileName)
            : base(MediaTypes.Music, fileName)
        {
            // Subscribes to skin changes and loads the thumbnail that matches the current
            // dark-mode setting.
            EditingSolution.GetEvent<SkinChangedEvent>().Subscribe(HandleSkinChanged);
            UpdateDefaultThumbnail(EditingSolution.Configuration.Editing.IsDarkMode);
        }

        /// <summary>
        /// Initializes a new instance of the MusicAsset class using the specified music asset.
        /// </summary>
        /// <param name="musicAsset">
        /// The specified music asset.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// musicAsset is a null reference(Nothing in visual Basic).
        /// </exception>
        public MusicAsset(MusicAsset musicAsset)
            : base(musicAsset)
        {
            if (musicAsset == null)
            {
                throw new System.ArgumentNullException("musicAsset");
            }
            this._audioFormat = musicAsset._audioFormat;
            this._audioStreamIndex = musicAsset._audioStreamIndex;

            this._audioStreamDuration = musicAsset._audioStreamDuration;

            this.Genre = musicAsset.Genre;
            this.Artist = musicAsset.Artist;
            this.Year = musicAsset.Year;
            // Goes through the property, so CanUse raises a change notification during
            // construction.
            this.CanUse = musicAsset.CanUse;

            foreach (SubClip clip in musicAsset._subClips)
            {
                // Each sub-clip is rebuilt with this asset as its owner, so the copy's clips don't
                // point back to the source asset.
                SubClip newClip = new SubClip(this, clip);
                this._subClips.Add(newClip);
            }

            // Wraps this instance's own list, so the read-only view does not keep showing the
            // source's collection.
            this._readonlySubClips = new ReadOnlyObservableCollection<SubClip>(this._subClips);

            if (musicAsset._innerClip != null)
            {
                this._innerClip = new SubClip(this, musicAsset._innerClip);
            }
            EditingSolution.GetEvent<SkinChangedEvent>().Subscribe(HandleSkinChanged);
            UpdateDefaultThumbnail(EditingSolution.Configuration.Editing.IsDarkMode);
        }

        public override FavoriteData GetDataForSave()
        {
            FavoriteData favoriteData = new FavoriteData();
            favoriteData.Type = FavoriteType.Audio;

            // Marks come from the inner clip when there is one; otherwise the favorite spans the
            // whole file, from 0 to Duration.
            if (this._innerClip != null)
            {
                favoriteData.MarkIn = this._innerClip.MarkIn;
                favoriteData.MarkOut = this._innerClip.MarkOut;
            }
            else
            {
                favoriteData.MarkIn = 0;
                favoriteData.MarkOut = this.Duration;
            }

            favoriteData.IsSubClip = false;

            favoriteData.ID = this.FullName;

            return favoriteData;
        }

        /// <summary>
        /// Creates a new Asset that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new SelleVan.AssetsManager.Asset that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            return new MusicAsset(this);
        }

        internal override void CloneFromXMLFile(MediaFile xmlFile)
        {
            base.CloneFromXMLFile(xmlFile);

            // Only an AudioFile record supplies Artist and Genre; for any other MediaFile those
            // keep their current values. Year is never read from XML.
            Serialization.AudioFile xmlAudio = xmlFile as Serialization.AudioFile;
            if (xmlAudio != null)
            {
                this.Artist = xmlAudio.Artist;
                this.Genre = xmlAudio.Genre;
            }
        }

        internal override MediaFile CloneToXMLFile()
        {
            Serialization.AudioFile xmlAudio = new Serialization.AudioFile();

            // The base fills the shared media fields into this AudioFile before the audio-specific
            // fields are added.
            base.CloneToXMLFile(xmlAudio);

            xmlAudio.Artist = this.Artist;
            xmlAudio.Genre = this.Genre;

            return xmlAudio;
        }

        private void HandleSkinChanged(SkinChangedEventArgs args)
        {
            // The dark flag is static, so once one asset has rebuilt the thumbnail for a new mode
            // the others skip the rebuild. Every asset still raises ThumbnailSource, so bound
            // views read the new image.
            if (_isDark != args.IsDarkMode)
                UpdateDefaultThumbnail(args.IsDarkMode);
            NotifyPropertyChanged("ThumbnailSource");
        }
        private static bool _isDark;
        private void UpdateDefaultThumbnail(bool isDark)
        {
            // Picks the dark or light music image from the application's resources and records the
            // mode in the shared flag.
            if (isDark)
            {
                DefaultMusicThumbnail = new FrameSource(new Uri("pack://application:,,,/NVResources;component/Image/Dark/Edit_MusicThumbnail.png"));
            }
            else
            {
                DefaultMusicThumbnail = new FrameSource(new Uri("pack://application:,,,/NVResources;component/Image/Edit_MusicThumbnail.png"));
            }
            _isDark = isDark;
        }
    }
}
