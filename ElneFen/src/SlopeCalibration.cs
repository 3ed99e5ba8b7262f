using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace ElneFen
{
    public class SlopeCalibration
    {
		#region Member Values
		private List<float> m_SlopeValue;
		private List<float> m_SlopeReference;
		#endregion

		#region Constructor
		public SlopeCalibration()
		{
			m_SlopeValue = new List<float>();
			m_SlopeReference = new List<float>();
			m_SlopeValue.Add(0);
			m_SlopeReference.Add(0);
		}
		#endregion

		#region Public Methods
		public List<float> SlopeValue
		{
			get { return m_SlopeValue; }
		}
		public List<float> SlopeReference
		{
			get { return m_SlopeReference; }
		}
		public void Clear()
		{
			m_SlopeValue.Clear();
			m_SlopeReference.Clear();
			m_SlopeValue.Add(0);
			m_SlopeReference.Add(0);
		}
		/// <summary>
		/// Both lists are sorted independently, so a pair added out of order is not kept together;
		/// the curve stays monotonic only because value and reference are paired by rank.
		/// </summary>
		public void Add(float reference, float value)
		{
			m_SlopeValue.Add(value);
			m_SlopeReference.Add(reference);
			m_SlopeValue.Sort();
			m_SlopeReference.Sort();
		}
		/// <summary>
		/// Looks up x on the reference axis and returns the matching interpolated value, clamped to
		/// the first and last segment; the leading (0, 0) point always anchors the lower end.
		/// </summary>
		public float Calculate(float x)
		{
			int index = 0;

			// If only the default point is available return x unaltered
			int maxIndex = Math.Min(m_SlopeValue.Count, m_SlopeReference.Count) - 1;
			if(maxIndex < 1) { return x; } // Do not correct value

			// Assure that the requested value is within the range of values
			if (x <= m_SlopeReference[0]) // Do not extrapolate beyond the first point
            {
				index = 0;
            }
			else if(x >= m_SlopeReference[maxIndex]) // Do not extrapolate beyond the last point
            {
				// At or above the last reference the last segment is used, so x beyond the range
				// is interpolated along that segment rather than held constant.
				index = maxIndex - 1;
            }
			else // Find the index to the two values that are closest to x
            {
				while (index < maxIndex -1 && x > m_SlopeReference[index + 1])
				{
					index++;
				}
			} // else
			
			// Points hold reference in X and value in Y, so x is interpolated on the reference axis.
			PointF p1 = new PointF(m_SlopeReference[index], m_SlopeValue[index]);
			PointF p2 = new PointF(m_SlopeReference[index + 1], m_SlopeValue[index + 1]);

			// If both points are on the same location return their average
			if (Math.Abs(p1.X - p2.X) < 0.00001f)
			{
				return (p1.Y + p2.Y) / 2;
			}

			// Return the interpolated value between the two points
			return (p1.Y * (p2.X - x) / (p2.X - p1.X)) + (p2.Y * (x - p1.X) / (p2.X - p1.X));
		}
		#endregion
	}
}
