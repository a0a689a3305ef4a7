/*
 * Lazily created singleton that tracks three movie themes: the one chosen for one-click use, the
 * one currently selected, and a fallback default. SetAsOneClickTheme copies either the selected or
 * the default theme into the one-click slot. It also writes the theme's GUID, and for non-portrait
 * themes its disc menu GUID, into the MovieWizard configuration. The GUID properties switch
 * between landscape and portrait values based on the current project's resolution. Dispose only
 * clears the three theme references.
 */
using System;
using SelleVan.AssetsManager;

namespace SelleVan.Editing
{
    public class OneClickThemeManager : IDisposable
    {
        private static OneClickThemeManager _oneClickThemeManager;
        private MovieThemeAsset _oneClickTheme;
        private MovieThemeAsset _selectedTheme;
        private MovieThemeAsset _defalutTheme;
        private Guid _defaultThemeGUID = Guid.Parse("{FDA801E0-C7AB-44A7-8684-84084408144C}");
        private Guid _defaultThemeGUIDVertical = Guid.Parse("{49B34662-413D-4314-BF0E-489F242C5D3F}");

        private OneClickThemeManager()
        {

        }

        /// <summary>
        /// Created on the first read and returned unchanged on every later read.
        /// </summary>
        public static OneClickThemeManager Instance
        {
            get
            {
                if (_oneClickThemeManager == null)
                {
                    _oneClickThemeManager = new OneClickThemeManager();
                }
                return _oneClickThemeManager;
            }
        }

        /// <summary>
        /// Reads and writes whichever configuration entry matches the current project's
        /// orientation, so the same call reaches a different setting in portrait and landscape
        /// projects. It dereferences EditingSolution.Manager.CurrentItem, which must be available.
        /// </summary>
        public Guid OneClickThemeGuid
        {
            get
            {
                if (EditingSolution.Manager.CurrentItem.Setting.Resolution.IsPortraitVideo)
                {
                    return EditingSolution.Configuration.MovieWizard.VerticalOneClickThemeGuid;
                }
                else
                {
                    return EditingSolution.Configuration.MovieWizard.OneClickThemeGuid;
                }
            }
            set
            {
                if (EditingSolution.Manager.CurrentItem.Setting.Resolution.IsPortraitVideo)
                {
                    EditingSolution.Configuration.MovieWizard.VerticalOneClickThemeGuid = value;
                }
                else
                {
                    EditingSolution.Configuration.MovieWizard.OneClickThemeGuid = value;
                }
            }
        }

        /// <summary>
        /// Returns one of two fixed GUIDs depending on the current project's orientation;
        /// IsDefaultThemeSelected compares against this value.
        /// </summary>
        public Guid DefalutThemeGuid
        {
            get
            {
                if (EditingSolution.Manager.CurrentItem.Setting.Resolution.IsPortraitVideo)
                {
                    return _defaultThemeGUIDVertical;
                }
                else
                {
                    return _defaultThemeGUID;
                }
            }
        }

        /// <summary>
        /// Falls back to DefaultTheme when no one-click theme has been set, so it is null only if
        /// neither theme is set.
        /// </summary>
        public MovieThemeAsset OneClickTheme
        {
            get
            {
                if (_oneClickTheme == null)
                {
                    return _defalutTheme;
                }
                return _oneClickTheme;
            }
            set
            {
                _oneClickTheme = value;
            }
        }

        public MovieThemeAsset SelectedTheme
            {
            get
            {
                return _selectedTheme;
            }
            set
            {
                _selectedTheme = value;
            }
        }

        public MovieThemeAsset DefaultTheme
        {
            get
            {
                return _defalutTheme;
            }
            set
            {
                _defalutTheme = value;
            }
        }

        /// <summary>
        /// True only when both themes are set and share a GUID; a null on either side gives false.
        /// </summary>
        public bool IsOneClickThemeSelected
        {
            get
            {
                if (_oneClickTheme != null && _selectedTheme != null)
                {
                    return _oneClickTheme.Guid.Equals(_selectedTheme.Guid);
                }
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no theme is selected, even when reset is true. With reset, the default
        /// theme (if any) becomes the one-click theme; otherwise the selected theme does. The disc
        /// menu GUID is parsed from DefaultAuthoringMenu only for non-portrait themes, and the Guid
        /// constructor throws if that string is not in GUID format.
        /// </summary>
        public void SetAsOneClickTheme(bool reset)
        {
            if (_selectedTheme == null)
            {
                return;
            }

            if (reset)
            {
                if (_defalutTheme != null)
                {
                    _oneClickTheme = _defalutTheme;
                    this.OneClickThemeGuid = _defalutTheme.Guid;
                    if (!_defalutTheme.IsPortrait)
                    {
                        EditingSolution.Configuration.MovieWizard.OneClickDiscMenuGuid = new Guid(_defalutTheme.DefaultAuthoringMenu);
                    }
                    
                }
            }
            else
            {
                _oneClickTheme = _selectedTheme;
                this.OneClickThemeGuid = _selectedTheme.Guid;
                if (!_selectedTheme.IsPortrait)
                {
                    EditingSolution.Configuration.MovieWizard.OneClickDiscMenuGuid = new Guid(_selectedTheme.DefaultAuthoringMenu);
                }
            }
        }

        public bool IsDefaultThemeSelected()
        {
            if (_selectedTheme != null)
            {
                if (_selectedTheme.Guid.Equals(this.DefalutThemeGuid))
                {
                    return true;
                }
            }

            return false;
        }

        public bool CanUseSelectedItem()
        {
            if (_selectedTheme == null)
            {
                return false;
            }

            return _selectedTheme.CanUse;
        }

        /// <summary>
        /// Substitutes the theme name for the '[MOVIE_THEME_NAME]' token in either the bonus or the
        /// regular message. It dereferences OneClickTheme, so a one-click or default theme must be
        /// set.
        /// </summary>
        public string UsingOneClickThemeString
        {
            get
            {
                return (OneClickTheme.IsBonus ? NVResources.Strings.UsingBonusMovieTheme : NVResources.Strings.UsingMovieTheme)
                    .Replace("[MOVIE_THEME_NAME]", OneClickTheme.Name);
            }
        }

        /// <summary>
        /// Works the same way as UsingOneClickThemeString but for the selected theme, which must
        /// not be null.
        /// </summary>
        public string UseOneClickThemeString
        {
            get
            {
                return (SelectedTheme.IsBonus ? NVResources.Strings.UseBonusMovieTheme : NVResources.Strings.UseMovieTheme)
                    .Replace("[MOVIE_THEME_NAME]", SelectedTheme.Name);
            }
        }

        /// <summary>
        /// Only clears the three theme references, so OneClickTheme, SelectedTheme and DefaultTheme
        /// return null until they are set again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _oneClickTheme = null;
                _selectedTheme = null;
                _defalutTheme = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
