using System;

namespace Zalterix.ColorLibrary
{
    /// <summary>
    /// Illuminant and observer of colorimetric values, with the white point they are relative to.
    /// </summary>
    [Serializable]
    public class IlluminantObserver
    {
        private IlluminantType m_illuminant;
        private ObserverType m_observer;
        private double[] m_whitePoint;

        /// <summary>
        /// The white point is kept from source when it has the same illuminant and observer;
        /// otherwise it is computed from the CIE tables when first needed.
        /// </summary>
        public IlluminantObserver(IlluminantType illuminant, ObserverType observer, IlluminantObserver source)
        {
            m_illuminant = illuminant;
            m_observer = observer;
            if (source != null && source.Illuminant == illuminant && source.Observer == observer)
            {
                m_whitePoint = source.m_whitePoint;
            }
        }

        public IlluminantType Illuminant
        {
            get { return m_illuminant; }
        }

        public ObserverType Observer
        {
            get { return m_observer; }
        }

        /// <summary>
        /// X, Y, Z of the perfect white (Y = 100).
        /// </summary>
        public double[] WhitePoint
        {
            get
            {
                if (m_whitePoint == null)
                {
                    Remission white = new Remission();
                    for (int i = 0; i < white.Values.Length; i++)
                    {
                        white.Values[i] = 1.0;
                    }
                    XYZ xyz = ColorTransform.RemissionToXYZ(white, m_illuminant, m_observer);
                    m_whitePoint = new double[] { xyz.X, xyz.Y, xyz.Z };
                }
                return m_whitePoint;
            }
        }
    }
}
