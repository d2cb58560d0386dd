/*
 * Converts an FpColor value to a System.Drawing.Color.
 */
using System;
using System.Drawing;

namespace Ralnoren.Common.DataStructures
{
    public static class FpColorExtension
    {
        /// <summary>
        /// Named members map to the matching named colors. Transparent maps to Color.Empty, whose
        /// ARGB value is 0 and whose IsEmpty is true. Any other byte cast to FpColor, such as 9,
        /// reaches default and throws.
        /// </summary>
        public static Color ToSystemDrawingColor(this FpColor fpColor)
        {
            switch (fpColor)
            {
                case FpColor.Blue:
                    return Color.Blue;
                case FpColor.Red:
                    return Color.Red;
                case FpColor.Transparent:
                    return Color.Empty;
                case FpColor.White:
                    return Color.White;
                case FpColor.Yellow:
                    return Color.Yellow;
                default:
                    throw new Exception("Invalid value finger print color " + fpColor);
            }
        }
    }
}
