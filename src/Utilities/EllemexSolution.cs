using System;
using System.IO;
using System.Windows;

using Ellemex.License;
using SolutionExplorerCLI;

namespace SelleVan.Utilities
{
    public class EllemexSolution
    {
        private static readonly object _lock = new object();
        private static EllemexSolution _ellemexSolution;

        /// <summary>
        /// Starts empty and stays empty if the constructor fails before the path is computed.
        /// </summary>
        private string _basicPiPPackageInstallationPath = string.Empty;

        private bool _isMediaHubInstalled;
        private string _mediaHubPath;
        private string _nvVersion;
        private string _companyAddress;
        private string _copyRight;
        private string _tradeMark;


        private EllemexSolution()
        {
            try
            {
                SolutionExplorer solutionExplorer =
                    SEFactory.CreateSolutionExplorerInstance(
                        (int)ProcessList.CopyTheFilm);
                // Runs before the version and PiP lookups and catches its own errors, so the media
                // hub state is set even if those later lookups fail.
                GetMediaHubPath(solutionExplorer);

                ApplicationInstallationInfo appInfo =
                    solutionExplorer[
                        (int)ApplicationID.APPID_Video];
                _nvVersion = appInfo.AppVersion;

                _basicPiPPackageInstallationPath = solutionExplorer[(int)ApplicationID.APPID_BasicPiPMgr].
                    InstallationPath;

                // Drops the last path segment of the BasicPiPMgr installation path and appends
                // PiPWizard, so the wizard folder is a sibling of that segment.
                _basicPiPPackageInstallationPath = Path.GetDirectoryName(_basicPiPPackageInstallationPath);

                // The result ends with a directory separator, e.g. a BasicPiPMgr path X\Y gives
                // X\PiPWizard\.
                _basicPiPPackageInstallationPath = Path.Combine(_basicPiPPackageInstallationPath, "PiPWizard") + Path.DirectorySeparatorChar;
            }
            catch (SEGenericException e)
            {
                NVTrace.ExceptionOutput(e);
            }
            catch (TypeInitializationException)
            {
                // A failed type initialization is reported in a message box; all fields not yet
                // assigned keep their defaults.
                MessageBox.Show("Cannot find SolutionExplorer.dll.\r\n\r\nPlease reinstall the application.",
                                "Ellemex Video", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        public static EllemexSolution Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner one stops two
                // threads that both passed the outer check from each constructing one. If the
                // constructor throws an exception it does not catch, nothing is stored and the
                // next access tries again.
                if (_ellemexSolution == null)
                {
                    lock (_lock)
                    {
                        if (_ellemexSolution == null)
                        {
                            _ellemexSolution = new EllemexSolution();
                        }
                    }
                }

                return _ellemexSolution;
            }
        }

        public string BasicPiPPackageInstallationPath
        {
            get { return _basicPiPPackageInstallationPath; }
        }

        public bool IsMediaHubInstalled
        {
            get
            {
                return _isMediaHubInstalled;
            }
        }

        public string MediaHubPath
        {
            get { return _mediaHubPath; }
        }

        public string NVVersion
        {
            get
            {
                return _nvVersion;
            }
        }

        public string CompanyAddress
        {
            get
            {
                // Because the check is IsNullOrEmpty, a load that fails or returns an empty string
                // is repeated on every access; one load fills all three strings.
                if (string.IsNullOrEmpty(_companyAddress))
                    GetCompanyString();
                return _companyAddress;
            }
        }

        public string Copyright
        {
            get
            {
                if (string.IsNullOrEmpty(_copyRight))
                    GetCompanyString();
                return _copyRight;
            }
        }

        public string TradeMark
        {
            get
            {
                if (string.IsNullOrEmpty(_tradeMark))
                    GetCompanyString();
                return _tradeMark;
            }
        }

        private void GetMediaHubPath(SolutionExplorer solutionExplorer)
        {
            // Reset first so any failure reads as not installed; if the indexer throws after
            // IsInstalledApp returned true, the flag stays true with a null path.
            _isMediaHubInstalled = false;
            _mediaHubPath = null;

            int appID = (int)ApplicationID.APPID_MagicMovieMgr;
            try
            {
                if (solutionExplorer.IsInstalledApp(appID))
                {
                    _isMediaHubInstalled = true;
                    _mediaHubPath = solutionExplorer[appID].InstallationPath;
                }
            }
            catch (SEGenericException e)
            {
                NVTrace.ExceptionOutput(e);
            }
        }

        private void GetCompanyString()
        {
            try
            {

                CCompanyDataAdapter oItem = new CCompanyDataAdapter();
                _companyAddress = oItem.GetCompanyRelatedString(EllemexCompanyStringID.ITEM_ADDRESS);
                _copyRight = oItem.GetCompanyRelatedString(EllemexCompanyStringID.ITEM_COPYRIGHT1);
                _tradeMark = oItem.GetCompanyRelatedString(EllemexCompanyStringID.ITEM_SPECIAL);
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed; strings assigned before the failure keep
                // their values.
                NVTrace.ExceptionOutput(e);
            }
        }
    }
}
