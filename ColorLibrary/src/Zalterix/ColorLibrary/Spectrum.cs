using System;

namespace Zalterix.ColorLibrary
{
    /// <summary>
    /// 31 spectral values from 400 to 700 nm in 10 nm steps (index (nm - 400) / 10), measured with
    /// or without polarisation filter, absolute or relative to paper.
    /// </summary>
    [Serializable]
    public abstract class Spectrum : ICloneable
    {
        private double[] m_values = new double[31];
        private bool m_polfilter;
        private WhiteRefType m_reference = WhiteRefType.Absolute;

        public double[] Values
        {
            get { return m_values; }
            set { m_values = value; }
        }

        public bool Polfilter
        {
            get { return m_polfilter; }
            set { m_polfilter = value; }
        }

        public WhiteRefType Reference
        {
            get { return m_reference; }
            set { m_reference = value; }
        }

        /// <summary>A deep copy: the copy has values of its own.</summary>
        public object Clone()
        {
            Spectrum spectrum = (Spectrum)MemberwiseClone();
            spectrum.Values = (double[])m_values.Clone();
            return spectrum;
        }
    }
}
