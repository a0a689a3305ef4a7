/*
 * Keeps the user's favourite assets as an in-memory list mirrored from the FavoriteAssets table of
 * a SQLite database. The singleton loads every row on first access. Each add or delete writes a
 * row built by reflection from FavoriteItem's public properties and then reloads the whole list.
 * The list afterwards therefore shows the table's contents and order, not the order of calls. Rows
 * with the wrong version or fields that do not parse are skipped during load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SelleVan.Assets.Interface;
using SelleVan.Common;

namespace SelleVan.AssetsManager.Serialization
{
    public class FavoriteAssets
    {
        #region public Members

        public static FavoriteAssets Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads from both creating and loading one.
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new FavoriteAssets();
                            _instance.Load();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        #region Constructor

        // Singleton class.
        private FavoriteAssets()
        {
        }

        #endregion Constructor

        public FavoriteItem this[int index]
        {
            get
            {
                return _favorites[index];
            }
            set
            {
                // Setting a value deletes the row of the item currently at that index, and the
                // reload that follows replaces the whole list, including the slot written here.
                FavoriteItem oldItem = _favorites[index];
                _favorites[index] = value;
                DeleteFromDatabase(oldItem);

                // A non-null value is then written as a new row and the list is reloaded again.
                if (value != null)
                {
                    AddToDatabase(value);
                }
            }
        }

        public int Count
        {
            get
            {
                return _favorites.Count;
            }
        }

        // Add the specified item to the end of the collection.
        public void Add(FavoriteItem item)
        {
            // The item is not appended directly. It shows up once the reload after the insert
            // reads it back, at the position the table returns it in.
            AddToDatabase(item);
        }

        public void Remove(int index)
        {
            // The item is removed by deleting its row and reloading, so every index after it may
            // shift.
            DeleteFromDatabase(_favorites[index]);
        }

        /// <summary>
        /// An exact reference match is searched first, and an equal item only after that, so the
        /// same instance wins over an earlier equal copy. -1 means no match.
        /// </summary>
        public int GetDuplicatedItemIndex(FavoriteItem item)
        {
            int count = _favorites.Count;

            // Step 1: Whether contains the item itself?
            for (int i = 0; i < count; ++i)
            {
                if (ReferenceEquals(item, _favorites[i]))
                {
                    return i;
                }
            }

            // Step 2: Whether contains the same thing?
            for (int i = 0; i < count; ++i)
            {
                if (FavoriteItem.Equals(item, _favorites[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        public static bool IsExistInDatabase(FavoriteItem item)
        {
            // The item is turned into the same property-name-to-string map used for writes before
            // the table is searched.
            IDictionary<string, string> dataItem = TryCreateDataItem(item);
            SqliteDatabaseAdapter adapter = new SqliteDatabaseAdapter();
            bool find = adapter.IsItemExist("FavoriteAssets", dataItem);

            adapter.Dispose();
            return find;
        }

        #region Virtual Member Functions

        private void Load()
        {
            SqliteDatabaseAdapter adapter = new SqliteDatabaseAdapter();
            InternalLoadAll(adapter);
            adapter.Dispose();
        }

        private void InternalLoadAll(SqliteDatabaseAdapter adapter)
        {
            // Clearing first makes every load a full replacement. A null result from LoadAll
            // leaves the list empty.
            _favorites.Clear();
            IList<IDictionary<string, string>> data = adapter.LoadAll("FavoriteAssets");
            if (data == null)
            {
                return;
            }

            foreach (IDictionary<string, string> favorite in data)
            {
                AddToFavorites(favorite);
            }
        }

        private void AddToDatabase(FavoriteItem item)
        {
            IDictionary<string, string> dataItem = TryCreateDataItem(item);
            SqliteDatabaseAdapter adapter = new SqliteDatabaseAdapter();

            adapter.AddItem("FavoriteAssets", dataItem);

            // Persistant and search from database again.
            InternalLoadAll(adapter);

            adapter.Dispose();
        }

        private void DeleteFromDatabase(FavoriteItem item)
        {
            IDictionary<string, string> dataItem = TryCreateDataItem(item);

            SqliteDatabaseAdapter adapter = new SqliteDatabaseAdapter();

            adapter.DeleteItem("FavoriteAssets", dataItem);

            // Persistant and search from database again.
            InternalLoadAll(adapter);

            adapter.Dispose();
        }

        private static IDictionary<string, string> TryCreateDataItem(FavoriteItem item)
        {
            try
            {
                IDictionary<string, string> dataItem =
                    new Dictionary<string, string>();

                // The Static flag adds static properties to every row next to the instance ones.
                PropertyInfo[] propertyInfos = typeof(FavoriteItem).GetProperties(
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);

                foreach (PropertyInfo prop in propertyInfos)
                {
                    object value = prop.GetValue(item, null);
                    if (value == null)
                    {
                        // Null values are kept as null entries rather than dropped, so every row
                        // built here has the same keys.
                        dataItem.Add(prop.Name, null);
                        continue;

                    }

                    // Values are formatted with the current culture. Enums become their names and
                    // booleans become True or False, which Enum.Parse and bool.Parse read back on
                    // load.
                    dataItem.Add(prop.Name,
                        Convert.ToString(value, CultureInfo.CurrentCulture));
                }

                return dataItem;
            }
            catch (ArgumentException)
            {
            }
            catch (TargetException)
            {
            }

            // Null comes back when reading a property throws one of the two caught exception
            // types.
            return null;
        }

        private void AddToFavorites(IDictionary<string, string> data)
        {
            FavoriteItem item = new FavoriteItem();
            try
            {
                // A row written under a different FavoriteItem version is skipped by throwing a
                // FormatException into the catch below.
                if (FavoriteItem.Version != Single.Parse(data["Version"]))
                {
                    throw (new FormatException("FavoriteItem's version is not match."));
                }

                // Enum.Parse here compares names with case, so the stored text must match the
                // member name exactly.
                item.MediaType = (MediaTypes)Enum.Parse(typeof(MediaTypes), data["MediaType"]);
                item.CategoryType = (FavoriteType)Enum.Parse(typeof(FavoriteType), data["CategoryType"]);
                item.FilePath = data["FilePath"];
                item.DisplayName = data["DisplayName"];
                item.MarkIn = long.Parse(data["MarkIn"]);
                item.MarkOut = long.Parse(data["MarkOut"]);
                item.IsGoodScene = bool.Parse(data["IsGoodScene"]);
                item.IsSubClip = bool.Parse(data["IsSubClip"]);

                // The item is added only after every field has parsed, so a row that fails any
                // parse adds nothing.
                _favorites.Add(item);
            }
            catch (ArgumentException)
            {
            }
            catch (FormatException)
            {
            }
        }
        #endregion

        #region private Members

        private List<FavoriteItem> _favorites = new List<FavoriteItem>();
        private static volatile FavoriteAssets _instance = null;

        private static object _instanceLock = new object();
        #endregion
    }
}
