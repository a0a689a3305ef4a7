/*
 * Sorts effect, filter, transition and text GUIDs into fixed lists and answers membership
 * questions about them. These include an effect's category, whether it is layered topmost or
 * bottommost, whether portrait mode blocks it, and which license limitation governs it. Questions
 * about stabilizing, fast/slow motion, film look and tilt-shift are passed to an NFX
 * effect-identify object, which is created on first use and cached in a static field. License
 * checks start in GetLimitationId, which maps an id and media type to a LicenseLimitationId. The
 * IsEssentialLicenseAllowed overloads then either test the id against the express-essential lists
 * or ask LicenseHelper for that limitation's value and visibility. The express-essential flag is
 * static state read on every later check, so SetExpressEssentialVersion should run before those
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SelleVan.Common;

using NFX;
using Ellemex.License;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Every member is static, so the lists, the cached identify object and the express flag are
    /// shared by all callers in the process.
    /// </summary>
    public static class EffectGuids
    {
        /// <summary>
        /// These two ids form _basicEffectGuids, so IsBasicEffect is true only for them;
        /// LinearTransformEffect's value also appears as a literal in _essentialVideoFilters.
        /// </summary>
        public static readonly Guid LinearTransformEffect = new Guid("52F11589-C16B-4465-A33A-930F55F9C8B4");
        public static readonly Guid AudioLevelEffect = new Guid("0152F9EF-CD33-48a4-8650-F9B41826A444");
        public static readonly Guid PanAndZoomLinearEffect = new Guid("C002C05C-9C9F-4d39-BEF3-DDAB1E536848");
        public static readonly Guid MaskCrossfadeEffect = new Guid("237D916C-CFCC-47a8-A6FD-717680A51ACD");
        public static readonly Guid ImageMatte = new Guid("6B2891FE-55B6-4475-B928-7671208876C2");
        /// <summary>
        /// Only this base id is in _advancedAudioFilters. All four noise-reduction ids are in
        /// _noiseReductionEffects, so the Max/Med/Min variants are not advanced audio filters.
        /// </summary>
        public static readonly Guid NoiseReductionEffect = new Guid("{A0437D64-C321-4703-AE63-BEEC8A80F433}");
        public static readonly Guid NoiseReductionMaxEffect = new Guid("{69e52d08-772a-4732-886c-7aab4b4975ab}");
        public static readonly Guid NoiseReductionMedEffect = new Guid("{63b90b2b-af9d-4966-9fcd-eaf283b0ca7b}");
        public static readonly Guid NoiseReductionMinEffect = new Guid("{2c539798-ff21-4c0b-8438-924c27737a18}");

        /// <summary>
        /// RogBlurText and StaticText have the same values as literals in _essentialTextEffects, so
        /// GetLimitationId maps them to EssentialTextEffect; the other text ids here fall to
        /// AdvancedTextEffect.
        /// </summary>
        public static readonly Guid SpaceScrollerText = new Guid("2C5C7706-36B8-4d98-B2E1-36141801D90A");
        public static readonly Guid TensionText = new Guid("{a42c5b58-e204-48d3-a38f-be69111400d8}");
        public static readonly Guid RogZoomText = new Guid("5BFB02B0-B83B-475f-A74D-43592EDFF471");
        public static readonly Guid ThumbText = new Guid("{7230D24E-AC9A-49C6-B995-495E6FD8403A}");
        public static readonly Guid SingleLineText = new Guid("{7E0EBE63-690B-4DEB-A2BA-58C221375A8D}");
        public static readonly Guid StaticText = new Guid("{481C4A28-9147-4bbd-BCE9-472B2BD4714D}");
        public static readonly Guid Subtitle = new Guid("{DB530E53-883D-4423-AEFB-FFB1FEDE8465}");
        public static readonly Guid RogMatrixZoomText = new Guid("0E4804A6-DC54-4e3e-9C2C-468EA4572B47");
        public static readonly Guid RogBlurText = new Guid("77CEF85A-E85C-412a-84DF-09F014A5A2E4");
        /// <summary>
        /// This id is private, but the same value is written as a literal in
        /// _cameraCategoryEffects, so it is both the id IsNativeTiltShift compares against and a
        /// topmost effect.
        /// </summary>
        private static readonly Guid TiltShiftEffect = new Guid("70905CFC-BEA1-4BA9-80DA-6C3D303D18F3");
        /// <summary>
        /// Crop and Flip have the same values as literals in _essentialVideoFilters and
        /// _adjustCategoryEffects, so they count as essential video filters and are drawn topmost.
        /// </summary>
        public static readonly Guid CropEffect = new Guid("5F07985D-F2B3-4f00-8F16-F1CABEBC72E2");
        public static readonly Guid FlipEffect = new Guid("7F942878-F380-44cd-B2B7-2D95B7E362FB");

        /// <summary>
        /// Crossfade is in both _capsuleEffectGuids and _essentialTransitions. It is therefore
        /// allowed under the express-essential license when passed as a video or audio transition.
        /// </summary>
        public static readonly Guid CrossfadeEffect = new Guid("{df44aaa0-0736-494a-861d-a7037b14aa8f}");
        /// <summary>
        /// Mixer is listed in _hidenEffectGuids together with NormalizeEffect.
        /// </summary>
        public static readonly Guid MixerEffect = new Guid("{7558ea26-839f-44f5-bafe-9b5bd42678a8}");

        /// <summary>
        /// These five ids fill both _frequencyFilters and _essentialAudioFilters. For the
        /// AudioEffect type they map to EssentialAudioFilter, unless _essentialAudioEffects also
        /// holds them, which it does not.
        /// </summary>
        public static readonly Guid DeEsserEffect = new Guid("{4489A9FC-8DB8-419E-B80E-5CF2D0E196D9}");
        public static readonly Guid BassEffect = new Guid("{B03F305C-4670-447C-92C3-33DA9ABAE44F}");
        public static readonly Guid TrebleEffect = new Guid("{AA2B43EF-E413-424A-BC85-A80F42413C73}");
        public static readonly Guid HighPassEffect = new Guid("{37C1F814-5BFB-4404-ADA0-D9219E359904}");
        public static readonly Guid LowPassEffect = new Guid("{22378F29-A6AC-48A9-ABF0-4296DFBFE95F}");
        public static readonly Guid CompressorEffect = new Guid("{1DF13AAF-699A-48A6-9E4A-B8497023C7CC}");
        public static readonly Guid NoiseGateEffect = new Guid("{DE19C724-2CB3-463C-B633-15E06B07E9F5}");
        public static readonly Guid ReverbEffect = new Guid("{6F20E338-CDEC-4DEB-92C0-535061FF38F0}");
        public static readonly Guid VintageEffect = new Guid("{F8026B89-F3EC-41B3-936B-82220B17C695}");
        public static readonly Guid NormalizeEffect = new Guid("{B9BC4530-C48E-451D-8446-F1184BA90BEA}");

        /// <summary>
        /// Every old-film id from here through WideLandscape also appears in
        /// _blockedEffectListInPortraitmode, so IsBlockedInPortraitMode returns true for each.
        /// </summary>
        public static readonly Guid BlackAndWhite30sHighDamage = new Guid("{ebe0e4a7-b5df-4407-973c-1ecdf329275b}");
        public static readonly Guid BlackAndWhite30sLightDamage = new Guid("{ef6ed3f8-3a96-4cde-ad4e-0646229f6ba6}");
        public static readonly Guid BlackAndWhite30sMediumDamage = new Guid("{c5e36e51-0b95-4a4c-9d10-c58c694c75bc}");
        public static readonly Guid BlackAndWhite50sLightDamage = new Guid("{528fe5c9-0e37-4264-82b7-df2861fe12f8}");
        public static readonly Guid BlackAndWhite50sMediumDamage = new Guid("{c0095947-0561-4d41-8909-7ad99f0297e7}");
        public static readonly Guid BlackAndWhite70sFilm = new Guid("{5620927d-7f61-4eae-8fda-4ab6b4a3ca43}");
        public static readonly Guid BlackAndWhite70sTV = new Guid("{fe196b6e-dfc2-4c98-b590-2c2c6a64d316}");
        public static readonly Guid EarlyBlackAndWhiteHighDamage = new Guid("{c3154821-9aef-4e7e-a754-d751071e3f87}");
        public static readonly Guid EarlyBlackAndWhiteLightDamage = new Guid("{51bb1dbb-b363-4675-9152-8adc8ed93df7}");
        public static readonly Guid EarlyBlackAndWhiteMediumDamage = new Guid("{8f182eeb-65db-4611-b14c-b15075711404}");
        public static readonly Guid EarlyColorFilmLightDamage = new Guid("{f43bf1a1-6bdf-4faf-9ca2-a51a262f8d7f}");
        public static readonly Guid EarlyColorFilmMediumDamage = new Guid("{4df7fd88-77e1-47ff-9589-b2a08a8cef3e}");
        public static readonly Guid SubstandardLightDamage = new Guid("{b451295a-2b61-4e51-87e4-55b9f7b2dc98}");
        public static readonly Guid SubstandardMediumDamage = new Guid("{096a5ba3-21ec-4e21-9ded-909fcb1db82d}");
        public static readonly Guid Cinema1 = new Guid("{18fb0667-29b4-4200-a39b-bd95f4faa540}");
        public static readonly Guid Cinema2 = new Guid("{ddae9ac2-087f-4ceb-844a-bd7f7d19af1b}");
        public static readonly Guid ColorStitch = new Guid("{e6a80b21-e3f0-4514-9a47-2fba93b701f3}");
        public static readonly Guid InstantPhotoStyle = new Guid("{70f4f669-5379-4d34-8aa1-d3eb705d3777}");
        public static readonly Guid WideLandscape = new Guid("{52a3c8ee-d07b-41e4-abd8-f1396fc7eae4}");
        /// <summary>
        /// The portrait-blocked set lists Vignette02 to 04, 06 to 13 and 17. Vignette01, 05, 14, 15
        /// and 16 are not in it, so they are not blocked in portrait mode.
        /// </summary>
        public static readonly Guid Vignette01 = new Guid("{1f91095e-0393-4d61-8cac-aca80d20d104}");
        public static readonly Guid Vignette02 = new Guid("{f7c9c514-b1fa-4057-acbf-f862c42a33e2}");
        public static readonly Guid Vignette03 = new Guid("{a9156b77-ef7a-4adf-a11d-a8185f20321b}");
        public static readonly Guid Vignette04 = new Guid("{0d638a5c-e87b-4cd7-afeb-53b684500c36}");
        public static readonly Guid Vignette05 = new Guid("{7dadb8f1-ba69-4a9e-addd-03683e5b53ea}");
        public static readonly Guid Vignette06 = new Guid("{fa0233fc-b520-4af4-bb80-88fc51126252}");
        public static readonly Guid Vignette07 = new Guid("{be4e4ef0-857b-4ae0-bc7d-262aee1fd505}");
        public static readonly Guid Vignette08 = new Guid("{8764b499-c2e5-464f-a74e-59a1d633c25a}");
        public static readonly Guid Vignette09 = new Guid("{eb88855c-da47-4a2e-977d-5ca6bb8d05f5}");
        public static readonly Guid Vignette10 = new Guid("{ab355070-c87f-49f7-801f-ddbf9df610e2}");
        public static readonly Guid Vignette11 = new Guid("{acbbf175-f43a-4ab4-ac0e-38898f5dbdc6}");
        public static readonly Guid Vignette12 = new Guid("{7af4b726-e2f1-4340-af21-d0117b07a488}");
        public static readonly Guid Vignette13 = new Guid("{3cc2d075-2e20-421e-aea5-b45b34f7a2c3}");
        public static readonly Guid Vignette14 = new Guid("{f340d7b2-bb92-4367-bb7b-5903bef758e5}");
        public static readonly Guid Vignette15 = new Guid("{78937d9f-dee5-4582-8cbe-7163f3d0928c}");
        public static readonly Guid Vignette16 = new Guid("{c8ab0db3-29ea-4d39-a04d-c8b5665d8174}");
        public static readonly Guid Vignette17 = new Guid("{8ac3a42e-b284-4bd7-aeee-471e9be34904}");
        /// <summary>
        /// Each matte id has the same value as an entry in _imageMatteEffects, so
        /// IsImageMatteEffect and, through it, IsTopMostEffects are true for them.
        /// </summary>
        public static readonly Guid MatteBallons = new Guid("{459e1728-9fa3-4df8-8424-7e7b8f158d86}");
        public static readonly Guid MatteBlurredOval = new Guid("{06f507c2-2f69-4f34-a128-61f1588e6081}");
        public static readonly Guid MatteFloralBorder = new Guid("{5acdf67d-6aac-4de5-b92b-a63fc5d1f79e}");
        public static readonly Guid MatteHearts = new Guid("{37065488-9cf8-47bd-8f15-764a4ce70e05}");
        public static readonly Guid MatteCircles = new Guid("{6f8e4cbc-442d-46b2-a4a3-86ece725e63c}");
        public static readonly Guid MatteFilmstrip = new Guid("{bfc07133-238f-4de8-8b5a-06f6d0cd89c8}");
        public static readonly Guid MatteOval = new Guid("{3e31a946-df2b-4ac9-87d6-70e2c1b31fca}");
        public static readonly Guid MatteSector = new Guid("{2345bd05-dbed-420b-b9a7-934e1640e322}");
        public static readonly Guid MatteSpeechBubble = new Guid("{e27f3485-65e3-492d-8052-92f9df6cae8c}");
        public static readonly Guid MatteSplash = new Guid("{2089151f-73d9-45ee-9af1-98a1fdecba4c}");
        public static readonly Guid MatteSquares = new Guid("{0e362645-2366-4480-a781-e7b7c5f92352}");
        public static readonly Guid MatteTShirt = new Guid("{dc10fc0a-d45e-4542-be88-cc4869af1518}");
        public static readonly Guid MatteCity = new Guid("{6f8e4cbc-442d-46b2-a4a3-86ece725e63c}");
        public static readonly Guid MatteTriangle = new Guid("{dc10fc0a-d45e-4542-be88-cc4869af1518}");
        /// <summary>
        /// The four stabilizer ids are in the portrait-blocked set. GetLimitationId does not read
        /// these fields; it classifies stabilizers through IsStablizeVideo, which asks the identify
        /// object.
        /// </summary>
        public static readonly Guid VideoStabilizerLow = new Guid("{c0765678-60da-4f19-a184-778048247ce1}");
        public static readonly Guid VideoStabilizerMedium = new Guid("{a2502bab-cd04-47d6-84fe-50962d5913b6}");
        public static readonly Guid VideoStabilizerHigh = new Guid("{d9c2ff4b-5241-47dd-bffd-449dc01ea35b}");
        public static readonly Guid VideoStabilizerVeryHigh = new Guid("{7ef09127-5732-4663-94e4-d45f9afba6fb}");
        public static readonly Guid PillarBoxFiller = new Guid("{0ffe3e8d-4fe5-42b9-adf6-3329a5987f09}");
        public static readonly Guid VideoMotionTracker = new Guid("{7E2EF501-EF3F-4BEB-BD93-51D45FA9DC23}");
        
        /// <summary>
        /// These private ids feed only _reservedGuids, which IsReservedByNee checks.
        /// </summary>
        private static readonly Guid AlphaTransition = new Guid("34534fcd-ea93-46c8-93bc-99e501e6d9c1");
        private static readonly Guid AudioDissolve = new Guid("ffb3ae24-a89e-43c7-a9c5-810a91e53cd3");
        private static readonly Guid AudioMixIn = new Guid("fdbb8457-500b-4351-b038-1fe9dbf86a41");


        // Express Essential License Version
        private static bool _isExpressEssentialVersion = false;
        /// <summary>
        /// Stays null until GetEffectIdentify first runs, then holds that one instance for all
        /// later identify-based checks.
        /// </summary>
        private static NFX.IEffectIdentify _effectIdentify = null;

   
        /// <summary>
        /// Returns the list object itself rather than a copy, so anything added or removed through
        /// it changes what IsCapsuleEffect reports.
        /// </summary>
        internal static IList<Guid> CapsuleEffectGuids
        {
            get
            {
                return _capsuleEffectGuids;
            }
        }

        /// <summary>
        /// Lazily creates the identify object on the first call and returns the cached one
        /// afterwards. IsStablizeVideo, IsFastSlowMotion, IsFilmLook and IsTiltShift all go through
        /// it.
        /// </summary>
        private static NFX.IEffectIdentify GetEffectIdentify()
        {
            if(_effectIdentify == null)
            {
                _effectIdentify = new NFX.EffectManagerClass() as NFX.IEffectIdentify;
            }
            return _effectIdentify;
        }

        /// <summary>
        /// A fast/slow-motion effect counts as essential unless the identify object also reports it
        /// as tilt-shift. An id that is both falls through to the list lookup, and from there to
        /// the later tilt-shift branches of GetLimitationId.
        /// </summary>
        private static bool IsEssentialVideoEffect(Guid effectId)
        {
            if (EffectGuids.IsFastSlowMotion(effectId) && !EffectGuids.IsTiltShift(effectId))
                return true;

            return _essentialVideoEffects.Contains(effectId);
        }

        /// <summary>
        /// Plain membership test against _essentialVideoFilters. Under the express-essential
        /// license these filters are not allowed, because the express check only consults
        /// IsEssentialVideoEffect.
        /// </summary>
        private static bool IsEssentialVideoFilter(Guid effectId)
        {
            return _essentialVideoFilters.Contains(effectId);
        }

        /// <summary>
        /// Membership test against _advancedVideoFilters. Because of branch order in
        /// GetLimitationId, it only decides an id that is neither an essential video effect nor an
        /// essential video filter.
        /// </summary>
        private static bool IsAdvancedVideoFilter(Guid effectId)
        {
            return _advancedVideoFilters.Contains(effectId);
        }

        /// <summary>
        /// Membership test against _essentialAudioEffects. It is the only audio list the
        /// express-essential check accepts.
        /// </summary>
        private static bool IsEssentialAudioEffect(Guid effectId)
        {
            return _essentialAudioEffects.Contains(effectId);
        }

        private static bool IsEssentialAudioFilter(Guid effectId)
        {
            return _essentialAudioFilters.Contains(effectId);
        }

        /// <summary>
        /// Text effects are split only into essential (this list) and advanced, with no further
        /// categories.
        /// </summary>
        private static bool IsEssentialTextEffect(Guid effectId)
        {
            return _essentialTextEffects.Contains(effectId);
        }

        /// <summary>
        /// Shared by video and audio transitions; both media types consult this one list.
        /// </summary>
        private static bool IsEssentialTransitions(Guid effectId)
        {
            return _essentialTransitions.Contains(effectId);
        }

        /// <summary>
        /// Maps an id and media type to the limitation that governs it, taking the first branch
        /// that matches. With isExpressEssential set, every id maps to
        /// ExpressLicenseDisallowedEffect whatever its type. Media types other than the five
        /// handled return the enum value 0.
        /// </summary>
        private static LicenseLimitationId GetLimitationId(Guid effectId, MediaTypes type,
            bool isExpressEssential)
        {
            if (isExpressEssential)
                return LicenseLimitationId.ExpressLicenseDisallowedEffect;

            switch (type)
            {
                case MediaTypes.VideoEffect:
                    // Branch order decides overlaps. The ImageMatte id is not an essential video
                    // effect or filter, but it is in _advancedVideoFilters, so it yields
                    // AdvancedVideoFilter. Crop's id is found in _essentialVideoFilters and yields
                    // EssentialVideoFilter. The native tilt-shift test comes before the identify
                    // object's tilt-shift test, so the built-in id gets NativeTiltShiftEffect even
                    // if the identify object would also report it.
                    if (IsEssentialVideoEffect(effectId))
                        return LicenseLimitationId.EssentialVideoEffectNum;
                    else if (IsEssentialVideoFilter(effectId))
                        return LicenseLimitationId.EssentialVideoFilter;
                    else if (IsAdvancedVideoFilter(effectId))
                        return LicenseLimitationId.AdvancedVideoFilter;
                    else if (IsStablizeVideo(effectId))
                        return LicenseLimitationId.StablizeVideoEffect;
                    else if (IsFilmLook(effectId))
                        return LicenseLimitationId.FilmLookEffect;
                    else if (IsNativeTiltShift(effectId))
                        return LicenseLimitationId.NativeTiltShiftEffect;
                    else if (IsTiltShift(effectId))
                        return LicenseLimitationId.TiltShiftEffect;
                    else
                        return LicenseLimitationId.VideoEffect;

                case MediaTypes.AudioEffect:
                    // Example: NoiseReductionEffect is not in either essential audio list but is
                    // in _advancedAudioFilters, so it yields AdvancedAudioFilter.
                    // NoiseReductionMaxEffect is in none of the three lists and yields
                    // AudioEffect.
                    if (IsEssentialAudioEffect(effectId))
                        return LicenseLimitationId.EssentialAudioEffectNum;
                    else if (IsEssentialAudioFilter(effectId))
                        return LicenseLimitationId.EssentialAudioFilter;
                    else if (IsAdvancedAudioFilter(effectId))
                        return LicenseLimitationId.AdvancedAudioFilter;
                    else 
                        return LicenseLimitationId.AudioEffect;

                // Both transition kinds share one list, so a transition id gets the same
                // limitation whichever kind is passed.
                case MediaTypes.VideoTransition:
                case MediaTypes.AudioTransition:
                    if (IsEssentialTransitions(effectId))
                        return LicenseLimitationId.EssentialTransition;
                    else
                        return LicenseLimitationId.AdvancedTransition;

                case MediaTypes.Text:
                    if (IsEssentialTextEffect(effectId))
                        return LicenseLimitationId.EssentialTextEffect;
                    else
                        return LicenseLimitationId.AdvancedTextEffect;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Under express-essential, only the essential-effect lists allow anything. Filters of
        /// either kind and any type outside the five handled are refused. Example: Crop's id passed
        /// as VideoEffect is not in _essentialVideoEffects and is not fast/slow motion, so this
        /// returns false.
        /// </summary>
        private static bool IsExpressEssentialLicenseAllowed(Guid effectId, MediaTypes type)
        {
            switch (type)
            {
                case MediaTypes.VideoEffect:
                    return IsEssentialVideoEffect(effectId);
                case MediaTypes.VideoTransition:
                case MediaTypes.AudioTransition:
                    return IsEssentialTransitions(effectId);
                case MediaTypes.AudioEffect:
                    return IsEssentialAudioEffect(effectId);
                case MediaTypes.Text:
                    return IsEssentialTextEffect(effectId);
                default:
                    return false;
            }
        }

        /// <summary>
        /// limitationVisible is reset to true on every call. limitationId is written only when the
        /// id is refused, and then always becomes ExpressLicenseDisallowedEffect. When the id is
        /// allowed, the caller's limitationId is left untouched.
        /// </summary>
        private static bool IsExpressEssentialLicenseAllowed(Guid effectId, MediaTypes type, 
                                                             ref LicenseLimitationId limitationId,
                                                             ref bool limitationVisible)
        {
            // Defaults to visible so that an allowed effect never reports a hidden limitation.
            limitationVisible = true;
            bool isExpressEssentialAllowed = IsExpressEssentialLicenseAllowed(effectId, type);
            if (!isExpressEssentialAllowed)
            {
                limitationId = EffectGuids.GetLimitationId(effectId, type, true);
                limitationVisible = LicenseHelper.IsLimitationVisible(limitationId);
            }
            return isExpressEssentialAllowed;
        }
       
        /// <summary>
        /// Adds only ids the target does not already contain. The top-most and bottom-most lists
        /// are typed IList&lt;Guid&gt;, so calls on them reach this extension rather than List's
        /// own AddRange. Each Contains is a linear scan.
        /// </summary>
        private static void AddRange(this IList<Guid> target, IEnumerable<Guid> collection)
        {
            foreach (Guid guid in collection)
            {
                if (!target.Contains(guid))
                {
                    target.Add(guid);
                }
            }
        }

        /// <summary>
        /// True only for LinearTransformEffect and AudioLevelEffect.
        /// </summary>
        public static bool IsBasicEffect(Guid effectId)
        {
            return _basicEffectGuids.Contains(effectId);
        }

        public static bool IsReservedByNee(Guid effectId)
        {
            return _reservedGuids.Contains(effectId);
        }

        /// <summary>
        /// Reads the same list that CapsuleEffectGuids exposes.
        /// </summary>
        public static bool IsCapsuleEffect(Guid effectId)
        {
            return _capsuleEffectGuids.Contains(effectId);
        }

        public static bool IsHidenEffect(Guid effectId)
        {
            return _hidenEffectGuids.Contains(effectId);
        }

        /// <summary>
        /// Public, and also used by the audio branch of GetLimitationId after both essential audio
        /// tests fail.
        /// </summary>
        public static bool IsAdvancedAudioFilter(Guid effectId)
        {
            return _advancedAudioFilters.Contains(effectId);
        }

        /// <summary>
        /// _frequencyFilters holds the same five ids as _essentialAudioFilters, but they are
        /// separate lists, so editing one does not change the other.
        /// </summary>
        public static bool IsFrequencyFilter(Guid effectId)
        {
            return _frequencyFilters.Contains(effectId);
        }

        /// <summary>
        /// Covers the base noise-reduction id and its Max, Med and Min variants.
        /// </summary>
        public static bool IsNoiseReductionEffct(Guid effectId)
        {
            return _noiseReductionEffects.Contains(effectId);
        }

        /// <summary>
        /// Includes every Matte* id and the ImageMatte id; this list also seeds _topMostEffects.
        /// </summary>
        public static bool IsImageMatteEffect(Guid effectId)
        {
            return _imageMatteEffects.Contains(effectId);
        }

        /// <summary>
        /// Only this method reads _contentPanAndZoomEffects.
        /// </summary>
        public static bool IsContentPanAndZoom(Guid effectId)
        {
            return _contentPanAndZoomEffects.Contains(effectId);
        }

        /// <summary>
        /// Answered entirely by the identify object; the first call to any of these four
        /// identify-based methods creates it.
        /// </summary>
        public static bool IsStablizeVideo(Guid effectId)
        {
            return GetEffectIdentify().IsDeshakeEffect(effectId);
        }

        /// <summary>
        /// Also used by IsEssentialVideoEffect, so every essential-video check can reach the
        /// identify object.
        /// </summary>
        public static bool IsFastSlowMotion(Guid effectId)
        {
            return GetEffectIdentify().IsFastSlowEffect(effectId);
        }

        public static bool IsFilmLook(Guid effectId)
        {
            return GetEffectIdentify().IsFilmLookEffect(effectId);
        }

        /// <summary>
        /// Used by IsEssentialVideoEffect, GetLimitationId and IsTopMostEffects, besides external
        /// callers.
        /// </summary>
        public static bool IsTiltShift(Guid effectId)
        {
            return GetEffectIdentify().IsTiltShiftEffect(effectId);
        }

        /// <summary>
        /// Pure id comparison with the private TiltShiftEffect field; the identify object is not
        /// consulted.
        /// </summary>
        public static bool IsNativeTiltShift(Guid effectId)
        {
            return effectId.Equals(EffectGuids.TiltShiftEffect);
        }

        /// <summary>
        /// Builds a speed-to-effect table from a newly created enumerator on each call; unlike
        /// GetEffectIdentify, nothing is cached. Any exception ends the loop, is swallowed, and
        /// leaves the entries collected so far. That includes a failed cast that leaves enumerator
        /// null. The result is therefore never null but may be partial or empty.
        /// </summary>
        public static Dictionary<double, Guid> GetFastSlowMotionEffectTable()
        {
            Dictionary<double, Guid> fastSlowMotionEffectTable = new Dictionary<double, Guid>();

            NFX.IFastSlowEffectEnumerator enumerator = null;
            try
            {
                enumerator = new NFX.EffectManagerClass() as NFX.IFastSlowEffectEnumerator;

                // Indices run from 0 to count minus 1. A count of 0 leaves the table empty.
                uint numOfEffects = enumerator.GetCount();

                for (uint i = 0; i < numOfEffects; i++)
                {
                    Guid effectID = Guid.Empty;
                    double speed = 0.0;
                    enumerator.GetEffectInfo(i, out effectID, out speed);

                    // Entries whose id comes back as Guid.Empty are skipped, so they never reach
                    // the table.
                    if (effectID != Guid.Empty)
                    {
                        // The first effect reported for a speed wins. If indices 0 and 1 both
                        // report speed 2.0, with effects A and B, the table maps 2.0 to A and B is
                        // dropped.
                        if (!fastSlowMotionEffectTable.ContainsKey(speed))
                        {
                            fastSlowMotionEffectTable.Add(speed, effectID);
                        }
                    }
                }
            }
            catch 
            {
            }
            finally
            {
                // Release runs even after a swallowed exception. It is skipped when the cast
                // produced null or the object is not a COM object.
                if (enumerator != null)
                {
                    if (Marshal.IsComObject(enumerator)) Marshal.ReleaseComObject(enumerator);
                }
            }

            return fastSlowMotionEffectTable;
        }

        /// <summary>
        /// The list is filled on the first call, while it is still empty, from the image-matte,
        /// template and category lists, with duplicates dropped by the AddRange extension. Example:
        /// Crop's id is in _adjustCategoryEffects, so it returns true. An id in none of the lists
        /// can still be topmost if the identify object calls it film look or tilt-shift.
        /// </summary>
        public static bool IsTopMostEffects(Guid effectId)
        {
            if (_topMostEffects.Count == 0)
            {
                _topMostEffects.AddRange(_imageMatteEffects);
                _topMostEffects.AddRange(_flipTemplateEffects);
                _topMostEffects.AddRange(_oldFilmTemplateEffects);
                _topMostEffects.AddRange(_distortCategoryEffects);
                _topMostEffects.AddRange(_adjustCategoryEffects);
                _topMostEffects.AddRange(_artCategoryEffects);
                _topMostEffects.AddRange(_stylizeCategoryEffects);
                _topMostEffects.AddRange(_simulationCategoryEffects);
                _topMostEffects.AddRange(_keyingCategoryEffects);
                _topMostEffects.AddRange(_cameraCategoryEffects);
            }

            // Short-circuit order means the identify object is queried only for ids not already in
            // the list.
            if (_topMostEffects.Contains(effectId) || EffectGuids.IsFilmLook(effectId) || EffectGuids.IsTiltShift(effectId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Filled on the first call, like the topmost list. The literal id here is also in
        /// _essentialVideoFilters, so that filter is both essential and bottommost.
        /// </summary>
        public static bool IsBottomMostEffects(Guid effectId)
        {
            if (_bottomMostEffects.Count == 0)
            {
                _bottomMostEffects.Add(new Guid("11B974D9-28E6-4fe7-BE91-2DFCA309175D"));
                _bottomMostEffects.AddRange(_glowTemplateEffects);
                _bottomMostEffects.AddRange(_sharpenAndBlurCategoryEffects);
            }

            if (_bottomMostEffects.Contains(effectId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This overload does not return the limitation. The local limitationId exists only to
        /// satisfy the ref parameter and is discarded, and the express flag decides between pure
        /// list checks and LicenseHelper values.
        /// </summary>
        public static bool IsEssentialLicenseAllowed(Guid effectId, MediaTypes type)
        {
            // For Express essential
            LicenseLimitationId limitationId = LicenseLimitationId.UnKnown;
            if (_isExpressEssentialVersion)
            {
                return IsExpressEssentialLicenseAllowed(effectId, type);
            }
            else
            {
                return IsEssentialLicenseAllowed(effectId, type, ref limitationId);
            }
        }

        /// <summary>
        /// This overload ignores the express-essential flag and always queries LicenseHelper. An id
        /// is allowed only when its limitation's value is positive: a value of 3 allows it, while 0
        /// or a negative value refuses it. A result of UnKnown is refused without asking
        /// LicenseHelper.
        /// </summary>
        public static bool IsEssentialLicenseAllowed(Guid effectId, MediaTypes type, 
                                                     ref LicenseLimitationId limitationId)
        {
            limitationId = GetLimitationId(effectId, type, false);
            if (limitationId != LicenseLimitationId.UnKnown)
            {
                if (LicenseHelper.GetLimitationValue(limitationId) <= 0)
                    return false;
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Combines the express path with the normal path. On the normal path, visibility is asked
        /// of LicenseHelper only when the effect is refused; otherwise limitationVisible stays
        /// true.
        /// </summary>
        public static bool IsEssentialLicenseAllowed(Guid effectId, MediaTypes type,
            ref LicenseLimitationId limitationId, ref bool limitationVisible)
        {
            if (_isExpressEssentialVersion)
            {
                return IsExpressEssentialLicenseAllowed(effectId, type, ref limitationId, ref limitationVisible);
            }

            limitationVisible = true;
            bool isAllowed = IsEssentialLicenseAllowed(effectId, type, ref limitationId);
            if (isAllowed == false)
            {
                limitationVisible = LicenseHelper.IsLimitationVisible(limitationId);
            }
            return isAllowed;
        }

        /// <summary>
        /// Changes the mode for all later checks in the process; checks already made are not
        /// revisited.
        /// </summary>
        public static void SetExpressEssentialVersion(bool isExpressEssential)
        {
            _isExpressEssentialVersion = isExpressEssential;
        }

        /// <summary>
        /// Plain set lookup. GUID equality ignores the letter case of the source strings, so
        /// mixed-case literals in the set still match.
        /// </summary>
        public static bool IsBlockedInPortraitMode(Guid effectId)
        {
            if (_blockedEffectListInPortraitmode.Contains(effectId))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Read only by IsBasicEffect.
        /// </summary>
        private static IList<Guid> _basicEffectGuids = new List<Guid>
        {
            LinearTransformEffect,
            AudioLevelEffect
        };

        // NOTE: these ids are not searchable from EffectManager enumerator in NeE. 
        private static IList<Guid> _reservedGuids = new List<Guid>()
        {
            AlphaTransition,
            AudioDissolve,
            AudioMixIn
        };

        /// <summary>
        /// Exposed through CapsuleEffectGuids as well as IsCapsuleEffect.
        /// </summary>
        private static IList<Guid> _capsuleEffectGuids = new List<Guid>
        {
            PanAndZoomLinearEffect,
            MaskCrossfadeEffect,
            CrossfadeEffect
        };

        private static IList<Guid> _hidenEffectGuids = new List<Guid>
        {
            MixerEffect,
            NormalizeEffect
        };

        /// <summary>
        /// Only NoiseReductionEffect among the noise-reduction ids is here.
        /// </summary>
        private static IList<Guid> _advancedAudioFilters = new List<Guid>
        {
            NoiseReductionEffect, 
            CompressorEffect, 
            NoiseGateEffect, 
            ReverbEffect, 
            VintageEffect
        };

        private static IList<Guid> _frequencyFilters = new List<Guid>
        {
            DeEsserEffect, 
            BassEffect, 
            TrebleEffect, 
            HighPassEffect, 
            LowPassEffect
        };

        /// <summary>
        /// The four noise-reduction variants; read only by IsNoiseReductionEffct.
        /// </summary>
        private static IList<Guid> _noiseReductionEffects = new List<Guid>
        {
            NoiseReductionEffect,
            NoiseReductionMaxEffect,
            NoiseReductionMedEffect,
            NoiseReductionMinEffect
        };

        /// <summary>
        /// Literals with the same values as the Matte* fields, plus ImageMatte. ImageMatte's id is
        /// also in _advancedVideoFilters and _keyingCategoryEffects.
        /// </summary>
        private static readonly IList<Guid> _imageMatteEffects = new List<Guid>
        {
            new Guid("{459e1728-9fa3-4df8-8424-7e7b8f158d86}"),
            new Guid("{06f507c2-2f69-4f34-a128-61f1588e6081}"), 
            new Guid("{5acdf67d-6aac-4de5-b92b-a63fc5d1f79e}"),
            new Guid("{37065488-9cf8-47bd-8f15-764a4ce70e05}"),
            new Guid("{6f8e4cbc-442d-46b2-a4a3-86ece725e63c}"), 
            new Guid("{bfc07133-238f-4de8-8b5a-06f6d0cd89c8}"),
            new Guid("{3e31a946-df2b-4ac9-87d6-70e2c1b31fca}"), 
            new Guid("{2345bd05-dbed-420b-b9a7-934e1640e322}"),
            new Guid("{e27f3485-65e3-492d-8052-92f9df6cae8c}"), 
            new Guid("{2089151f-73d9-45ee-9af1-98a1fdecba4c}"),
            new Guid("{0e362645-2366-4480-a781-e7b7c5f92352}"), 
            new Guid("{dc10fc0a-d45e-4542-be88-cc4869af1518}"),
            new Guid("6B2891FE-55B6-4475-B928-7671208876C2")
        };

        private static readonly List<Guid> _contentPanAndZoomEffects = new List<Guid>
        {
            new Guid("{1316d3b6-b98a-40bb-9602-f27e4533b715}"),
            new Guid("{1be297e7-be2d-4a42-89a8-e8e9b806bfe5}"), 
            new Guid("{d6be7dc0-4119-4145-93fb-18c0ec20d4e2}"),
            new Guid("{b050fc81-131f-4e6b-b9b1-37e2e064410e}"), 
            new Guid("{c37034f3-f492-4167-b60a-43df2466cd27}"),
            new Guid("{8be083ac-7786-4497-80b9-545a9649843e}"), 
            new Guid("{8aff82ef-ec5a-4e0e-ae1a-e9737de23d25}"),
            new Guid("{769a25d4-cdaa-4096-827a-fb6174dd5d69}"), 
            new Guid("{eef7a0e0-b44e-4aa8-b7bf-a74092b30785}"),
            new Guid("{0ccbda73-def7-43ba-b4da-f2952b427f8d}"), 
            new Guid("{227a7185-3172-4f71-b1ac-660fa1934701}"),
            new Guid("{577d16c8-5fe4-4f76-ac4b-494cb34c57d3}"), 
            new Guid("{07423b74-ae86-4986-8cd5-b8a91cf74bc5}"),
            new Guid("{a2b7125c-cd26-4140-a408-fa227d8c18f9}"), 
            new Guid("{c15df690-2218-4844-b6fc-1380e14eaa5a}")
        };

        /// <summary>
        /// The last literal equals PanAndZoomLinearEffect. Three entries are the same ids as
        /// _flipTemplateEffects, so those templates are both essential video effects and topmost.
        /// </summary>
        private static readonly IList<Guid> _essentialVideoEffects = new List<Guid>
        {
            new Guid("{0eed27bc-0083-4709-bfaa-8138264536f2}"), 
            new Guid("{1f8ed5b5-1e53-4876-abae-8de5f83aa213}"), 
            new Guid("{80f7fa76-1ad6-4f48-a56c-e25b5a58f68c}"), 
            new Guid("{ddb43111-229c-4c6a-bd9c-0f1760d2450a}"), 
            new Guid("{f5a1ed3a-ebef-48fd-adf4-1b09fa87c1e8}"), 
            new Guid("{0cf79598-c0f5-4f7a-91b9-c2273375033d}"), 
            new Guid("{15d38592-0fee-43e4-9c49-a233d949b4e8}"), 
            new Guid("{62aae6a0-ae8a-4389-81b6-7c03e417a4d5}"), 
            new Guid("{35af50fb-5d48-4265-8376-e6a57d5d8371}"), 
            new Guid("{3466e898-a8fe-4159-918b-8ccc3113e873}"), 
            new Guid("{4430068b-b313-4873-9ebf-4c8c873f86d9}"), 
            new Guid("{88cb2385-b65d-47e9-8dcc-5fd86d24cae3}"),
            new Guid("{80021676-7707-4b60-8c35-ec57b9c1c9bc}"), 
            new Guid("{f41bf654-69b2-4a43-8ba1-a0222ffc9b1e}"), 
            new Guid("{1026221c-093d-4400-817d-ee48808a8554}"), 
            new Guid("{f2266fe8-e2ec-406b-a167-20c5478e5b7c}"), 
            new Guid("C002C05C-9C9F-4d39-BEF3-DDAB1E536848")
        };

        /// <summary>
        /// Contains the Crop, Flip and LinearTransform ids and the bottommost literal. An id here
        /// yields EssentialVideoFilter unless it is also an essential video effect.
        /// </summary>
        private static readonly IList<Guid> _essentialVideoFilters = new List<Guid>
        {
            new Guid("98C2CFEC-2603-4945-8B91-81E7F562CB59"), 
            new Guid("4B05396E-5E8E-4ac0-9E9F-BBDB61C655E1"), 
            new Guid("52962B79-CBDE-473e-9DB9-E461B05AF42E"),
            new Guid("5F07985D-F2B3-4f00-8F16-F1CABEBC72E2"),
            new Guid("BBEAD49B-A907-4701-9EC9-DDFFAE2374C7"), 
            new Guid("7F942878-F380-44cd-B2B7-2D95B7E362FB"), 
            new Guid("EDB9657A-2539-4b7b-8B0D-008D561BBDB8"), 
            new Guid("52F11589-C16B-4465-A33A-930F55F9C8B4"), 
            new Guid("7C69BBDE-27D2-46cd-AB22-62F6A44C04EB"), 
            new Guid("56366F92-6DA8-4eb3-A8C9-6100AA59C3BB"), 
            new Guid("11B974D9-28E6-4fe7-BE91-2DFCA309175D"), 
            new Guid("4B7C951A-36D3-4e5f-83B8-0EC324AE75CC"), 
            new Guid("833BF5CE-1338-4c33-A95D-1A1195D16C86"), 
            new Guid("6375DF27-99DD-4e22-B563-F382DE2EA076"), 
            new Guid("2B99D9AF-3DC1-4ac9-9948-657580A10180")
        };

        /// <summary>
        /// The distort, simulation, stylize, keying and art category lists reuse ids from here. So
        /// many advanced filters are also topmost, and many are portrait-blocked.
        /// </summary>
        private static readonly IList<Guid> _advancedVideoFilters = new List<Guid>  
        {
            new Guid("0AB48DFD-4AA3-46cb-B4B3-3B5F3B96F83B"), 
            new Guid("8A64B8E6-7982-42c6-B05F-87BBC4F63F96"), 
            new Guid("E5166A63-ED9B-41ba-9AF8-B00E5761F4CF"), 
            new Guid("9CF8A448-8B98-4040-B50C-1C45EC13B459"), 
            new Guid("8340D354-4256-40e5-9988-2E0DB5B98E80"), 
            new Guid("6B2891FE-55B6-4475-B928-7671208876C2"), 
            new Guid("16B1FD54-3A3B-4a7e-8DCD-D72E02618E08"), 
            new Guid("497068EF-06B9-4003-BC96-A151CBB76F2B"), 
            new Guid("E977868F-52D4-462d-AC6E-5A30347DDA29"), 
            new Guid("EAE870C6-0921-4d66-A70F-6806341E5F6E"),
            new Guid("5E0E15A9-14B5-40d9-8450-DE0EC58EDAA7"), 
            new Guid("B829AE6F-B3A9-4bac-B101-85CACD7565D6"), 
            new Guid("C98AA615-8B7D-4c63-90FC-3DD1918BC6FF"), 
            new Guid("8842C8D0-90EB-49af-B563-BCC7A48EB8F9"), 
            new Guid("64118955-BF5D-4eb5-A883-D84E37035828"), 
            new Guid("971D7F1B-5CD0-4638-BCC3-288A498A2CE8"), 
            new Guid("1AA62866-2366-4106-B95F-F9D36D803EF8"), 
            new Guid("69300A8C-2FA6-4b30-8528-BEB124005539"), 
            new Guid("5B84931F-C252-405f-8638-A0067A8586BE"), 
            new Guid("3E2D5FDB-612E-4948-926D-FDDFFAB8F7F2"), 
            new Guid("BF18B04B-A33C-4fe5-9146-B907DB99B873"), 
            new Guid("08C209B5-7D13-4857-A80C-46E25F62B951"), 
            new Guid("EF7869B6-F794-4e87-99A1-E0EE88CA81B5"), 
            new Guid("33160EBE-4738-4477-B1B2-1CE02FE496A5"), 
            new Guid("494A53CB-540F-4378-81C9-523CD13A9F37"), 
            new Guid("EED6922A-C5D8-4b57-8733-19489B9CD70F"), 
            new Guid("3AAA6B33-A8E8-47f2-A6D8-3E3735CBE0A2"), 
            new Guid("4E1E96FB-F22A-4f27-8AC9-D9B1390E52F1"), 
            new Guid("D2A698F8-18EB-4bc2-B80D-B9B950D0F9DC"), 
            new Guid("8239C624-00BE-4ce8-B1EE-9A3B08BBAFC6"), 
            new Guid("6A7CD0DA-D54A-4281-942C-513114E51849"), 
            new Guid("4D3FB168-3B3A-48b9-B989-AA536273363F"), 
            new Guid("D16004F7-0849-4940-8B44-FCB9BEE8264F"), 
            new Guid("C01F828B-1D43-4e2e-B934-AB50167ABFB7"), 
            new Guid("E791106B-A446-4db1-A8A0-33EC4E1B9DD2"), 
            new Guid("01A87154-9C14-484c-8EB6-702C5886BD4D"), 
            new Guid("2092B184-1BFD-4cdb-A763-009342C54EB9"), 
            new Guid("4E436E22-B4F5-4926-B87E-595126D10ED8"), 
            new Guid("40DFC877-975C-4705-A54B-F88DF00384EB"), 
            new Guid("CC49D9CC-125A-4c2d-A744-2E76B875F8AE"), 
            new Guid("CB0B4329-6674-4439-9A7F-A708921CA46D"), 
            new Guid("49348036-C575-4515-9C23-1A9BC6570D8C"), 
            new Guid("865AC9D7-F86B-4c44-9497-D3036E2A94BA"), 
            new Guid("B3230919-BC3A-4ac8-A5F5-AAF17C9B4B1C"), 
            new Guid("343CEE6D-DB7D-4ea1-9E41-7F460F4C2FE1"), 
            new Guid("0C73F162-082B-4d6f-8FFA-49895B2409CB"), 
            new Guid("CBE20A0B-E3AE-44dc-BC65-8D692FA7FD0E"),
            new Guid("E6F3EA23-0E40-4f2d-B13C-2BCCD1F4F710"), 
            new Guid("CE8DB823-24E3-4955-B5C5-31A81EBAC72F"), 
            new Guid("E1270F79-5FAE-4746-B541-64EB0D3AF234")
        };

        /// <summary>
        /// An id outside this list passed as Text yields AdvancedTextEffect and is refused under
        /// express-essential.
        /// </summary>
        private static readonly IList<Guid> _essentialTextEffects = new List<Guid>
        {
            new Guid("77CEF85A-E85C-412a-84DF-09F014A5A2E4"), 
            new Guid("E8935333-D414-4d82-B7E2-F9145919C940"), 
            new Guid("1F656FFF-44A5-49e6-862D-C9111BD435AB"),
            new Guid("287739BC-073A-4614-8176-DB65EE2CE2EA"),
            new Guid("100BEF2B-32A1-4f4c-9E51-2003BC00DDC4"),
            new Guid("481C4A28-9147-4bbd-BCE9-472B2BD4714D")
        };

        /// <summary>
        /// The only audio ids allowed under the express-essential license.
        /// </summary>
        private static readonly IList<Guid> _essentialAudioEffects = new List<Guid>
        {
            new Guid("{99206e75-dc6f-4ef0-8fea-72d6032b7048}"), 
            new Guid("{2ca00031-ac63-4134-9316-8df604655741}"), 
            new Guid("{dc6d8988-6081-46d3-9a4d-015ea4cb083e}"), 
            new Guid("{8da0116b-a5a4-4ab1-9bef-854ec267f5ab}"),
            new Guid("{0989e6ab-389e-4937-943e-7c585428cdba}"), 
            new Guid("{00668249-2ea0-4d35-b09a-2f51a5f68dbf}"), 
            new Guid("{c8333609-9520-4faa-9d40-7094111ff30b}"), 
            new Guid("{b2b41dcd-c28b-4257-9f43-5fc0e7175652}"),
            new Guid("{fc426ff1-176f-4283-a373-020029d6da11}"), 
            new Guid("{722f49ce-391a-4832-b36a-514e239d23ff}"), 
            new Guid("{470995dd-6192-4630-b59e-1ad8c0c8b5cf}"), 
            new Guid("{2eb7717b-926d-4977-a20b-b5541840fcfd}")
        };

        /// <summary>
        /// Same members as _frequencyFilters, kept as a separate list.
        /// </summary>
        private static readonly IList<Guid> _essentialAudioFilters = new List<Guid>
        {
            DeEsserEffect, 
            BassEffect, 
            TrebleEffect, 
            HighPassEffect, 
            LowPassEffect
        };

        /// <summary>
        /// Both video and audio transitions are checked against this list; anything else is an
        /// AdvancedTransition.
        /// </summary>
        private static readonly IList<Guid> _essentialTransitions = new List<Guid>
        {
            CrossfadeEffect, 
            new Guid("FA97A252-E936-4064-86B7-85DC78E43098"), 
            new Guid("D0599811-F6CA-4e9b-8D26-02A3C35C9559"),
            new Guid("{C5BE4886-672C-48C4-8E72-F4BFE9B7FF66}"), 
            new Guid("AE5F07E7-8A3C-45e7-A07E-911D08DC6F76"), 
            new Guid("13029F2E-674E-455f-B79E-A61EFDF65727"),
            new Guid("C074D055-1E8B-48a5-826D-3CDCF903CBF5"), 
            new Guid("655FB007-25CA-489e-BA2D-4C06B67769A7"), 
            new Guid("003991C0-9791-4ff5-8B9F-2E520FE3B316")
        };

        /// <summary>
        /// Same ids as three _essentialVideoEffects entries; feeds _topMostEffects.
        /// </summary>
        private static readonly IList<Guid> _flipTemplateEffects = new List<Guid>
        {
            new Guid("{88cb2385-b65d-47e9-8dcc-5fd86d24cae3}"), 
            new Guid("{4430068b-b313-4873-9ebf-4c8c873f86d9}"),
            new Guid("{3466e898-a8fe-4159-918b-8ccc3113e873}")
        };

        /// <summary>
        /// Feeds _topMostEffects only.
        /// </summary>
        private static readonly IList<Guid> _oldFilmTemplateEffects = new List<Guid>
        {
            new Guid("{8a131a8f-4393-47eb-9607-8f4320f63b3d}"),
            new Guid("{7c02e882-0fe9-4bd5-b98e-9080d55acbf9}"),
            new Guid("{5f91d8fd-f79f-4915-81c6-3124733c580c}")
        };

        /// <summary>
        /// Feeds _bottomMostEffects only.
        /// </summary>
        private static readonly IList<Guid> _glowTemplateEffects = new List<Guid>
        {
            new Guid("{f3e21ee3-341a-4773-8367-96439f6e00a5}"),
            new Guid("{0d980e6d-2f92-40e7-a84d-29eabd9f387f}"),
            new Guid("{30d7fbd5-8574-4fad-9bd9-4c66861a9a73}"),
            new Guid("{84a27c28-3c6c-4a13-b573-97f1fcae6c35}")
        };

        /// <summary>
        /// This list and the category lists after it up to the camera one feed _topMostEffects on
        /// its first fill.
        /// </summary>
        private static readonly IList<Guid> _distortCategoryEffects = new List<Guid>
        {
            new Guid("497068EF-06B9-4003-BC96-A151CBB76F2B"),
            new Guid("E977868F-52D4-462d-AC6E-5A30347DDA29"),
            new Guid("EAE870C6-0921-4d66-A70F-6806341E5F6E"),
            new Guid("5E0E15A9-14B5-40d9-8450-DE0EC58EDAA7"),
            new Guid("16B1FD54-3A3B-4a7e-8DCD-D72E02618E08")
        };

        private static readonly IList<Guid> _adjustCategoryEffects = new List<Guid>
        {
            new Guid("5F07985D-F2B3-4f00-8F16-F1CABEBC72E2"),
            new Guid("7F942878-F380-44cd-B2B7-2D95B7E362FB")
        };

        private static readonly IList<Guid> _artCategoryEffects = new List<Guid>
        {
            new Guid("2B99D9AF-3DC1-4ac9-9948-657580A10180")
        };

        private static readonly IList<Guid> _stylizeCategoryEffects = new List<Guid>
        {
            new Guid("865AC9D7-F86B-4c44-9497-D3036E2A94BA"),
            new Guid("E6F3EA23-0E40-4f2d-B13C-2BCCD1F4F710"),
            new Guid("E1270F79-5FAE-4746-B541-64EB0D3AF234"),
            new Guid("CBE20A0B-E3AE-44dc-BC65-8D692FA7FD0E")
        };

        private static readonly IList<Guid> _simulationCategoryEffects = new List<Guid>
        {
            new Guid("8842C8D0-90EB-49af-B563-BCC7A48EB8F9"),
            new Guid("971D7F1B-5CD0-4638-BCC3-288A498A2CE8"),
            new Guid("1AA62866-2366-4106-B95F-F9D36D803EF8"),
            new Guid("69300A8C-2FA6-4b30-8528-BEB124005539"),
            new Guid("5B84931F-C252-405f-8638-A0067A8586BE"),
            new Guid("3E2D5FDB-612E-4948-926D-FDDFFAB8F7F2"),
            new Guid("BF18B04B-A33C-4fe5-9146-B907DB99B873"),
            new Guid("08C209B5-7D13-4857-A80C-46E25F62B951")
        };

        private static readonly IList<Guid> _keyingCategoryEffects = new List<Guid>
        {
            new Guid("9CF8A448-8B98-4040-B50C-1C45EC13B459"),
            new Guid("6B2891FE-55B6-4475-B928-7671208876C2")
        };

        /// <summary>
        /// Holds the native tilt-shift id, making it topmost through the list as well as through
        /// IsTiltShift.
        /// </summary>
        private static readonly IList<Guid> _cameraCategoryEffects = new List<Guid>
        {
            new Guid("70905CFC-BEA1-4BA9-80DA-6C3D303D18F3")
        };

        /// <summary>
        /// Feeds _bottomMostEffects, not the topmost list.
        /// </summary>
        private static readonly IList<Guid> _sharpenAndBlurCategoryEffects = new List<Guid>
        {
            new Guid("4B7C951A-36D3-4e5f-83B8-0EC324AE75CC")
        };

        /// <summary>
        /// The list references are readonly but their contents are not; the Is...MostEffects
        /// methods fill them once and read them afterwards.
        /// </summary>
        private static readonly IList<Guid> _topMostEffects = new List<Guid>();
        private static readonly IList<Guid> _bottomMostEffects = new List<Guid>();

        /// <summary>
        /// The initializer calls HashSet.Add, which ignores a repeated id instead of throwing, so
        /// the set may hold fewer entries than there are lines. Ids are compared by value
        /// regardless of letter case.
        /// </summary>
        private static HashSet<Guid> _blockedEffectListInPortraitmode = new HashSet<Guid>()
        {
            new Guid("9CF8A448-8B98-4040-B50C-1C45EC13B459"), // Green-screen removal
            new Guid("16B1FD54-3A3B-4A7E-8DCD-D72E02618E08"), // Pendulum
            new Guid("CBE20A0B-E3AE-44DC-BC65-8D692FA7FD0E"), // Old picture
            new Guid("E6F3EA23-0E40-4F2D-B13C-2BCCD1F4F710"), // Color pencil sketch

            // Distortion
            new Guid("497068EF-06B9-4003-BC96-A151CBB76F2B"), // Glass tile
            new Guid("459e1728-9fa3-4df8-8424-7e7b8f158d86"), // Balloons mattes
            new Guid("06f507c2-2f69-4f34-a128-61f1588e6081"), // Blurred oval mattes
            new Guid("5acdf67d-6aac-4de5-b92b-a63fc5d1f79e"), // Floral border mattes
            new Guid("37065488-9cf8-47bd-8f15-764a4ce70e05"), // Hearts mattes
            new Guid("6f8e4cbc-442d-46b2-a4a3-86ece725e63c"), // Circle mattes
            new Guid("3e31a946-df2b-4ac9-87d6-70e2c1b31fca"), // Oval mattes
            new Guid("2345bd05-dbed-420b-b9a7-934e1640e322"), // Sector mattes
            new Guid("e27f3485-65e3-492d-8052-92f9df6cae8c"), // Speech bubble mattes
            new Guid("0e362645-2366-4480-a781-e7b7c5f92352"), // Squares matte
            new Guid("6f8e4cbc-442d-46b2-a4a3-86ece725e63c"), // City mattes
            new Guid("e977868f-52d4-462d-ac6e-5a30347dda29"), // Geometric
            new Guid("971d7f1b-5cd0-4638-bcc3-288a498a2ce8"), // Soft light
            new Guid("eae870c6-0921-4d66-a70f-6806341e5f6e"), // Greyscale
            new Guid("5e0e15a9-14b5-40d9-8450-de0ec58edaa7"), // Invert

            // Adjust
            new Guid("60977cdc-86a8-4894-9dbb-65c1d02f92a3"), // Auto color (mono)
            new Guid("c0765678-60da-4f19-a184-778048247ce1"), // Stabilizer (Low)
            new Guid("a2502bab-cd04-47d6-84fe-50962d5913b6"), // Stabilizer (Medium)
            new Guid("d9c2ff4b-5241-47dd-bffd-449dc01ea35b"), // Stabilizer (High)
            new Guid("7ef09127-5732-4663-94e4-d45f9afba6fb"), // Stabilizer (Very high)

            // Stylize
            new Guid("E1270F79-5FAE-4746-B541-64EB0D3AF234"), // Crosshatch

            // Simulation
            new Guid("3E2D5FDB-612E-4948-926D-FDDFFAB8F7F2"), // Ghosting
            new Guid("BF18B04B-A33C-4fe5-9146-B907DB99B873"), // Mosaic
            new Guid("08C209B5-7D13-4857-A80C-46E25F62B951"), // Diffusion

            // Old Film
            new Guid("{ebe0e4a7-b5df-4407-973c-1ecdf329275b}"), // B&W 30s high damage
            new Guid("{ef6ed3f8-3a96-4cde-ad4e-0646229f6ba6}"), // B&W 30s light damage
            new Guid("{c5e36e51-0b95-4a4c-9d10-c58c694c75bc}"), // B&W 30s medium damage
            new Guid("{528fe5c9-0e37-4264-82b7-df2861fe12f8}"), // B&W 50s light damage
            new Guid("{c0095947-0561-4d41-8909-7ad99f0297e7}"), // B&W 50s medium damage
            new Guid("{5620927d-7f61-4eae-8fda-4ab6b4a3ca43}"), // B&W 70s film
            new Guid("{fe196b6e-dfc2-4c98-b590-2c2c6a64d316}"), // B&W 70s TV
            new Guid("{c3154821-9aef-4e7e-a754-d751071e3f87}"), // Early B&W high damage
            new Guid("{51bb1dbb-b363-4675-9152-8adc8ed93df7}"), // Early B&W light damage
            new Guid("{8f182eeb-65db-4611-b14c-b15075711404}"), // Early B&W medium damage
            new Guid("{f43bf1a1-6bdf-4faf-9ca2-a51a262f8d7f}"), // Early color film light damage
            new Guid("{4df7fd88-77e1-47ff-9589-b2a08a8cef3e}"), // Early color film medium damage
            new Guid("{b451295a-2b61-4e51-87e4-55b9f7b2dc98}"), // Substandard light damage
            new Guid("{096a5ba3-21ec-4e21-9ded-909fcb1db82d}"), // Substandard medium damage
            new Guid("{18fb0667-29b4-4200-a39b-bd95f4faa540}"), // Cinema1
            new Guid("{ddae9ac2-087f-4ceb-844a-bd7f7d19af1b}"), // Cinema2
            new Guid("{e6a80b21-e3f0-4514-9a47-2fba93b701f3}"), // Color stitch
            new Guid("{70f4f669-5379-4d34-8aa1-d3eb705d3777}"), // Instant photo style
            new Guid("{52a3c8ee-d07b-41e4-abd8-f1396fc7eae4}"), // Wide landscape

            // Vignette
            new Guid("{f7c9c514-b1fa-4057-acbf-f862c42a33e2}"),
            new Guid("{a9156b77-ef7a-4adf-a11d-a8185f20321b}"),
            new Guid("{0d638a5c-e87b-4cd7-afeb-53b684500c36}"),
            new Guid("{fa0233fc-b520-4af4-bb80-88fc51126252}"),
            new Guid("{be4e4ef0-857b-4ae0-bc7d-262aee1fd505}"),
            new Guid("{8764b499-c2e5-464f-a74e-59a1d633c25a}"),
            new Guid("{eb88855c-da47-4a2e-977d-5ca6bb8d05f5}"),
            new Guid("{ab355070-c87f-49f7-801f-ddbf9df610e2}"),
            new Guid("{acbbf175-f43a-4ab4-ac0e-38898f5dbdc6}"),
            new Guid("{7af4b726-e2f1-4340-af21-d0117b07a488}"),
            new Guid("{3cc2d075-2e20-421e-aea5-b45b34f7a2c3}"),
            new Guid("{8ac3a42e-b284-4bd7-aeee-471e9be34904}"),
            new Guid("237d916c-cfcc-47a8-a6fd-717680a51acd") // Mask
        };
    }
}
