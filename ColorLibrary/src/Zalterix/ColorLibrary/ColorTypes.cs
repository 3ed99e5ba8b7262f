using System;

namespace Zalterix.ColorLibrary
{
    /// <summary>
    /// White reference of a reading: absolute (against the perfect white) or relative to paper.
    /// </summary>
    public enum WhiteRefType
    {
        Absolute = 0,
        Abs = Absolute,
        Paper
    }

    /// <summary>
    /// CIE illuminant under which colorimetric values are computed; Undefined means none is set.
    /// </summary>
    public enum IlluminantType
    {
        Undefined = 0,
        CIE_D50
    }

    /// <summary>
    /// CIE standard colorimetric observer.
    /// </summary>
    public enum ObserverType
    {
        CIE_1931_2 = 0
    }
}
