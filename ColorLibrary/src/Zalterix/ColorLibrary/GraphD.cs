using System;

namespace Zalterix.ColorLibrary
{
    /// <summary>
    /// Spectral density curve: 31 densities from 400 to 700 nm in 10 nm steps, index (nm - 400) / 10.
    /// </summary>
    [Serializable]
    public class GraphD : Spectrum
    {
        public GraphD()
        {
        }

        /// <summary>
        /// Shape similarity of two curves: the Pearson correlation of their 31 values, from -1 to 1.
        /// A missing or flat curve has no shape and gives 0.
        /// </summary>
        public double Correlation(GraphD other)
        {
            if (other == null)
            {
                return 0;
            }
            double meanThis = 0;
            double meanOther = 0;
            for (int i = 0; i < Values.Length; i++)
            {
                meanThis += Values[i];
                meanOther += other.Values[i];
            }
            meanThis /= Values.Length;
            meanOther /= Values.Length;

            double covariance = 0;
            double varianceThis = 0;
            double varianceOther = 0;
            for (int i = 0; i < Values.Length; i++)
            {
                double dThis = Values[i] - meanThis;
                double dOther = other.Values[i] - meanOther;
                covariance += dThis * dOther;
                varianceThis += dThis * dThis;
                varianceOther += dOther * dOther;
            }
            if (varianceThis == 0 || varianceOther == 0)
            {
                return 0;
            }
            return covariance / Math.Sqrt(varianceThis * varianceOther);
        }

        public double MaxDensity()
        {
            double max = double.MinValue;
            foreach (double value in Values)
            {
                max = Math.Max(max, value);
            }
            return max;
        }

        /// <summary>
        /// Band-by-band difference as a new curve; neither operand changes.
        /// </summary>
        public static GraphD operator -(GraphD minuend, GraphD subtrahend)
        {
            GraphD result = (GraphD)minuend.Clone();
            for (int i = 0; i < result.Values.Length; i++)
            {
                result.Values[i] -= subtrahend.Values[i];
            }
            return result;
        }
    }
}
