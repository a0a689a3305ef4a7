// Stand-in for the install registry (native SolutionExplorerCLI): which Ellemex applications are installed and where, with none installed.
using System;

namespace SolutionExplorerCLI
{
    public enum ApplicationID
    {
        APPID_Video,
        APPID_BasicPiPMgr,
        APPID_MagicMovieMgr
    }

    /// <summary>The process asking the registry.</summary>
    public enum ProcessList
    {
        CopyTheFilm
    }

    public class SEGenericException : Exception
    {
        public SEGenericException(string message)
            : base(message)
        {
        }
    }

    public class ApplicationInstallationInfo
    {
        public string AppVersion { get; set; }
        public string InstallationPath { get; set; }
    }

    /// <summary>No application is installed here: asking for one's installation fails.</summary>
    public class SolutionExplorer
    {
        public bool IsInstalledApp(int applicationId)
        {
            return false;
        }

        public ApplicationInstallationInfo this[int applicationId]
        {
            get { throw new SEGenericException("Application " + applicationId + " is not installed."); }
        }
    }

    public static class SEFactory
    {
        public static SolutionExplorer CreateSolutionExplorerInstance(int process)
        {
            return new SolutionExplorer();
        }
    }
}
