using System.IO;
using NEE;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// The MovieThemeConfig class is used to define all the minimum configurations for the movie themes.
    /// </summary>
    internal class MovieThemeConfig
    {

        #region "templateFile"

        /// <summary>
        /// Gets or sets the template file path.
        /// </summary>
        public string TemplateFile
        {
            get
            {
                return _templateFile;
            }
            set
            {
                this._templateFile = value;
            }
        }

        private string _templateFile;

        /// <summary>
        /// Gets or sets the aspect ratio of the template movie.
        /// </summary>
        public double AspectRatio
        {
            get
            {
                return this._aspectRatio;
            }
            set
            {
                this._aspectRatio = value;
            }
        }
        private double _aspectRatio;

        /// <summary>
        /// Gets or sets the thumbnail to preview the template in wizard.
        /// </summary>
        public FrameSource Thumbnail
        {
            get
            {
                return this._thumbnail;
            }
            set
            {
                this._thumbnail = value;
            }
        }

        private FrameSource _thumbnail;

        /// <summary>
        /// Gets or sets the Guid of template file dedicated to MovieWizard.
        /// </summary>
        /// <remarks>
        /// The Guid of template file dedicated to MovieWizard should be distinctive from menu theme and subtitle font themes, etc.
        /// </remarks>
        public System.Guid Guid
        {
            get
            {
                return this._guid;
            }
            set
            {
                this._guid = value;
            }
        }

        private System.Guid _guid;

        public bool IsHd
        {
            get
            {
                return _isHd;
            }
            set
            {
                _isHd = value;
            }
        }
        private bool _isHd;

        public string DefaultAuthoringMenu
        {
            get
            {
                return _defaultAuthoringMenu;
            }
            set
            {
                _defaultAuthoringMenu = value;
            }
        }
        private string _defaultAuthoringMenu;

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }
        private string _label;

        #endregion

        /// <summary>
        /// Initializes a new instance of the MovieThemeConfig class with the specified values.
        /// </summary>
        /// <param name="file">
        /// Specify the template file for MovieWizard.MovieWizard.
        /// </param>
        /// <param name="guid">
        /// Specify the GUID of the input template file.
        /// </param>
        /// <param name="aspectRatio">
        /// The aspectRatio specified.
        /// </param>
        /// <param name="thumbnailFile">
        /// The thumbnail file path for preview.
        /// </param>
        internal MovieThemeConfig(System.Guid guid, string file, string thumbnailFile, double aspectRatio)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("The template file does not exist.", file);
            }
            this._templateFile = file;
            this._aspectRatio = aspectRatio;
            this._guid = guid;

            if (File.Exists(thumbnailFile))
            {
                try
                {
                    this._thumbnail = new FrameSource(thumbnailFile);
                }
                catch (FileFormatException)
                { 
                }
            }
        }

        internal MovieThemeConfig()
        {
        }

        internal MovieThemeConfig(MovieThemeConfig movieThemeConfig)
        {
            if (movieThemeConfig == null)
            {
                throw new System.ArgumentNullException("movieThemeConfig");
            }

            this._templateFile = movieThemeConfig._templateFile;
            this._aspectRatio = movieThemeConfig._aspectRatio;
            this._thumbnail = movieThemeConfig._thumbnail;
            this._guid = movieThemeConfig._guid;
            this._isHd = movieThemeConfig._isHd;
            this._defaultAuthoringMenu = movieThemeConfig._defaultAuthoringMenu;
            this._label = movieThemeConfig._label;
        }

    }
}
