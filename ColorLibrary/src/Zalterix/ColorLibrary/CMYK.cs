using System;

namespace Zalterix.ColorLibrary
{
    /// <summary>
    /// Densities of the four process channels, with the reference, polarisation filter and density
    /// filter (status) they were measured with.
    /// </summary>
    [Serializable]
    public class CMYK : ICloneable
    {
        private double m_c;
        private double m_m;
        private double m_y;
        private double m_k;
        private WhiteRefType m_reference = WhiteRefType.Absolute;
        private bool m_polfilter;
        private string m_filter;

        public CMYK()
        {
        }

        public CMYK(double c, double m, double y, double k)
        {
            m_c = c;
            m_m = m;
            m_y = y;
            m_k = k;
        }

        public double C
        {
            get { return m_c; }
            set { m_c = value; }
        }

        public double M
        {
            get { return m_m; }
            set { m_m = value; }
        }

        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        public double K
        {
            get { return m_k; }
            set { m_k = value; }
        }

        public WhiteRefType Reference
        {
            get { return m_reference; }
            set { m_reference = value; }
        }

        public bool Polfilter
        {
            get { return m_polfilter; }
            set { m_polfilter = value; }
        }

        public string Filter
        {
            get { return m_filter; }
            set { m_filter = value; }
        }

        /// <summary>
        /// Density distance of the two readings: the root of the summed squared channel
        /// differences. It is 0 for equal readings and grows with the ink load against a zero CMYK.
        /// </summary>
        public double DensityCorrelation(CMYK other)
        {
            double dc = m_c - other.C;
            double dm = m_m - other.M;
            double dy = m_y - other.Y;
            double dk = m_k - other.K;
            return Math.Sqrt(dc * dc + dm * dm + dy * dy + dk * dk);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
