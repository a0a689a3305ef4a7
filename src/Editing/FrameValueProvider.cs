/*
 * Maps an effect guid to one of three image lists read from XML config files. Guid.Empty selects
 * textures; image matte and film look effects select their own lists; any other guid gets an empty
 * string, an empty list or index 0. Each list is a PropertyValueLoader that reads its XML once on
 * first use and splits bitmaps into SD, HD and portrait lists. Lookups pick the portrait list when
 * the current item is a 9x16 portrait project, and otherwise SD or HD.
 */
namespace SelleVan.Editing
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using System.IO;

	using SelleVan.Common;

	public static class FrameValueProvider
	{
		/// <summary>
		/// Each pair is a subfolder and file name below AppData.EffectsConfigFolder; the loader
		/// swaps backslashes for the platform separator.
		/// </summary>
		private static FrameValueProvider.PropertyValueLoader _filmLook = new FrameValueProvider.PropertyValueLoader("\\Effects\\FilmLook\\", "\\FilmLook.xml");

		private static FrameValueProvider.PropertyValueLoader _imageMatte = new FrameValueProvider.PropertyValueLoader("\\Effects\\ImageMatte\\", "\\ImageMatte.xml");

		private static FrameValueProvider.PropertyValueLoader _texture = new FrameValueProvider.PropertyValueLoader("\\Texts\\Fonts\\Texture\\", "\\Texture.xml");

		public static string GetBitmap(Guid neeGuid, int index, bool isSD)
		{
			if (neeGuid == Guid.Empty)
			{
				return _texture.GetBitmap(index, isSD);
			}

			if (AssetsManager.EffectGuids.IsImageMatteEffect(neeGuid))
			{
				return _imageMatte.GetBitmap(index, isSD);
			}

			if (AssetsManager.EffectGuids.IsFilmLook(neeGuid))
			{
				return _filmLook.GetBitmap(index, isSD);
			}

			return String.Empty;
		}

		public static IList<string> GetThumbnail(Guid neeGuid)
		{
			if (neeGuid == Guid.Empty)
			{
				return _texture.GetThumbnail();
			}

			if (AssetsManager.EffectGuids.IsImageMatteEffect(neeGuid))
			{
				return _imageMatte.GetThumbnail();
			}

			if (AssetsManager.EffectGuids.IsFilmLook(neeGuid))
			{
				return _filmLook.GetThumbnail();
			}

			return new List<string>();
		}

		/// <summary>
		/// Get index according to file path
		/// </summary>
		internal static int GetIndexByPath(Guid neeGuid, string path)
		{
			if (neeGuid == Guid.Empty)
			{
				return _texture.GetIndexByPath(path);
			}
			else if (AssetsManager.EffectGuids.IsImageMatteEffect(neeGuid))
			{
				return _imageMatte.GetIndexByPath(path);
			}
			else if (AssetsManager.EffectGuids.IsFilmLook(neeGuid))
			{
				return _filmLook.GetIndexByPath(path);
			}

			return 0;
		}

		internal static string GetValidPath(Guid neeGuid, string path)
		{
			if (neeGuid == Guid.Empty)
			{
				return _texture.GetValidPath(path);
			}

			if (AssetsManager.EffectGuids.IsImageMatteEffect(neeGuid))
			{
				return _imageMatte.GetValidPath(path);
			}

			if (AssetsManager.EffectGuids.IsFilmLook(neeGuid))
			{
				return _filmLook.GetValidPath(path);
			}

			return String.Empty;
		}

		/// <summary>
		/// Every path it collects is prefixed with the config folder plus subfolder, so callers
		/// receive full paths.
		/// </summary>
		private class PropertyValueLoader
		{
			private string _xmlFileName;
			private string _xmlSubFolder;

			private List<string> _bitmapSDList = new List<string>();
			private List<string> _bitmapHDList = new List<string>();
			private List<string> _thumbnailList = new List<string>();
			private List<string> _bitmapPortraitList = new List<string>();
			private List<string> _thumbnailPortraitList = new List<string>();
			private bool _isLoaded;

			internal PropertyValueLoader(string xmlSubFolder, string xmlFileName)
			{
				_xmlSubFolder = xmlSubFolder.Replace('\\', Path.DirectorySeparatorChar);
				_xmlFileName = xmlFileName.Replace('\\', Path.DirectorySeparatorChar);
			}

			private void LoadXmlConfigFile()
			{
				// read once: a file with one resolution only would otherwise be read, and appended, again on every call
				if (_isLoaded)
				{
					return;
				}
				// Set before reading, so a missing or malformed file is not read again, and the
				// lists keep whatever was read before the error.
				_isLoaded = true;

				XmlTextReader reader = null;
				try
				{
					reader = new XmlTextReader(AppData.EffectsConfigFolder + _xmlSubFolder + _xmlFileName);
					// With no resolver, external DTDs or entities referenced by the file are not
					// fetched.
					reader.XmlResolver = null;

					string fontDir = AppData.EffectsConfigFolder + _xmlSubFolder;

					while (reader.Read())
					{
						XmlNodeType type = reader.NodeType;
						if (type == XmlNodeType.Element && reader.Name == "Value")
						{
							// Reads the children of one Value element until its end tag. List
							// positions stay aligned across Value elements as long as each element
							// has one entry of each kind.
							while (reader.Read())
							{
								string name = reader.Name;
								if (name == "Value" && reader.NodeType == XmlNodeType.EndElement)
								{
									break;
								}

								type = reader.NodeType;

								if (type == XmlNodeType.Element)
								{
									if (name == "Thumbnail")
									{
										_thumbnailList.Add(fontDir + reader.ReadElementContentAsString());
									}
									else if (name == "Thumbnail_P")
									{
										_thumbnailPortraitList.Add(fontDir + reader.ReadElementContentAsString());
									}
									else if (name == "Bitmap")
									{

										// "SD" and "Portrait" pick their own lists; any other
										// attribute value, including none, goes to HD.
										string resolution = reader.GetAttribute("resolution");
										if (resolution == "SD")
										{
											_bitmapSDList.Add(fontDir + reader.ReadElementContentAsString());
										}
										else if (resolution == "Portrait")
										{
											_bitmapPortraitList.Add(fontDir + reader.ReadElementContentAsString());
										}
										else
										{
											_bitmapHDList.Add(fontDir + reader.ReadElementContentAsString());
										}
									}
								}
							}
						}
					}
				}
				catch (XmlException)
				{
				}
				catch (FileNotFoundException)
				{
				}
				catch (DirectoryNotFoundException)
				{

				}
				catch (InvalidOperationException)
				{
				}
				catch (UriFormatException)
				{

				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
			}

			internal string GetBitmap(int index, bool isSD)
			{
				if (_bitmapHDList.Count == 0 || _bitmapSDList.Count == 0)
				{
					LoadXmlConfigFile();
				}

				// Portrait wins only for a 9x16 portrait current item and an index inside the
				// portrait list; otherwise SD is used when isSD, else HD. E.g. isSD with index 3
				// and two SD entries falls through to HD index 3, and an index past the HD list
				// gives an empty string.
				if (_bitmapPortraitList.Count != 0 &&  EditingSolution.Manager.CurrentItem.Setting.AspectRatio.Is9x16 && EditingSolution.Manager.CurrentItem.Setting.Resolution.IsPortraitVideo && index < _bitmapPortraitList.Count)
				{
					return _bitmapPortraitList[index];
				}

				if (isSD && index < _bitmapSDList.Count)
				{
					return _bitmapSDList[index];
				}

				if (index >= _bitmapHDList.Count)
				{
					return String.Empty;
				}

				return _bitmapHDList[index];
			}

			internal IList<string> GetThumbnail()
			{
				if (_thumbnailList.Count == 0)
				{
					LoadXmlConfigFile();
				}

				if (_thumbnailPortraitList.Count != 0 && EditingSolution.Manager.CurrentItem.Setting.AspectRatio.Is9x16 && EditingSolution.Manager.CurrentItem.Setting.Resolution.IsPortraitVideo)
				{
					return _thumbnailPortraitList;
				}

				return _thumbnailList;
			}

			internal int GetIndexByPath(string path)
			{
				if (_bitmapHDList.Count == 0 || _bitmapSDList.Count == 0)
				{
					LoadXmlConfigFile();
				}

				if (_bitmapPortraitList.Count != 0 && EditingSolution.Manager.CurrentItem.Setting.AspectRatio.Is9x16 && EditingSolution.Manager.CurrentItem.Setting.Resolution.IsPortraitVideo)
				{
					for (int i = 0; i < _bitmapPortraitList.Count; i++)
					{
						// A match is a path equal ignoring case, or an entry that contains the
						// path as a substring, so a bare file name matches too. The first hit
						// wins, and portrait, SD and HD are searched in that order.
						if( String.Compare(path, _bitmapPortraitList[i], true) == 0 || _bitmapPortraitList[i].Contains(path) )
						{
							return i;
						}
					}
				}

				for (int i = 0; i < _bitmapSDList.Count; i ++)
				{
					if( String.Compare(path, _bitmapSDList[i], true) == 0 || _bitmapSDList[i].Contains(path) )
					{
						return i;
					}
				}

				for (int i = 0; i < _bitmapHDList.Count; i++)
				{
					if (String.Compare(path, _bitmapHDList[i], true) == 0 || _bitmapHDList[i].Contains(path))
					{
						return i;
					}
				}

				// No match falls back to index 0 rather than an error value.
				return 0;
			}

			internal string GetValidPath(string path)
			{
				string newPath = path;
				int index = path.IndexOf(_xmlSubFolder);
				// Only paths that contain the subfolder but not the current config folder are
				// rebased, e.g. <old>\Effects\ImageMatte\a.png becomes EffectsConfigFolder +
				// \Effects\ImageMatte\a.png; other paths are returned unchanged.
				if (index >= 0 && path.IndexOf(AppData.EffectsConfigFolder) < 0)
				{
					newPath = AppData.EffectsConfigFolder + path.Substring(index);
				}

				return newPath;
			}
		}
	}
}
