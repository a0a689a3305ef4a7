namespace SelleVan.Assets.Interface
{
    /// <summary>
    /// Result of adding a media file to the library.
    /// </summary>
    public enum AssetAddErrCode
    {
        NoError = 0,
        NotExist = 1,
        NotSupport = 2,
        InternalError = 3,
        LackQuickTimeDecoder = 4,
        ProtectedByDRM = 5,
        LicenseUpdateRequired = 6,
        LimitationActiveRequired = 7,
        NoAudioSupport = 8,
        UnknowAudioFormat = 9
    }
}
