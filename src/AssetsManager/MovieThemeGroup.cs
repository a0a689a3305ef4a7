/*
 * Holds the grouping settings for movie themes (package number, sort priority, and the basic,
 * portrait and bonus flags) on top of the name and media type kept by StaticGroup.
 */
using System.Xml.Serialization;

namespace SelleVan.AssetsManager 
{
    public class MovieThemeGroup : StaticGroup
    {
        private bool _isBasic;
        public bool IsBasic
        {
            get { return _isBasic; }
            set { _isBasic = value; }
        }

        public int PackageAffiliation { get; set; }

        public double SortPriority { get; set; }

        public bool IsPortrait { get; set; }

        private bool _isBonus;
        public bool IsBonus
        {
            get { return _isBonus; }
            set { _isBonus = value; }
        }

        /// <summary>
        /// Stores each argument as given; no value is checked or limited here.
        /// </summary>
        public MovieThemeGroup(string name, int packageAffiliation, MediaTypes type, bool isBasic, double sortPriority, bool isPortrait, bool isBonus)
            : base(name, type)
        {
            this._isBasic = isBasic;
            this.PackageAffiliation = packageAffiliation;
            this.SortPriority = sortPriority;
            this.IsPortrait = isPortrait;
            this._isBonus = isBonus;
        }
    }
}
