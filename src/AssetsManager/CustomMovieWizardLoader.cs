/*
 * Scans the configured custom theme folder and turns each immediate subfolder into one bonus movie
 * theme asset, collected in a list exposed through AssetList. Load walks the subfolders, picks the
 * template files with a .nmwt or .nmwt2 extension, and reads the MetaInfo block of each with a
 * forward-only XML reader. Metadata such as name, author and category is written onto the one
 * asset shared by every template in the folder, so a later file overwrites values from an earlier
 * one. Each template that parses without a caught exception adds its own configuration. Call Load
 * before reading AssetList; each call rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SelleVan.Assets.Interface;
using SelleVan.Editing;

namespace SelleVan.AssetsManager
{
    internal class CustomMovieWizardLoader
    {
        public void	Load()
        {
            // Clearing first means a missing or empty theme folder leaves AssetList empty rather
            // than holding results of an earlier call.
            _assetList.Clear();

			string path = EditingSolution.Configuration.MovieWizard.CustomThemePath;
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }

            // Only immediate subfolders are visited: deeper nesting is not searched, and loose
            // files directly under the theme path are ignored.
            string[] directoryList = Directory.GetDirectories(path);
            if (directoryList.Length == 0)
            {
                return;
            }

            foreach (string current in directoryList)
            {
                string[] fileList = Directory.GetFiles(current);
                if (fileList.Length == 0)
                {
                    continue;
                }

                IList<string> nmwtList = new List<string>();
                foreach (string currentFile in fileList)
                {
                    string ext = Path.GetExtension(currentFile);
                    // Path.GetExtension includes the leading dot and the comparison ignores case,
                    // so "Theme.NMWT2" matches.
                    if (string.Compare(ext, ".nmwt2", StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare(ext, ".nmwt", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        nmwtList.Add(currentFile);
                    }
                }

                // A folder with files but no matching template still yields an asset, with no
                // configurations added. Name keeps its initial value unless a Name element is
                // read, and Category stays "Bonus Themes" unless a Category element replaces it.
                MovieThemeAsset asset = new MovieThemeAsset("Dummy");
                asset.Category = "Bonus Themes";
                asset.CanUse = true;
                asset.IsBonus = true;
                foreach (string nmwt in nmwtList)
                {
                    XmlTextReader reader = new XmlTextReader(nmwt);
                    // With a null XmlResolver the reader does not fetch external resources such as
                    // DTDs referenced by the template.
                    reader.XmlResolver = null;
                    // MoveToContent skips the XML declaration and leading comments, so
                    // ReadToDescendant starts from the root element.
                    reader.MoveToContent();

                    MovieThemeConfig config = new MovieThemeConfig();
                    // This random Guid is kept when the file has no GUID element.
                    config.Guid = Guid.NewGuid();

                    // A template without a MetaInfo element still gets a configuration with only
                    // TemplateFile and IsHd set.
                    if (reader.ReadToDescendant("MetaInfo") == true)
                    {
						try
						{
							// The inner loop reads nodes until the closing MetaInfo tag, and the
							// outer loop then moves to any sibling MetaInfo block and repeats, so
							// several blocks all feed the same asset and configuration.
							do
							{
								while (reader.Read() == true)
								{
									string currentName = reader.Name;

									if (currentName == "MetaInfo" && reader.NodeType == XmlNodeType.EndElement)
									{
										break;
									}

									switch (reader.NodeType)
									{
										case XmlNodeType.Element:
                                            {
                                                if (currentName == "Name")
                                                {
                                                    asset.Name = reader.ReadElementContentAsString();
                                                }
                                                else if (currentName == "Category")
                                                {
                                                    asset.Category = reader.ReadElementContentAsString();
                                                }
                                                else if (currentName == "GUID")
                                                {
                                                    string guid = reader.ReadElementContentAsString();
                                                    // Text that is not a valid Guid throws
                                                    // FormatException, which is caught below and drops
                                                    // this template's configuration.
                                                    config.Guid = new Guid(guid);
                                                }
                                                else if (currentName == "ThumbnailFile")
                                                {
                                                    string path1 = reader.ReadElementContentAsString();
                                                    // The path is taken relative to the theme folder;
                                                    // Path.Combine returns the second part unchanged if
                                                    // it is already rooted.
                                                    path1 = Path.Combine(current, path1);
                                                    config.Thumbnail = new FrameSource(path1);
                                                }
                                                else if (currentName == "Variant")
                                                {
                                                    // Only Variant elements with type "Resolution" are
                                                    // read; the content is split on commas and its third
                                                    // field picks the aspect ratio.
                                                    if (reader.GetAttribute("type") == "Resolution")
                                                    {
                                                        var pars = reader.ReadElementContentAsString().Split(',');
                                                        // With fewer than three fields the aspect ratio is
                                                        // left unchanged. For "x,y,9:16" the third field
                                                        // gives 9/16 = 0.5625 and marks the asset portrait,
                                                        // and since the flag is never reset, one portrait
                                                        // template makes the whole asset portrait.
                                                        if (pars.Length > 2)
                                                        {
                                                            if (pars[2] == "16:9")
                                                            {
                                                                config.AspectRatio = 1.7777777777777777;
                                                            }
                                                            else if (pars[2] == "9:16")
                                                            {
                                                                config.AspectRatio = 0.5625;
                                                                asset.IsPortrait = true;
                                                            }
                                                            else
                                                            {
                                                                // Any other third field, for instance "4:3" or
                                                                // "1:1", falls back to 4/3.
                                                                config.AspectRatio = 1.3333333333333333;
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (currentName == "DefaultAuthoringMenu")
                                                {
                                                    config.DefaultAuthoringMenu = reader.ReadElementContentAsString();
                                                }
                                                else if (currentName == "Label")
                                                {
                                                    config.Label = reader.ReadElementContentAsString();
                                                }
                                                else if (currentName == "PackageAffiliation")
                                                {
                                                    // Non-numeric content here or in SortPriority ends
                                                    // in one of the caught exceptions.
                                                    asset.PackageAffiliation = reader.ReadElementContentAsInt();
                                                }
                                                else if (currentName == "Author")
                                                {
                                                    asset.Author = reader.ReadElementContentAsString();
                                                }
                                                else if (currentName == "SortPriority")
                                                {
                                                    asset.SortPriority = reader.ReadElementContentAsDouble();
                                                }
                                            }
											break;

										default:
											break;
									}
								}
							}
							while (reader.ReadToNextSibling("MetaInfo") == true);
						}
						catch (FileNotFoundException) { continue; }
						catch (DirectoryNotFoundException) { continue; }
						catch (ArgumentException) { continue; }
						catch (FormatException) { continue; }
						catch (InvalidOperationException) { continue; }
						catch (NotSupportedException) { continue; }
						catch (XmlException) { continue; }
						finally
						{
							// A continue in any catch still runs this finally, so the reader is
							// closed and the rest of the loop body is skipped. That leaves no
							// configuration for this file, while asset fields already read from it
							// stay set.
							if (reader != null) reader.Close();
						}
                    }

                    config.TemplateFile = nmwt;
                    // Every configuration is flagged HD regardless of the aspect ratio read.
                    config.IsHd = true;

                    asset.AddConfiguration(config);
                }

                _assetList.Add(asset);
            }
        }

        /// <summary>
        /// Returns the same list instance that Load clears and refills, so a caller holding it sees
        /// the contents of the next Load.
        /// </summary>
        public IList<Asset> AssetList
        {
            get { return _assetList; }
        }
        IList<Asset> _assetList = new List<Asset>();
    }
}
