/*
 * Reports whether licensed content packages are installed by querying a COM content-status
 * interface, which is created lazily from a master object the first time a check needs it. The
 * three Is...Missing methods run fixed lists of application ids through IsApplicationInstalled and
 * stop at the first one that is absent. They cache the yes/no answer and store the web link id for
 * that package. A caller later reads that id from a Missing...Id property and passes it to
 * OpenWebLink. One shared instance holds the COM objects until DeInit releases them, and the next
 * check creates them again through Init.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

using ACMELib;
using Ellemex.License;

using SelleVan.Common;

namespace SelleVan.Utilities
{
    public class ContentLicenseChecker
    {
        private static ContentLicenseChecker _instance;

        private IACMEmaster _acmeMaster;
        private IACMEcontentStatus _acmeContentStatus;

        /// <summary>
        /// Link ids of the first missing package in each group. Only the matching Is...Missing
        /// method sets them. A value of -1 means nothing was found missing or no check has run yet,
        /// and OpenWebLink treats -1 as nothing to open.
        /// </summary>
        private int _missingSampleOrEffectId = -1;
        private int _missingPiPId = -1;
        private int _missingMovieThemeId = -1;

        /// <summary>
        /// Null means the group has not been checked yet. Once set, these are never cleared, so
        /// each group queries the COM interface at most once per process and later installs or
        /// removals are not seen.
        /// </summary>
        private static bool? _isSampleOrEffectMissing;
        private static bool? _isPiPMissing;
        private static bool? _isMovieThemeMissing;


        private ContentLicenseChecker()
            {
            }

        public static ContentLicenseChecker Instance
            {
            get
                {
                if (_instance == null)
                    {
                    _instance = new ContentLicenseChecker();
                    }
                return _instance;
                }
            }

        public int MissingSampleOrEffectId
            {
            get { return _missingSampleOrEffectId; }
            }

        public int MissingPiPId
            {
            get { return _missingPiPId; }
            }

        public int MissingMovieThemeId
            {
            get { return _missingMovieThemeId; }
            }


        /// <summary>
        /// Creates the COM objects only when both fields are null, so Init does nothing once the
        /// master object exists. A COMException or ArgumentException is traced and swallowed, and
        /// the fields stay as far as creation got. The callers' null checks on the status interface
        /// cover that case.
        /// </summary>
        public void Init()
            {
            if (_acmeMaster == null && _acmeContentStatus == null)
                {
                try
                    {
                    _acmeMaster = new ACMEmasterClass();
                    _acmeMaster.SetGenerationAndVersion(2028, 1043);
                    _acmeContentStatus = _acmeMaster.GetContentStatusInterface();
                    }
                catch (COMException ex)
                    {
                    NVTrace.ExceptionOutput(ex);
                    }
                catch (ArgumentException ae)
                    {
                    NVTrace.ExceptionOutput(ae);
                    }
                }
            }

        /// <summary>
        /// Releases the status interface before the master that produced it and nulls both fields,
        /// so the next check runs Init again. The cached yes/no answers are kept.
        /// </summary>
        public void DeInit()
            {
            if (_acmeContentStatus != null)
                {
                if (Marshal.IsComObject(_acmeContentStatus)) Marshal.ReleaseComObject(_acmeContentStatus);
                _acmeContentStatus = null;
                }
            if (_acmeMaster != null)
                {
                if (Marshal.IsComObject(_acmeMaster)) Marshal.ReleaseComObject(_acmeMaster);
                _acmeMaster = null;
                }
            }

        /// <summary>
        /// Checks five packages in a fixed order and stops at the first one that is not installed,
        /// so the stored id names only that first gap. For example, if the first package is present
        /// but the second is absent, the result is true and MissingSampleOrEffectId becomes
        /// MenuFrame. A cached answer is returned without touching the stored id.
        /// </summary>
        public bool IsSampleOrEffectMissing()
            {
            if (!_isSampleOrEffectMissing.HasValue)
                {
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOEMO))
                    {
                    _isSampleOrEffectMissing = true;
                    _missingSampleOrEffectId = (int)WebLinkId.MenuColorOverlay;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHODST))
                    {
                    _isSampleOrEffectMissing = true;
                    _missingSampleOrEffectId = (int)WebLinkId.MenuFrame;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOFLR))
                    {
                    _isSampleOrEffectMissing = true;
                    _missingSampleOrEffectId = (int)WebLinkId.MenuFlowerOverlay;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOSHE))
                    {
                    _isSampleOrEffectMissing = true;
                    _missingSampleOrEffectId = (int)WebLinkId.MenuShape;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOSMP))
                    {
                    _isSampleOrEffectMissing = true;
                    _missingSampleOrEffectId = (int)WebLinkId.MenuSample;
                    return true;
                    }
                // All five packages are present, so MissingSampleOrEffectId stays -1.
                _isSampleOrEffectMissing = false;
                return false;
            }
            return _isSampleOrEffectMissing.GetValueOrDefault();
            }

        /// <summary>
        /// A single package decides this group; when it is absent, the id is set to the HTML
        /// package link.
        /// </summary>
        public bool IsPiPMissing()
            {
            if (!_isPiPMissing.HasValue)
                {
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOTHB))
                    {
                    _isPiPMissing = true;
                    _missingPiPId = (int)WebLinkId.MenuHtmlPackage;
                    return true;
                    }
                _isPiPMissing = false;
                return false;
                }

            return _isPiPMissing.GetValueOrDefault();
            }

        /// <summary>
        /// Nine packages are checked in order. The first four map to their own links, but the last
        /// five all map to MenuMenuTemplateVol1, so the id alone does not tell which of those five
        /// is missing.
        /// </summary>
        public bool IsMovieThemeMissing()
            {
            if (!_isMovieThemeMissing.HasValue)
                {
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOINC))
                    {
                    _isMovieThemeMissing = true;
                    _missingMovieThemeId = (int)WebLinkId.MenuInterstitial;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOIND))
                    {
                    _isMovieThemeMissing = true;
                    _missingMovieThemeId = (int)WebLinkId.MenuIndexthumbnail;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOLMH))
                    {
                    _isMovieThemeMissing = true;
                    _missingMovieThemeId = (int)WebLinkId.MenuSceneselectionMenu;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOMNU))
                    {
                    _isMovieThemeMissing = true;
                    _missingMovieThemeId = (int)WebLinkId.MenuNewMenuTemplate;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOMVN))
                    {
                    _isMovieThemeMissing = true;
                    _missingMovieThemeId = (int)WebLinkId.MenuMenuTemplateVol1;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOMV5))
                    {
                    _isMovieThemeMissing = true;
                    _missingMovieThemeId = (int)WebLinkId.MenuMenuTemplateVol1;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHOMV4))
                    {
                    _isMovieThemeMissing = true;
                    _missingMovieThemeId = (int)WebLinkId.MenuMenuTemplateVol1;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHON2V5))
                    {
                    _isMovieThemeMissing = true;
                    _missingMovieThemeId = (int)WebLinkId.MenuMenuTemplateVol1;
                    return true;
                    }
                if (!IsApplicationInstalled(EllemexApplicationId.APP_BHO_NVAI))
                    {
                    _isMovieThemeMissing = true;
                    _missingMovieThemeId = (int)WebLinkId.MenuMenuTemplateVol1;
                    return true;
                    }
                _isMovieThemeMissing = false;
                return false;
                }
            return _isMovieThemeMissing.GetValueOrDefault();
            }

        /// <summary>
        /// Reads the status bits for a whole package family and tests the requested flag. For
        /// example, a status of 6 tested against flag 2 gives 6 &amp; 2 = 2, so the result is true.
        /// When the interface is unavailable or the call throws, the status stays 0 and the result
        /// is false for every flag.
        /// </summary>
        public bool CheckContentPackage(ACMEPackageFamilies type, ACMEPackageStatusFlags stFlag)
            {
            // Lazy creation runs again here, so checks also work before any explicit Init and
            // after DeInit.
            if (_acmeMaster == null || _acmeContentStatus == null)
                {
                Init();
                }

            uint pkgStatus = 0;
            try
                {
                if (_acmeContentStatus != null)
                    pkgStatus = _acmeContentStatus.GetPackageStatus((uint)type);
                }
            catch (COMException ex)
                {
                NVTrace.ExceptionOutput(ex);
                }
            catch (ArgumentException ae)
                {
                NVTrace.ExceptionOutput(ae);
                }

            return (pkgStatus & (uint)stFlag) != 0;
            }

        /// <summary>
        /// Because the status starts at 0, an unavailable interface or a failed query leaves bit 4
        /// clear and the application counts as installed. For example, status 5 gives 5 &amp; 4 = 4
        /// and reports not installed, while status 3 reports installed.
        /// </summary>
        public bool IsApplicationInstalled(EllemexApplicationId appId)
            {
            if (_acmeMaster == null || _acmeContentStatus == null)
                {
                Init();
                }

            uint appStatus = 0;
            try
                {
                if (_acmeContentStatus != null)
                    appStatus = _acmeContentStatus.GetSinglePackageStatus(appId);
                }
            catch (COMException ex)
                {
                NVTrace.ExceptionOutput(ex);
                }
            catch (ArgumentException ae)
                {
                NVTrace.ExceptionOutput(ae);
                }

            // if the status flag 0x4 is not set, the app is installed
            return ((appStatus & 4u) == 0);
            }

        /// <summary>
        /// The -1 "nothing missing" value returns at once. A Win32Exception is traced only for the
        /// no-default-browser code, and every other exception, including other Win32 codes, is
        /// swallowed so a failed launch never reaches the caller.
        /// </summary>
        public void OpenWebLink(int webLinkId)
            {
            if (webLinkId == -1)
                {
                return;
                }
            try
                {
                LicenseHelper.OpenWebLink((Ellemex.License.WebLinkId)webLinkId);
                }
            catch (Win32Exception exp)
                {
                if (exp.ErrorCode == -2147467259)  // User has not a default browser
                    {
                    NVTrace.DebugOutput("No browser found.");
                    }
                }
            catch
                {
                }
            }
        }
}
