/*
 * Lists bound property names. XmlSerializer writes each member under its exact name, so the
 * spelling and mixed case here are the XML values, and renaming a member changes what is read and
 * written.
 */
using System.Xml.Serialization;

namespace SelleVan.Editing.WlmmConv
{
    public enum BoundPropertyName
    {
        AspectRatio,
        automatic,
        SoundTrackMix,
        Volume,
        Mute,
        brightness,
        effectType,
        center,
        scale,
        whichChoice,
        translation,
        diffuseColor,
        transparency,
        /// <summary>
        /// Serializes as "string", which can't be a plain member name because it is a C# keyword.
        /// </summary>
        [XmlEnum("string")]
        xstring,
        family,
        horizontal,
        size,
        style,
        justify,
        length,
        maxExtent,
        rotateStepNinety,
        TextTransparency,
        AudioFadeInDuration,
        AudioFadeOutDuration,
        color,
        position
    }
}
