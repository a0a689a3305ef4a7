// Stand-in for the Ellemex licence library (Ellemex.License): its ids, web links, language and company data, with no licence initialised and none granted.
using System.Globalization;

namespace Ellemex.License
{
    public enum LicenseLimitationId
    {
        LL_Zero,
        LicenseLimitationId_Undefined,
        UnKnown,
        DirectorMode,
        SeamlessMusicMode,
        MyEffects,
        SELLEVAN_ASSPACK_SAMPLES_AUDIOLIBRARY_SONGS,
        LL_AllowedNrOfEfFxEffectsInEffectsTab,
        ExpressLicenseDisallowedEffect,
        VideoEffect,
        AudioEffect,
        EssentialVideoEffectNum,
        EssentialVideoFilter,
        AdvancedVideoFilter,
        StablizeVideoEffect,
        FilmLookEffect,
        NativeTiltShiftEffect,
        TiltShiftEffect,
        EssentialAudioEffectNum,
        EssentialAudioFilter,
        AdvancedAudioFilter,
        EssentialTransition,
        AdvancedTransition,
        EssentialTextEffect,
        AdvancedTextEffect
    }

    public enum EllemexApplicationId
    {
        APP_BHOEMO,
        APP_BHODST,
        APP_BHOFLR,
        APP_BHOSHE,
        APP_BHOSMP,
        APP_BHOTHB,
        APP_BHOINC,
        APP_BHOIND,
        APP_BHOLMH,
        APP_BHOMNU,
        APP_BHOMVN,
        APP_BHOMV5,
        APP_BHOMV4,
        APP_BHON2V5,
        APP_BHO_NVAI
    }

    public enum EllemexApplicationVariant
    {
        NAV_Undefined,
        Essential,
        Essentials = Essential
    }

    public enum WebLinkId
    {
        MenuColorOverlay,
        MenuFrame,
        MenuFlowerOverlay,
        MenuShape,
        MenuSample,
        MenuHtmlPackage,
        MenuInterstitial,
        MenuIndexthumbnail,
        MenuSceneselectionMenu,
        MenuNewMenuTemplate,
        MenuMenuTemplateVol1
    }

    public enum EllemexCompanyStringID
    {
        ITEM_ADDRESS,
        ITEM_COPYRIGHT1,
        ITEM_SPECIAL
    }

    public static class Global
    {
        /// <summary>No Ellemex application has initialised the licence library here.</summary>
        public static bool IsEllemexLicenseInitializedByEllemexApplication()
        {
            return false;
        }
    }

    public static class CAdvertisingSessionAdapter
    {
        /// <summary>The language of the advertising session; null, as no session was opened.</summary>
        public static CultureInfo GetLanguage()
        {
            return null;
        }
    }

    public interface IWebLink
    {
        string GetURL();
    }

    public class CWebLinkAdapter : IWebLink
    {
        public CWebLinkAdapter(WebLinkId id, CultureInfo culture)
        {
        }

        /// <summary>Null: the licence library has no shop address for any link here.</summary>
        public string GetURL()
        {
            return null;
        }
    }

    public class CCompanyDataAdapter
    {
        /// <summary>Empty: no company data is installed with the licence library here.</summary>
        public string GetCompanyRelatedString(EllemexCompanyStringID id)
        {
            return string.Empty;
        }
    }
}
