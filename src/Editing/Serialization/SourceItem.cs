/*
 * Serializable base of source items, holding a stream index, labels, a link, an aspect ratio, a
 * checksum, basic and custom effect lists, and fade-in and fade-out transitions. It sets no id or
 * version itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

using SelleVan.Assets.Interface;

namespace SelleVan.Editing.Serialization
{
    public abstract class SourceItem : VisualItem
    {
        [DefaultValue(0)]
        public int StreamIndex;

        [Obsolete]
        public Color Label;

        [DefaultValue(LabelType.Transparent)]
        public LabelType Label2;

        [DefaultValue(0)]
        public int LinkedItem;

        [DefaultValue(-1)]
        public double AspectRatio = -1;

        public string CheckSum;

        public EffectItem[] BasicEffects;

        public EffectItem[] CustomEffects;

        public TransitionItem FadeInTransition;

        public TransitionItem FadeOutTransition;
    }
}
