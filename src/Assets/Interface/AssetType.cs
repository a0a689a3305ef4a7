/*
 * Bit-flag asset kinds, one bit per kind, so kinds combine with | and are tested with &; None and
 * Empty are both zero.
 */
using System;

namespace SelleVan.Assets.Interface
{
	[Flags]
    public enum AssetType
    {
        None    = 0x00,
        Empty   = None,
        Video   = 0x01,
        Image   = 0x02,
        Audio   = 0x04,
        Graphics = 0x08,
        Music   = 0x10,
        VideoEffect = 0x20,
        AudioEffect = 0x40,
        Text    = 0x80,
        VideoTransition = 0x100,
        AudioTransition = 0x200,
        VideoGroup      = 0x400,
        AudioGroup      = 0x800,
        MovieWizardTemplate = 0x1000,
        Scene = 0x2000,
        PictureInPictureTemplate = 0x4000,
        Placeholder = 0x8000,
        CompositeObject = 0x10000,
        /// <summary>
        /// 0x1FFFF sets all seventeen bits, from Video (0x01) up to CompositeObject (0x10000).
        /// </summary>
        All     = 0x1FFFF
    }
}
