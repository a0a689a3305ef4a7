using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Threading;
using SelleVan.Editing;
using SelleVan.Editing.Interface;
using System.Windows;
using SelleVan.Utilities.ExternalFunction;
using Ellemex.License;

namespace SelleVan.Utilities
{
  public static class EllemexLicenseProxy
  {
    /// <summary>
    /// Never assigned or read in this class.
    /// </summary>
    private static Action _action;

    public static string GetWebLink(WebLinkId id)
    {
      IWebLink webLink = new CWebLinkAdapter(id, CultureInfo.CurrentCulture);
      // A constructor never yields null, so the else branch is unreachable as written.
      if (webLink != null)  // should not be null, but there was a situation with nevc
        return webLink.GetURL();
      else
        return null;
    }

    /// <summary>
    /// Asks the licence manager to open the shop page of the link; false when no licence manager
    /// is reachable.
    /// </summary>
    public static bool OpenWebLink(WebLinkId id)
    {
      ILicenseManager licenseManager = null;
      if (Router.ExternalFunctionManager != null)
        if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
          return licenseManager.OpenWebLink((int)id);
      return false;
    }

    public static CultureInfo Language
    {
        get
        {
            // use language from Ellemex.License, fallback to .NET default mechanism implicitly
            bool isInitialized = Global.IsEllemexLicenseInitializedByEllemexApplication();
            if(isInitialized)
            {
                try
                {
                    // Despite the variable name this holds the language culture; a null result
                    // falls through to the current culture.
                    var advertisingSession =  CAdvertisingSessionAdapter.GetLanguage();
                    if(advertisingSession != null)
                        return advertisingSession;
                } catch (ArgumentException) 
                {
                    // case advertismentSession initiallized with Language = "xxx", '(InnerException = {"Language 'xxx' is not supported."})'
                }
            }
            // Also reached when the licence was not initialised by an application, so callers
            // always get a non-null culture.
            return CultureInfo.CurrentCulture;
        }
    }

    /// <summary>
    /// Marshals itself onto the application dispatcher, so it may be called from any thread;
    /// Application.Current must exist.
    /// </summary>
    public static void ResetAdvertiseSession()
    {
      // we need to be in the UI-thread
      if (Dispatcher.CurrentDispatcher == Application.Current.Dispatcher)
      {
        ILicenseManager licenseManager = null;
        if (Router.ExternalFunctionManager != null)
          if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
            licenseManager.ResetAdvertiseSession();
      }
      else
      {
        // Invoke is synchronous, so the caller blocks until the reset has run on the UI thread;
        // calling this while the UI thread waits on the caller would deadlock.
        Application.Current.Dispatcher.Invoke(new Action(() => ResetAdvertiseSession()));
      }
    }

    /// <summary>
    /// Get limitation value
    /// </summary>
    /// <param name="id"></param>
    /// <returns>0 if limitation is enabled, 1 other wise</returns>
    public static int GetLimitationValue(LicenseLimitationId id)
    {
        return GetLimitationValue(id, false);
    }

    /// <summary>
    /// Get limitation value
    /// </summary>
    /// <param name="id"></param>
    /// <param name="consume">if true then consume limitation</param>
    /// <returns>0 if limitation is enabled, 1 other wise</returns>
    public static int GetLimitationValue(LicenseLimitationId id, bool consume)
    {
      ILicenseManager licenseManager = null;
      if (Router.ExternalFunctionManager != null)
        if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
            return licenseManager.GetLimitation(id, consume);
      // Without a licence manager every limitation reports 1, meaning the feature is treated as
      // available.
      return 1;
    } 

    /// <summary>
    /// Get limitation value
    /// </summary>
    /// <param name="id"></param>
    /// <param name="consume">if true then consume limitation</param>
    /// <returns>0 if limitation is enabled, 1 other wise</returns>
    public static int GetLimitationValue(LicenseLimitationId id, bool consume, bool showAdvertise)
    {
        ILicenseManager licenseManager = null;
        if (Router.ExternalFunctionManager != null)
            if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
            {
                // 0 means the limitation applies; any other value skips the message entirely.
                int value = licenseManager.GetLimitation(id, consume);
                if (value == 0)
                {
                    if (showAdvertise)
                    {
                        // Publishing false before and true after brackets the modal limitation
                        // dialog so listeners can suspend and resume around it.
                        EditingSolution.GetEvent<EditingDialogShowedEvent>().Publish(new EditingDialogShowedEventArgs(null, false));
                        licenseManager.ShowLimitationMessage(id, IntPtr.Zero);
                        // Re-read without consuming, because the dialog may have changed the
                        // licence, for example by registering a full version.
                        value = licenseManager.GetLimitation(id, false);
                        EditingSolution.GetEvent<EditingDialogShowedEvent>().Publish(new EditingDialogShowedEventArgs(null, true));
                    }
                }
                return value;
            }
        return 1;
    } 

    public static int ShowLimitationMessage(LicenseLimitationId id, IntPtr parentWindowHandle)
    {
      ILicenseManager licenseManager = null;
      if (Router.ExternalFunctionManager != null)
        if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
        {
            EditingSolution.GetEvent<EditingDialogShowedEvent>().Publish(new EditingDialogShowedEventArgs(null, false));
            licenseManager.ShowLimitationMessage(id, parentWindowHandle);
            EditingSolution.GetEvent<EditingDialogShowedEvent>().Publish(new EditingDialogShowedEventArgs(null, true));
            // Returns the state after the dialog closes, not before, so a caller can proceed if
            // the user unlocked the feature.
            return licenseManager.GetLimitation(id, false);
        }
      return 1;
    } 

