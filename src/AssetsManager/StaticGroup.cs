using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Interop;

using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.Serialization;
using SelleVan.Common;
using SelleVan.AssetsManager.Frame;
using SelleVan.Utilities;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Represents a group or cateory of asset. In general, We have media library here where
    /// images, audios and videos are seperate as slides, music and clips
    /// </summary>
    public class StaticGroup : DataModel
    {
        #region Member
        protected string _name;
        protected MediaTypes _type;        
        private ReadOnlyObservableCollection<Asset> _readOnlyAssets;
        protected ObservableCollection<Asset> _assets = new ObservableCollection<Asset>();        
        #endregion

        #region Public property
        /// <summary>
        /// Name of the group
        /// </summary>
        public virtual string Name
        {
            get { return _name; }

            set
            {
                // Static group's name can not be set.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Type of the group
        /// </summary>
        public MediaTypes Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Readonly assets
        /// </summary>
        public ReadOnlyObservableCollection<Asset> ReadOnlyAssets
        {
            get
            {
                if (_readOnlyAssets == null)
                {
                    _readOnlyAssets = new ReadOnlyObservableCollection<Asset>(this._assets);
                }

                return _readOnlyAssets;
            }
        }

        /// <summary>
        /// Assets in this category. Should not be modifed.
        /// </summary>
        internal ObservableCollection<Asset> Assets
        {
            get
            {
                return _assets;
            }
        }

        /// <summary>
        /// Category's sub-categories
        /// </summary>
        public bool HasSubGroup { get; set; }

        /// <summary>
        /// Number of assets in this category.
        /// </summary>
        public int Count
        {
            get
            {
                if (_assets == null)
                {
                    return 0;
                }

                return _assets.Count;
            }
        }
        #endregion



        public StaticGroup(string name, MediaTypes type)
        {
            _name = name;
            _type = type;
        }

        #region private method
        /// <summary>
        /// Needn't do anything. We will take appropirate action on file changed event in common dynamic group
        /// </summary>
        internal virtual void OnFileChanged(FileChangedEventArgs e)
        {
            
        }
        #endregion
    }
}
