using System;
using System.Collections.Generic;
using SelleVan.Editing.Interface;
using SelleVan.Utilities;

namespace SelleVan.Editing
{
    /// <summary>
    /// The editing side's single point of access: the one EditingManager, the configuration
    /// (Configuration.Load, once) and the event aggregator are created here on first use, and
    /// everything else reads them through these members.
    /// </summary>
    public static class EditingSolution
    {
        private static readonly IEventAggregator _eventAggregator = new EventAggregator();
        private static readonly Configuration _configuration = Configuration.Load();
        private static readonly EditingManager _manager = new EditingManager();
        private static readonly List<KeyValuePair<string, int>> _needParseAudios = new List<KeyValuePair<string, int>>();

        public static EditingManager Manager
        {
            get { return _manager; }
        }

        public static Configuration Configuration
        {
            get { return _configuration; }
        }

        public static TEventType GetEvent<TEventType>() where TEventType : EventBase
        {
            return _eventAggregator.GetEvent<TEventType>();
        }

        public static IEditItem GetEditingItem(int editId)
        {
            return _manager.GetEditItem(editId);
        }

        /// <summary>
        /// The edit id of the item being edited, -1 when no title is open.
        /// </summary>
        public static int CurrentEditId
        {
            get
            {
                EditItem item = _manager.CurrentItem;
                return item != null ? item.EditId : -1;
            }
        }

        public static EditingStatus CurrentStatus
        {
            get { return _manager.EditingStatus; }
        }

        /// <summary>
        /// The movie theme last applied, kept in the movie wizard section of the configuration.
        /// </summary>
        public static Guid ConfigurationThemeGuid
        {
            get { return _configuration.MovieWizard.ThemeGuid; }
            set { _configuration.MovieWizard.ThemeGuid = value; }
        }

        /// <summary>
        /// The audio streams (file, stream index) that got a noise reduction effect while a
        /// project was loading; their parsing waits until the load is over.
        /// </summary>
        public static List<KeyValuePair<string, int>> NeedParseAudios
        {
            get { return _needParseAudios; }
        }

        public static bool IsLoadingMovie
        {
            get { return CurrentStatus == EditingStatus.IsInLoading; }
        }

        /// <summary>
        /// The scale preset new picture and video clips get, kept in the assets section of the configuration.
        /// </summary>
        public static DefaultScaleType GetEffectiveDefaultScale()
        {
            return _configuration.Assets.DefaultScale;
        }
    }
}
