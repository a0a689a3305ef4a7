/*
 * Carries one extent's measurements and bound properties. ExtentsMapper answers formula variables
 * from these values. ExtentPosition is the mutable X/Y pair used for TextPosition and also
 * returned by a POS formula.
 */
using System;

namespace SelleVan.Editing.WlmmConv
{
    internal sealed class ExtentPosition
    {
        public double X { get; set; }
        public double Y { get; set; }
        public ExtentPosition(double x, double y)
        {
            this.X = x; this.Y = y;
        }
    }

    internal sealed class ExtentInfo
    {
        public ExtentType Type { get; set; }
        public string Name { get; set; }
        public double CurrentSourceLength { get; set; }
        public double PreviousSourceLength { get; set; }
        public double ExtentDuration { get; set; }
        public double ProjectAspectRatio { get; set; }
        public double SourceOpacity { get; set; }
        public double AudioLevel { get; set; }

        public ExtentPosition TextPosition { get; set; }
        /// <summary>
        /// Read both by property name and by fixed positions 0, 1 and 2 in ExtentsMapper.
        /// </summary>
        public BoundPropertyBase[] BoundPropertySet { get; set; }
    }
}
