using System;
using System.Collections.Generic;
using System.IO;

using NEE;

using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    public class MovieThemeAsset : Asset
    {
        /// <summary>
        /// Initializes a new instance of the MovieThemeAsset class with the name defined in the parameter.
        /// </summary>
        /// <param name="name">
        /// The name of the MovieTemplateAsset.
        /// </param>
        public MovieThemeAsset(string name)
            : base(name, MediaTypes.MovieWizardTemplate)
        {
        }

        /// <summary>
        /// Returns the current configuration's aspect ratio.
        /// </summary>
        /// <seealso cref="MovieThemeAsset.ActivateByFilter"/>
        /// <seealso cref="MovieThemeAsset.AddConfiguration"/>
        public double AspectRatio
        {
            get
            {
                if (this._currentConfig == null)
                {
                    throw new System.InvalidOperationException(
                        "Set the aspect ratio first before you get this property");
                }
                return this._currentConfig.AspectRatio;
            }
        }

        /// <summary>
        /// Returns the current configuration's template file path.
        /// </summary>
        /// <seealso cref="MovieThemeAsset.ActivateByFilter"/>
        /// <seealso cref="MovieThemeAsset.AddConfiguration"/>
        public string TemplateFile
        {
            get
            {
                if (this._currentConfig == null)
                {
                    throw new System.InvalidOperationException(
                        "Set the aspect ratio first before you get this property");
                }
                return this._currentConfig.TemplateFile;
            }
        }

        /// <summary>
        /// Returns the current configuration's thumbnail source.
        /// </summary>
        /// <seealso cref="MovieThemeAsset.ActivateByFilter"/>
        /// <seealso cref="MovieThemeAsset.AddConfiguration"/>
        public FrameSource Thumbnail
        {
            get
            {
                if (this._currentConfig == null)
                {
                    throw new System.InvalidOperationException(
                        "Set the aspect ratio first before you get this property");
                }
                return this._currentConfig.Thumbnail;
            }
        }

        /// <summary>
        /// Returns the current configuration's aspect ratio.
        /// </summary>
        /// <seealso cref="MovieThemeAsset.ActivateByFilter"/>
        /// <seealso cref="MovieThemeAsset.AddConfiguration"/>
        public double ThumbnailAspectRatio
        {
            get
            {
                if (this._currentConfig == null)
                {
                    throw new System.InvalidOperationException(
                        "Set the aspect ratio first before you get this property");
                }
                return this._currentConfig.AspectRatio;
            }
        }


        /// <summary>
        /// Returns the template file's Guid with the aspect ratio value indicated by the
        /// value set through the ActivateByFilter method.
        /// </summary>
        /// <seealso cref="MovieThemeAsset.ActivateByFilter"/>
        public System.Guid Guid
        {
            get
            {
                if (this._currentConfig == null)
                {
                    return this._configurations[0].Guid;
                }

                return this._currentConfig.Guid;
            }
        }

        private System.Guid _guid = System.Guid.Empty;

        /// <summary>
        /// Returns or sets whether the template can be used (CanUse is true when
        /// the current template is configured correctly)
        /// </summary>
        public bool CanUse
        {
            get
            {
                return this._canUse;
            }

            set
            {
                this._canUse = value;
            }
        }
        private bool _canUse;

        private static readonly IList<System.Guid> _support4kThemes = new List<System.Guid>()
        {
            new System.Guid("{6978A226-72B6-4a2a-9A1C-1E11C11FA0A0}"),
            new System.Guid("{516F3CDB-85F3-497c-975F-D269635A0740}"),
            new System.Guid("{DF392D30-BEEF-4f22-B35B-500D484DEBFC}"),
            new System.Guid("{847DAE8B-5B51-46c6-B1E7-F69F1E94537B}"),
            new System.Guid("{7AF105BD-C65C-4F40-B3C5-11882C19203D}"),
            new System.Guid("{22D5F76B-05C5-42AF-AC7C-E4640D0054AA}"),
            new System.Guid("{6C5BC2E7-7B7B-4c8d-B1F9-0740AD85E36C}"),
            new System.Guid("{37706090-E639-4bbf-B457-FF2D5E3C4340}"),
            new System.Guid("{B9CE05FC-3BFE-41f7-B387-0E3D27862269}"),
            new System.Guid("{80EC32E6-ABC0-4503-8A0D-89E7F081977C}"),
            new System.Guid("{FE496245-F37F-44c1-87FA-37D465530D2F}"),
            new System.Guid("{425A21D0-60B2-438e-B151-02D87D64554A}"),
            new System.Guid("{F2CCE67E-B7C6-40b0-B9AA-EBCA777B46D8}"),
            new System.Guid("{2222C817-80A0-479b-9801-6B2AF9D6FE5B}"),
            new System.Guid("{237BBA71-9418-466f-A51D-8FB5939922E7}"),
            new System.Guid("{5DF62CA7-210E-4f8b-8832-46CE17215816}"),
            new System.Guid("{67906F8B-850D-4233-AE8D-C151D50E9B34}"),
            new System.Guid("{1B189434-EE87-4a58-B7B9-483E659E6D4F}"),
            new System.Guid("{EA004209-201D-4725-BC84-6E3042E61C94}"),
            new System.Guid("{C8B347E4-1F50-4de0-9710-85ACEB31F0D2}"),
            new System.Guid("{106C954A-8F9E-425f-B802-20D1DCAEFF5B}"),

            new System.Guid("{ADE13434-20C2-4CCE-B892-81E6F022B8CD}"),
            new System.Guid("{797597DA-6421-4DF1-A0A8-416EF0EB79A2}"),
            new System.Guid("{935FB250-882E-4B0C-8BF3-88A9BCC71CC0}"),
            new System.Guid("{FD80D095-288E-4D13-881D-C6059C2502E7}"),

            new System.Guid("{62E8261F-3333-4668-861F-043180F6A69C}"),
            new System.Guid("{51468696-BF47-4D4E-8628-BB7696757CD9}"),

            new System.Guid("{EEA0A4C1-DAAB-45D3-947A-844F689567E8}"),
            new System.Guid("{30862855-D411-4B1C-82E2-6AD9AD7107C3}"),

            new System.Guid("{D0214A7D-FC93-46B1-8797-4F994F0C851B}"),
            new System.Guid("{CE33F59C-B24D-44C4-BB13-4254F7F31866}"),

            new System.Guid("{2DCBF771-196C-4911-9F57-B47C023592A2}"),
            new System.Guid("{9824475F-3E34-497B-94B5-814C94D37C26}"),

            new System.Guid("{CCCA493C-05BC-4B66-83C0-F23BEA88F9DF}"),
            new System.Guid("{6BDCD88D-0FAC-488F-BED3-2B28971E09D5}"),

            new System.Guid("{33562EBB-46F6-4509-8C27-837814700AFA}"),
            new System.Guid("{75623AC3-E165-4e54-A8FD-368BEAEEC7D3}"),
            new System.Guid("{A0AA3DA8-43A2-4556-A193-FDA881DA757A}"),

            new System.Guid("{1AD445DA-4D71-4411-B699-96E5E5EBFD6C}"),
            new System.Guid("{4F2EC8CF-EAA8-4527-BF01-726ACAD6A8D7}"),
            new System.Guid("{8F0BDE02-C29F-4116-9EDF-45446DFA72F5}"),
            new System.Guid("{D10F745B-4B19-4915-9696-BF0C6BDFDAA6}"),
            new System.Guid("{FDA801E0-C7AB-44A7-8684-84084408144C}"),

        };
        /// <summary>
        /// Determines whether this movie theme supports 4k.
        /// </summary>
        public bool Support4k
        {
            get
            {
                if (PackageAffiliation == 195 
                    || PackageAffiliation == 196 
                    || PackageAffiliation == 227)
                {
                    return true;
                }
                return _support4kThemes.Contains(Guid);
            }
        }

        /// <summary>
        /// Gets the label of the current template.
        /// </summary>
        public string Label
        {
            get
            {
                if (this._currentConfig == null)
                {
                    return this._configurations[0].Label;
                }
                return this._currentConfig.Label;
            }
        }

        private string _author = null;

        /// <summary>
        /// The author of the movie template.
        /// </summary>
        public string Author
        {
            get { return this._author; }
            internal set
            {
                this._author = value;
            }
        }

        /// <summary>
        /// Represents the package in which movie template resource ashared.
        /// </summary>
        public int PackageAffiliation
        {
            get;
            set;
        }

        /// <summary>
        /// Represents the static sort priority used to sort the movie themes.
        /// </summary>
        public double SortPriority
        {
            get { return _sortPriority; }
            set
            {
                _sortPriority = value;
            }
        }

        private string _category = null;

        /// <summary>
        /// Returns the default menu theme of the movie themes.
        /// </summary>
        public string DefaultAuthoringMenu 
        {
            get
            {
                if (this._currentConfig == null)
                {
                    return this._configurations[0].DefaultAuthoringMenu;
                }
                return this._currentConfig.DefaultAuthoringMenu;
            }
        }

        /// <summary>
        /// Gets or sets the category of the current template.
        /// </summary>
        internal string Category
        {
            get 
            {
                return this._category;
            }
            set
            {
                this._category = value;
            }
        }

        private string _localizationFile = null;

        internal string LocalizationFile 
        {
            get 
            {
                return this._localizationFile;
            }
            set 
            {
                this._localizationFile = value;
            }
        }

        private bool _isPortrait = false;

        public bool IsPortrait
        {
            get
            {
                return _isPortrait;
            }
            set
            {
                _isPortrait = value;
            }
        }

        private bool _isBonus;

        public bool IsBonus
        {
            get { return _isBonus; }
            set { _isBonus = value; }
        }

        /// <summary>
        /// Initializes a new instance of the MovieThemeAsset class using the specified movie template asset.
        /// </summary>
        /// <param name="movieThemeAsset">
        /// The specified movie template asset.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// movieTheme is a null reference(Nothing in visual Basic).
        /// </exception>
        public MovieThemeAsset(MovieThemeAsset movieThemeAsset)
            : base(movieThemeAsset)
        {
            if (movieThemeAsset == null)
            {
                throw new System.ArgumentNullException("movieThemeAsset");
            }

            this._guid = movieThemeAsset._guid;
            this._category = movieThemeAsset._category;
            this._localizationFile = movieThemeAsset._localizationFile;
            this._author = movieThemeAsset._author;
            this.PackageAffiliation = movieThemeAsset.PackageAffiliation;
            this._sortPriority = movieThemeAsset._sortPriority;
            this._isPortrait = movieThemeAsset._isPortrait;
            this._isBonus = movieThemeAsset._isBonus;

            foreach (MovieThemeConfig config in movieThemeAsset._configurations)
            {
                MovieThemeConfig newConfig = new MovieThemeConfig(config);
                this._configurations.Add(newConfig);

                if (object.ReferenceEquals(movieThemeAsset._currentConfig, config))
                {
                    this._currentConfig = newConfig;
                }
            }
        }

        private List<MovieThemeConfig> _configurations = new List<MovieThemeConfig>();

        private double _sortPriority = 100;

        internal void AddConfiguration(MovieThemeConfig config)
        {
            this._configurations.Add(config);
        }

        /// <summary>
        /// Creates a new Asset that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new SelleVan.AssetsManager.Asset that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            return new MovieThemeAsset(this);
        }

        /// <summary>
        /// The function receives aspect ratio values from the application, and calculates
        /// the MovieThemeAsset's current configuration by comparing the absolute difference
        /// between each item in the configuration list and the value of the received
        /// aspect ratio.
        /// </summary>
        /// <param name="aspectratio">
        /// The aspect ratio value activated in the application.
        /// </param>
        public void ActivateByFilter(double aspectratio, bool isHd)
        {
            if (Math.Abs(aspectratio - 0) <= double.Epsilon)
            {
                throw new System.ArgumentOutOfRangeException(
                    "value", "Invalid aspect ratio.");
            }

            MovieThemeConfig newConfig = null;
            double difference = double.MaxValue;

            foreach (MovieThemeConfig config in this._configurations)
            {
                double diff = Math.Abs(config.AspectRatio - aspectratio);
                if (diff < difference && config.IsHd == isHd)
                {
                    difference = diff;
                    newConfig = config;
                }
            }

            if (newConfig == null)
            {
                foreach (MovieThemeConfig config in this._configurations)
                {
                    double diff = Math.Abs(config.AspectRatio - aspectratio);
                    if (diff < difference)
                    {
                        difference = diff;
                        newConfig = config;
                    }
                }
            }

            this._currentConfig = newConfig;
        }


        public bool FileExists()
        {
            string templateFile = null;
            if (_currentConfig != null)
                templateFile = _currentConfig.TemplateFile;
            else
                templateFile = _configurations[0].TemplateFile;
            return File.Exists(templateFile);
        }

        private MovieThemeConfig _currentConfig;

    }
}
