/*
 * Defines the two exceptions for audio that cannot be used, and AudioFile, the audio form of
 * AVFile. AudioFile adds stream length, stream index, format and tag text. It shares one static
 * default thumbnail across all instances and rebuilds it when the skin switches between dark and
 * light. The copy constructor rebuilds format, sub-clips and inner clip for the new instance.
 * Loading from a serialization record runs the album text through a decoder that unwraps one or
 * more layers of hex-dumped UTF-16LE bytes.
 */
using System;
using System.Runtime.Serialization;

using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.Serialization;
using SelleVan.Common;
using SelleVan.Editing;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Thrown for assets whose audio is only HD Audio, according to its default message; the
    /// private constructor rebuilds it from serialized data.
    /// </summary>
    [Serializable]
    public sealed class AssetNoAudioSupportException : NVException
    {
        public AssetNoAudioSupportException() :
            base("The asset only include HD Audio.")
        {
        }

        public AssetNoAudioSupportException(String message) :
            base(message)
        {
        }

        public AssetNoAudioSupportException(String message, Exception inner) :
            base(message, inner)
        {
        }

        private AssetNoAudioSupportException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown for an audio format that is not supported, according to its default message.
    /// </summary>
    public sealed class AssetUnknownAudioException : NVException
    {
        public AssetUnknownAudioException() :
            base("Unsupported audio format")
        {
        }

        public AssetUnknownAudioException(String message) :
            base(message)
        {
        }

        public AssetUnknownAudioException(String message, Exception inner) :
            base(message, inner)
        {
        }

        private AssetUnknownAudioException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }

    public class AudioFile : AVFile, IFavorite
    {
        #region Fields

        private AudioFormat _audioFormat = new AudioFormat();
        private long _audioStreamDuration = 0;
        /// <summary>
        /// -1 means no stream index has been set; only internal code can change it.
        /// </summary>
        private int _audioStreamIndex = -1;
        private string _album;
        private string _artist;
        private string _genre;

        /// <summary>
        /// Static, so every AudioFile shows this same image through ThumbnailSource; it is replaced
        /// whenever the skin mode changes.
        /// </summary>
        public static FrameSource DefaultAudioThumbnail;

        #endregion

        /// <summary>
        /// Static record of which skin mode the shared thumbnail was last built for.
        /// </summary>
        private static Boolean _isDark;

        #region Constructors

        public AudioFile(String fileName)
                : base(MediaTypes.Audio, fileName)
        {
            // Every new instance subscribes to skin changes and rebuilds the shared thumbnail from
            // the current dark-mode setting.
            EditingSolution.GetEvent<SkinChangedEvent>().Subscribe(HandleSkinChanged);
            UpdateDefaultThumbnail(EditingSolution.Configuration.Editing.IsDarkMode);
        }

        public AudioFile(AudioFile audioFile) : base(audioFile)
        {
            if (audioFile == null)
            {
                throw new ArgumentNullException("audioFile");
            }
			
			// A new AudioFormat is built from the source's, so the two files do not hold the same
			// format object.
			this._audioFormat = new AudioFormat(audioFile._audioFormat);
            this._audioStreamDuration = audioFile._audioStreamDuration;
            this._audioStreamIndex = audioFile._audioStreamIndex;
            this._album = audioFile._album;
            this._genre = audioFile._genre;
            this._artist = audioFile._artist;
            this.GroupName = audioFile.GroupName;

            // Each clip is rebuilt bound to this copy and added straight to _subClips, so no
            // ListUndoUnit calls are made; the read-only wrapper is created here rather than on
            // first read.
            foreach (SubClip subClip in audioFile._subClips)
            {
                SubClip clip = new SubClip(this, subClip);
                this._subClips.Add(clip);
            }
            this._readonlySubClips = new System.Collections.ObjectModel.ReadOnlyObservableCollection<SubClip>(this._subClips);

            // The inner clip is copied only if the source had created one; otherwise InnerClip
            // creates it later.
            if (audioFile._innerClip != null)
            {
                this._innerClip = new SubClip(this, audioFile._innerClip);
            }

            EditingSolution.GetEvent<SkinChangedEvent>().Subscribe(HandleSkinChanged);
            UpdateDefaultThumbnail(EditingSolution.Configuration.Editing.IsDarkMode);
        }

        static AudioFile()
        {
        }

        #endregion

        #region Properties

        public string Album
        {
            get { return this._album; }
            set { this._album = value; }
        }

        public string Artist
        {
            get { return this._artist; }
            set { this._artist = value; }
        }

        public string Genre
        {
            get { return this._genre; }
            set { this._genre = value; }
        }

        public string GroupName { get; set; }

        public Boolean CanUse { get; set; }

        public long AudioStreamDuration
        {
            get { return this._audioStreamDuration; }
            set
            {
                // MediaDuration and Duration both derive from this value, so all three are
                // notified. Example: 0 to 4000 moves Duration from the stored base value to 4000.
                if (this._audioStreamDuration != value)
                {
                    this._audioStreamDuration = value;
                    this.NotifyPropertyChanged("AudioStreamDuration");
                    this.NotifyPropertyChanged("MediaDuration");
                    this.NotifyPropertyChanged("Duration");
                }
            }
        }

        public int AudioStreamIndex
        {
            get { return _audioStreamIndex; }
            internal set
            {
                if (this._audioStreamIndex != value)
                {
                    this._audioStreamIndex = value;
                    this.NotifyPropertyChanged("AudioStreamIndex");
                }
            }
        }

        public AudioFormat AudioFormat
        {
            get
            {
                // Rebuilt when missing, since the internal setter can store null.
                if (this._audioFormat == null)
                {
                    this._audioFormat = new AudioFormat();
                }
                return this._audioFormat;
            }
            internal set
            {
                this._audioFormat = value;
                this.NotifyPropertyChanged("AudioFormat");
            }
        }

        public override long MediaDuration
        {
            get { return AudioStreamDuration; }
        }

        public override FrameSource ThumbnailSource
        {
            // The getter ignores the base value and always returns the shared default; the setter
            // still stores into the base property.
            get { return DefaultAudioThumbnail; }
            internal set { base.ThumbnailSource = value; }
        }

        #endregion
        #region Public methods
        internal override void CloneFromXMLFile(MediaFile xmlFile)
        {
            base.CloneFromXMLFile(xmlFile);

            // Only audio records carry these fields; for any other record type they stay as they
            // were.
            Serialization.AudioFile audioFile = xmlFile as Serialization.AudioFile;
            if (audioFile != null)
            {
                GroupName = audioFile.GroupName;
                Artist = audioFile.Artist;
                Genre = audioFile.Genre;

                Album = DecodeLegacyAlbum(audioFile.Album);
            }
        }

        /// <summary>
        /// Detects album text stored as a hex dump of UTF-16LE bytes, unwraps as many
        /// layers as present and recovers the original string.
        /// </summary>
        internal static string DecodeLegacyAlbum(String album)
        {
            // Each pass strips one layer. Example: "41-00" is 5 chars, gives 2 bytes, and those
            // decode as UTF-16LE to "A". A dump of n chars becomes (n+1)/6 chars, so the loop
            // ends. Null or plain text comes back unchanged.
            string decoded = album;
            int unwrap = 0;
            while (IsLegacyHexDump(decoded))
            {
                // k bytes take 3k-1 chars, so n chars hold (n+1)/3 bytes; byte i has its two hex
                // digits at i*3 and i*3+1.
                byte[] bytes = new byte[(decoded.Length + 1) / 3];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)((HexValue(decoded[i * 3]) << 4) | HexValue(decoded[i * 3 + 1]));
                }
                decoded = System.Text.Encoding.Unicode.GetString(bytes);
                unwrap++;
            }
            // Tracing happens only for text wrapped more than once, and then album cannot be null,
            // because the loop ran.
            if (unwrap > 1)
            {
                NVTrace.TraceOutput("Album text was hex-wrapped {0} times ({1} chars), unwrapped to {2} chars.",
                                                unwrap, album.Length, decoded.Length);
            }
            return decoded;
        }

        // UTF-16LE hex dump is XX-XX[-XX-XX]* — byte count must be even (pairs of UTF-16 code units).
        private static bool IsLegacyHexDump(String s)
        {
            // The shortest accepted form is two bytes, "XX-XX". The length must be 3k-1, and the
            // byte count must be even so the bytes form whole UTF-16 code units. For example, 8
            // chars gives 3 bytes and is rejected.
            if (s == null || s.Length < 5 || s.Length % 3 != 2)
                return false;
            int byteCount = (s.Length + 1) / 3;
            if (byteCount % 2 != 0)
                return false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Every third char must be '-'; all others must be 0-9 or uppercase A-F, so
                // lowercase hex is rejected.
                if (i % 3 == 2)
                {
                    if (c != '-') return false;
                }
                else
                {
                    bool isDigit = c >= '0' && c <= '9';
                    bool isUpperHex = c >= 'A' && c <= 'F';
                    if (!isDigit && !isUpperHex) return false;
                }
            }
            return true;
        }

        private static int HexValue(char c)
        {
            // IsLegacyHexDump has already limited c to 0-9 and A-F, so for example 'C' gives 12.
            return c <= '9' ? c - '0' : c - 'A' + 10;
        }

        internal override SelleVan.AssetsManager.Serialization.MediaFile CloneToXMLFile()
        {
            // Builds an audio record so the tag fields have a place; the base call fills the
            // shared fields, sub-clips and inner clip. Album is written in its decoded form.
            Serialization.AudioFile newValue = new SelleVan.AssetsManager.Serialization.AudioFile();
            base.CloneToXMLFile(newValue);
            newValue.GroupName = GroupName;
            newValue.Artist = Artist;
            newValue.Genre = Genre;
            newValue.Album = Album;
            return newValue;
        }
        #endregion

        #region Methods

        #region ICloneable implementation

        public override object Clone()
        {
            return new AudioFile(this);
        }

        #endregion

        #region IFavorite implementation

        /// <summary>
        /// Reads the _innerClip field rather than InnerClip, so no clip is created; without one the
        /// span is 0 to MediaDuration.
        /// </summary>
        public override FavoriteData GetDataForSave()
        {
            FavoriteData data = new FavoriteData();
            data.Type = FavoriteType.Audio;
            data.ID = FullName;
            data.IsSubClip = false;
            if (this._innerClip != null)
            {
                data.MarkIn = this._innerClip.MarkIn;
                data.MarkOut = this._innerClip.MarkOut;
            }
            else
            {
                data.MarkIn = 0;
                data.MarkOut = MediaDuration;
            }
            return data;
        }

        #endregion

        private void HandleSkinChanged(SkinChangedEventArgs args)
        {
            // _isDark is static, so only the first instance to handle a mode change reloads the
            // image; every instance still raises ThumbnailSource so its bindings refresh.
            if (_isDark != args.IsDarkMode)
            {
                UpdateDefaultThumbnail(args.IsDarkMode);
            }

            base.NotifyPropertyChanged("ThumbnailSource");
        }

        private void UpdateDefaultThumbnail(bool isDark)
        {
            if (isDark)
            {
                // Picks the dark or light image from a pack URI into the resource assembly and
                // records the mode in _isDark.
                DefaultAudioThumbnail = new FrameSource(new Uri("pack://application:,,,/NVResources;component/Image/Dark/Edit_AudioThumbnail.png"));
            }
            else
            {
                DefaultAudioThumbnail = new FrameSource(new Uri("pack://application:,,,/NVResources;component/Image/Edit_AudioThumbnail.png"));
            }

            _isDark = isDark;
        }

        #endregion
    }
}
