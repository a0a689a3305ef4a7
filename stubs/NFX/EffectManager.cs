// Stand-in for the NFX effect engine's effect manager (COM EffectManagerClass): catalogue, names, flags, thumbnails and kinds of the installed effect packages.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace NFX
{
    public enum FXThumbnailSize
    {
        FXTHUMB_SIZE_LARGE
    }

    public interface IEffectManager
    {
        uint EffectLanguage { get; set; }
        uint EffectCount { get; }
        Guid GetEffectGUID(uint index);
        string GetEffectName(ref Guid effectId);
        uint GetEffectFlags(ref Guid effectId);
        IStream GetEffectThumbDIB(ref Guid effectId, FXThumbnailSize size);
    }

    public interface IEffectIdentify
    {
        bool IsDeshakeEffect(Guid effectId);
        bool IsFastSlowEffect(Guid effectId);
        bool IsFilmLookEffect(Guid effectId);
        bool IsTiltShiftEffect(Guid effectId);
    }

    public interface IEffectResourcePathConfigure
    {
        void PutPath(string path);
    }

    public interface IFastSlowEffectEnumerator
    {
        uint GetCount();
        void GetEffectInfo(uint index, out Guid effectId, out double speed);
    }

    /// <summary>
    /// The effects come from effect packages, which are not installed here: the catalogue is empty,
    /// every effect id is unknown (no name, no flags, no thumbnail) and no id is of a special kind.
    /// </summary>
    public class EffectManagerClass : IEffectManager, IEffectIdentify, IEffectResourcePathConfigure, IFastSlowEffectEnumerator
    {
        public uint EffectLanguage { get; set; }

        public uint EffectCount
        {
            get { return 0; }
        }

        public Guid GetEffectGUID(uint index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        /// <summary>Null for an effect that no package holds.</summary>
        public string GetEffectName(ref Guid effectId)
        {
            return null;
        }

        public uint GetEffectFlags(ref Guid effectId)
        {
            return 0;
        }

        public IStream GetEffectThumbDIB(ref Guid effectId, FXThumbnailSize size)
        {
            throw new ArgumentException("Unknown effect " + effectId, "effectId");
        }

        public bool IsDeshakeEffect(Guid effectId)
        {
            return false;
        }

        public bool IsFastSlowEffect(Guid effectId)
        {
            return false;
        }

        public bool IsFilmLookEffect(Guid effectId)
        {
            return false;
        }

        public bool IsTiltShiftEffect(Guid effectId)
        {
            return false;
        }

        /// <summary>The folder of the effects' resources; with no package installed there is nothing to load from it.</summary>
        public void PutPath(string path)
        {
        }

        public uint GetCount()
        {
            return 0;
        }

        public void GetEffectInfo(uint index, out Guid effectId, out double speed)
        {
            throw new ArgumentOutOfRangeException("index");
        }
    }
}
