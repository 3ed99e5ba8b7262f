using System;

namespace Zalterix.ColorMeasurement
{
    /// <summary>
    /// Measurement condition of a spectral reading (ISO 13655).
    /// </summary>
    public enum MeasurementConditionType
    {
        M0 = 0
    }

    /// <summary>
    /// Colour difference formula: CIE76 (Euclidean distance in CIELAB) or CIEDE2000.
    /// </summary>
    public enum DeltaEFormulaType
    {
        CIE76 = 0,
        CIEDE2000
    }
}