    /// <summary>
    /// Get limitation value ignoring current application
    /// </summary>
    /// <param name="id"></param>
    /// <returns>0 if limitation is enabled, 1 other wise</returns>
    public static int GetLimitationGlobalValue(LicenseLimitationId id)
    {
      ILicenseManager licenseManager = null;
      if (Router.ExternalFunctionManager != null)
        if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
          return licenseManager.GetLimitationGlobal(id);
      return 1;
    } 

    /// <summary>
    /// Check if a limitation can be used
    /// </summary>
    /// <param name="limitations"></param>
    /// <returns>true if a limitation can be used</returns>
    public static bool VerifyLimitations(LicenseLimitationId[] limitations)
    {
      // A null array means nothing to check and passes; an empty array also passes because the
      // loop never runs.
      if (limitations == null)
        return true;
      ILicenseManager licenseManager = null;
      if (Router.ExternalFunctionManager != null)
        if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
        {
          foreach (LicenseLimitationId id in limitations)
          {
            // Stops at the first limitation that applies, so the remaining ids are not queried.
            if (licenseManager.GetLimitation(id) == 0)
              return false;
          }
        }
      return true;
    } 

    public static Dictionary<LicenseLimitationId, int> GetLimitationValues(Collection<LicenseLimitationId> limitations)
    {
        return GetLimitationValues(limitations, false);
    }

    public static Dictionary<LicenseLimitationId, int> GetLimitationValues(Collection<LicenseLimitationId> limitations, bool showAdvertise)
    {
      // Returns null rather than an empty dictionary for null or empty input; callers must handle
      // both.
      if (limitations == null || limitations.Count == 0)
        return null;
      int count = limitations.Count;
      // Without a licence manager the dictionary comes back empty, not filled with 1s, unlike the
      // single-value overloads.
      Dictionary<LicenseLimitationId, int> result = new Dictionary<LicenseLimitationId, int>(count);
      ILicenseManager licenseManager = null;
      if (Router.ExternalFunctionManager != null)
        if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
          foreach (LicenseLimitationId id in limitations)
            result[id] = licenseManager.GetLimitation(id, showAdvertise);
      return result;
    } // GetLimitationValues()
    
    /// <summary>
    /// Check whether license limitations changed 
    /// </summary>
    /// <param name="limitations">eariler checked limitations</param>
    /// <returns>true, if license limitations changed</returns>
    /// <remarks>
    /// This function gets an object to the interface ILicenseManager
    /// </remarks>
    public static bool CheckLicenseChanged(Dictionary<LicenseLimitationId, int> limitations)
    {
        // With nothing recorded or no licence manager available, no change is reported.
        if (limitations == null || limitations.Count == 0)
            return false;

        // Check license limitation   
        if (Router.ExternalFunctionManager == null)
            return false;

        ILicenseManager license = Router.ExternalFunctionManager.GetLicenseManager();
        if (license == null)
            return false;
 
        foreach (KeyValuePair<LicenseLimitationId, int> limitation in limitations)
        {
            // Compares against a non-consuming read; any single differing value counts as a
            // change, for example a stored 0 now returning 1.
            if (limitation.Value != license.GetLimitation(limitation.Key))
                return true;
        }

        return false;
    } // CheckLicenseChanged()
    
    /// <summary>
    /// Check whether this application is allowed under the currently loaded license
    /// </summary>
    /// <param name="applicationId">Ellemex application for which the license limitations are to be verified</param>
    /// <returns>True if application is allowed, otherwise false</returns>
    public static bool IsApplicationAllowed(EllemexApplicationId applicationId)
    {
      ILicenseManager licenseManager = null;
      if (Router.ExternalFunctionManager != null)
        if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
          return licenseManager.IsApplicationAllowed(applicationId);
      // Allowed by default when no licence manager is reachable.
      return true;
    } // IsApplicationAllowed()

    public static EllemexApplicationVariant GetApplicationVariant()
    {
      ILicenseManager licenseManager = null;
      if (Router.ExternalFunctionManager != null)
        if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
          return licenseManager.GetApplicationVariant();
      // Callers must expect Undefined whenever no licence manager is reachable.
      return EllemexApplicationVariant.NAV_Undefined;
    } // GetApplicationVariant()

    public static bool IsLimitationVisible(LicenseLimitationId id)
    {
      ILicenseManager licenseManager = null;
      if (Router.ExternalFunctionManager != null)
        if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
          return licenseManager.IsLimitationVisible(id);
      // Visible by default without a licence manager.
      return true;
    } // IsLimitationVisible()

    /// <summary>
    /// Check whether this application is trial, should not be used to disable features! 
    /// </summary>
    /// <returns>True if application is a trial version, otherwise false</returns>
    public static bool IsTrialVersion()
    {
      ILicenseManager licenseManager = null;
      if (Router.ExternalFunctionManager != null)
        if ((licenseManager = Router.ExternalFunctionManager.GetLicenseManager()) != null)
          return licenseManager.IsTrialVersion();
      // Reports a full version when no licence manager is reachable, which is one reason it must
      // not gate features.
      return false;
    }
  }
}
