namespace SelleVan.MovieOption.Interface {
    /// <summary>
    /// Movie resolution.
    /// </summary>
    public enum OptionsResolution {
        /// <summary>opt resolution.</summary>
        Res_Unknown = 0,
        /// <summary>resolution number.</summary>
        Res_352_288 = 1,
        /// <summary>resolution number.</summary>
        Res_352_576 = 2,
        /// <summary>resolution number.</summary>
        Res_480_576 = 3,
        /// <summary>resolution number.</summary>
        Res_704_576 = 4,
        /// <summary>resolution number.</summary>
        Res_720_576 = 5,
        /// <summary>resolution number.</summary>
        Res_Automatic = 6,
        /// <summary>resolution number.</summary>
        Res_544_576 = 7,
        /// <summary>resolution number.</summary>
        Res_1920_1080 = 8,
        /// <summary>resolution number.</summary>
        Res_1440_1080 = 9,
        /// <summary>resolution number.</summary>
        Res_1280_720 = 10,
        /// <summary>resolution number.</summary>
        Res_1280_1080 = 11,
        /// <summary>resolution number.</summary>
        Res_960_1080 = 12
    };

    /// <summary>
    /// Movie format sample rate.
    /// </summary>
    public enum OptionsSampleRate {
        /// <summary>opt empty.</summary>
        SampleRate_Unknown = 0,
        /// <summary>sample rate 32.</summary>
        SampleRate_32 = 1,
        /// <summary>sample rate 44.</summary>
        SampleRate_44 = 2,
        /// <summary>sample rate 48.</summary>
        SampleRate_48 = 3
    };

    /// <summary>
    /// Movie option movie type.
    /// </summary>
    public enum OptionsMovieType {
        /// <summary>opt type.</summary>
        Type_Undefined = 0,
        /// <summary>movie type.</summary>
        Type_AudioCD = 1,
        /// <summary>movie type.</summary>
        Type_VCD = 2,
        /// <summary>movie type.</summary>
        Type_SVCD = 3,
        /// <summary>movie type.</summary>
        Type_DVDVideo = 4,
        /// <summary>movie type.</summary>
        Type_DVDPVRVideo = 5,
        /// <summary>movie type.</summary>
        Type_MiniDVD = 6,
        /// <summary>movie type.</summary>
        Type_HDBurn = 7,
        /// <summary>movie type.</summary>
        Type_DVDMVRVideo = 8, //DVDreadyVideo
        /// <summary>movie type.</summary>
        Type_Movie = 9,
        /// <summary>movie type.</summary>
        Type_DVDVFRVideo = 10,
        /// <summary>movie type.</summary>
        Type_BDMV = 11,
        /// <summary>movie type.</summary>
        Type_BDAV = 12,
        /// <summary>movie type.</summary>
        Type_HDDVDVideo = 13,
        /// <summary>movie type.</summary>
        Type_AVCHD = 14,
        /// <summary>movie type.</summary>
        Type_HDDVDVR = 15,
        /// <summary>movie type.</summary>
        Type_DVD3X = 16
    };

    /// <summary>
    /// Movie video mode.
    /// </summary>
    public enum OptionsVideoMode {
        /// <summary>opt video mode.</summary>
        VideoMode_Unknown = 0,
        /// <summary>video mode pal.</summary>
        VideoMode_PAL = 1,
        /// <summary>video mode ntsc.</summary>
        VideoMode_NTSC = 2,
        /// <summary>video mode locale.</summary>
        VideoMode_Locale = 3,
        /// <summary>video mode automatic.</summary>
        VideoMode_Automatic = 4,
        /// <summary>video mode custom.</summary>
        VideoMode_Custom = 5,
        /// <summary>video mode secam.</summary>
        VideoMode_SECAM = 6
    };

    /// <summary>
    /// Movie option aspect ratio.
    /// </summary>
    public enum OptionsAspectRatio {
        /// <summary>opt aspect ratio.</summary>
        Aspect_Unknown = 0,
        /// <summary>Aspect ratio 4:3.</summary>
        Aspect_4_3,
        /// <summary>Aspect ratio 16:9.</summary>
        Aspect_16_9,
        /// <summary>Aspect customized.</summary>
        Aspect_Custom,
        /// <summary>Aspect by automatic.</summary>
        Aspect_Automatic
    };

    /// <summary>
    /// Title view mode.
    /// </summary>
    public enum TitleViewMode {
        /// <summary>opt view.</summary>
        Timeline = 0,
        /// <summary>opt view.</summary>
        Storyboard
    };

    /// <summary>
    /// Movie option movie frame rate.
    /// </summary>
    public enum OptionsFrameRate {
        /// <summary>opt fps.</summary>
        FrameRate_Undefined = 0, /* used if no precise framerate needed     */
        /// <summary>frame rate custom.</summary>
        FrameRate_Custom, /* correct framerate from user,cod compatible enum number     */
        /// <summary>frame rate auto.</summary>
        FrameRate_Automatic, /* framerate that encoders can process better may be chosen     */
        /// <summary>frame rate NTSC60.</summary>
        FrameRate_23_976,  /* NTSC60, 23.976 remains the same            */
        /// <summary>frame rate PAL_SECAM.</summary>
        FrameRate_24,  /* PAL_SECAM, 24 is changed to 25               */
        /// <summary>frame rate variable NAL rate.no variable machs 1.</summary>
        FrameRate_25,  /* variable NAL rate.no variable machs 1        */
        /// <summary>frame rate NTSC30.</summary>
        FrameRate_29_97,
        /// <summary>frame rate PAL High.Framerate for HD.</summary>
        FrameRate_50,
        /// <summary>auto mode framerate is 29.97.</summary>
        FrameRate_59_94        /* auto mode framerate are 29.97 or 23.976      */
    };

    /// <summary>
    /// Movie title type.
    /// </summary>
    public enum TitleType {
        /// <summary>opt type.</summary>
        SlideShow = 0,
        /// <summary>opt type.</summary>
        SingleVideo,
        /// <summary>opt type.</summary>
        Movie,
        /// <summary>title for disc; opens in express mode.</summary>
        TitleDisc,
        /// <summary>title for PC.</summary>
        TitlePC,
        /// <summary>title for mobile; opens in advanced mode.</summary>
        TitleMobile
    };

    #region OptionsAudioFormat

    /// <summary>
    /// Movie option audio format.
    /// </summary>
    public enum OptionsAudioFormat {
        /// <summary>opt audio format.</summary>
        Audio_Unknown = 0,  /* used if no MPG is selected at audio pin */
        /// <summary>opt audio format.</summary>
        Audio_MP2,  /* used if MPG is selected at audio pin and MPG format */
        /// <summary>LPCM audio format.</summary>
        Audio_LPCM,  /* used if no MPG is selected at audio pin and Wave format */
        /// <summary>AC3 audio format.</summary>
        Audio_AC3_2_0,
        /// <summary>automatic audio format.</summary>
        Audio_Automatic,
        /// <summary>AC3 audio format.</summary>
        Audio_AC3_5_1,
        /// <summary>AC3 audio format.</summary>
        Audio_AC3_5_0
    };

    #endregion
}
