using SelleVan.Common;
using SelleVan.Editing.Hfx;

namespace SelleVan.Editing
{
    /// <summary>
    /// Simple enum types for duration, help the FXProperty to know what kind of duration it is and save proper data for serialization
    /// </summary>
    public enum FXPropertyType
    {
        Bool,
        Long,
        Double,
        Enum,
        Text,
        Color,
        Frame,
        Position,   //for 9.5
        Scale,      //for 9.5
        Speed,      //for 9.6s
        Unknown
    }
}
