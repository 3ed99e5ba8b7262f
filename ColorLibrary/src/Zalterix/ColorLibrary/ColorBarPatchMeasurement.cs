/*
 * Holds one measured patch of a colour bar: its Lab, remission, spectral density and CMYK
 * readings, its position and width along the strip, its reference type and the ink it carries.
 * ColorBarMeasurement writes PatchType, PatchColor and PatchColors from the matched reference
 * patch, and sets position and width when it lays the patches out. CalculateDensity reduces the
 * readings to one density for a chosen channel and refreshes the four-entry Densities array. Clone
 * gives each copy its own colour objects and lists, so correcting one copy for paper white leaves
 * the other untouched.
 */
using System;
using System.Collections.Generic;

namespace Zalterix.ColorLibrary
{
	[Serializable]
	public class ColorBarPatchMeasurement : ICloneable
	{
        /// <summary>
        /// Stays -1 until CalculateDensity records the channel it was asked for. The value is
        /// stored even when the density falls back to K.
        /// </summary>
        private int m_densityChannel = -1;
        /// <summary>
        /// Holds C, M, Y and K in that order once CalculateDensity has run. Before then all four
        /// entries are zero.
        /// </summary>
        private double[] m_densities = new double[4];

        /// <summary>
        /// The single value picked by CalculateDensity for DensityChannel.
        /// </summary>
        private double m_density;
        public int DensityChannel
        {
            get { return m_densityChannel; }
            set { m_densityChannel = value; }
        }

        public double Density
        {
            get { return m_density; }
            set { m_density = value; }
        }

        public double[] Densities
        {
            get { return m_densities; }
            set { m_densities = value; }
        }

        /// <summary>
        /// Channels 1 to 4 select C, M, Y or K. A value from 400 to 700 selects the spectral
        /// density band of that wavelength in 10 nm steps, so 550 reads band 15. Any other value
        /// falls back to K. Densities is refreshed in every case.
        /// </summary>
        public void CalculateDensity(int densityChannel)
        {
            m_densityChannel = densityChannel;
            switch(densityChannel)
            {
                case 1:
                {
                    m_density = m_cMYK.C;
                    break;
                }
                case 2:
                {
                    m_density = m_cMYK.M;
                    break;
                }
                case 3:
                {
                    m_density = m_cMYK.Y;
                    break;
                }
                case 4:
                {
                    m_density = m_cMYK.K;
                    break;
                }
                default:
                {
                    if (densityChannel >= 400 && densityChannel <= 700)
                    {
                        // Integer division maps wavelengths between steps down to the lower band,
                        // so 455 reads band 5.
                        int index = (densityChannel - 400) / 10;
                        // Wavelengths from 400 to 700 give indices 0 to 30, the 31 bands of the
                        // spectral density curve, so 700 reads the last band.
                        if (index >= 0 && index < 31)
                        {
                            m_density = m_graphDValue.Values[index];
                        }
                    }
                    else
                    {
                        m_density = m_cMYK.K;
                    }
                    break;
                }
            }

			// These write into the array that the Densities property currently holds rather than a
			// new one, so a reference taken earlier sees the update.
			Densities[0] = m_cMYK.C;
			Densities[1] = m_cMYK.M;
			Densities[2] = m_cMYK.Y;
			Densities[3] = m_cMYK.K;
        }

        private Lab m_labValue = new Lab();
        public Lab LabValue
        {
            get { return m_labValue; }
            set { m_labValue = value; }
        }
        private Remission m_remissionValue = new Remission();
        public Remission RemissionValue
        {
            get { return m_remissionValue; }
            set { m_remissionValue = value; }
        }
        private GraphD m_graphDValue = new GraphD();
        public GraphD GraphDValue
        {
            get { return m_graphDValue; }
            set { m_graphDValue = value; }
        }
        private CMYK m_cMYK = new CMYK();
        public CMYK CMYK
        {
            get { return m_cMYK; }
            set { m_cMYK = value; }
        }
        /// <summary>
        /// Set from the reference by ColorBarMeasurement.CheckColorBar, which also writes NO for
        /// patches that fail the correlation or density check.
        /// </summary>
        private string m_patchType;
        public string PatchType
        {
            get { return m_patchType; }
            set { m_patchType = value; }
        }
        private double m_patchWidth = 0;
        public double PatchWidth
        {
            get { return m_patchWidth; }
            set { m_patchWidth = value; }
        }
        /// <summary>
        /// Set by ColorBarMeasurement.UpdatePatchPositions, which lays patches back to back, so the
        /// value is the left edge in the same unit as PatchWidth.
        /// </summary>
        private double m_patchPosition = 0;
        public double PatchPosition
        {
            get { return m_patchPosition; }
            set { m_patchPosition = value; }
        }
        private double m_correlation = 0;
        public double Correlation
        {
            get { return m_correlation; }
            set { m_correlation = value; }
        }
        private List<int> m_patchColors = new List<int>();
        private int m_patchColor;
        private long m_inkID;
        private double m_inkZone;

        #region Patch Calculation

        private double CalculatePatchCorrelation(ColorBarPatchMeasurement patch)
		{
			// Gives zero instead of a correlation when either curve is missing.
			if (this.GraphDValue == null || patch.GraphDValue == null) return 0;
			return this.GraphDValue.Correlation(patch.GraphDValue);
		}

        #endregion

        #region Variables

        /// <summary>
        /// A 1-based index into the reference bar's PatchColorsRemission. For a DP patch it also
        /// selects the tint percentage from PatchColors, and zero marks a full-area patch during
        /// matching.
        /// </summary>
        public int PatchColor
		{
			get { return m_patchColor; }
			set { m_patchColor = value; }
		}

        public List<int> PatchColors
		{
			get { return m_patchColors; }
			set { m_patchColors = value; }
		}

        public long InkID
        {
            get { return m_inkID; }
            set { m_inkID = value; }
        }

        public double InkZone
        {
            get { return m_inkZone; }
            set { m_inkZone = value; }
        }

		#endregion

        public override string ToString()
        {
            // Without CMYK, the base type name is returned. Lab is read without a null check.
            if (m_cMYK == null) return base.ToString();
          string str = "Type: " + m_patchType;
          // A null colour list leaves out the Colors section.
          if (m_patchColors != null)
          {
              str += "  Colors:";
              foreach (int i in m_patchColors)
              {
                  str += " " + i.ToString();
              }
          }
          str += "  Density:  C: " + m_cMYK.C.ToString("f2") + "  M: " + m_cMYK.M.ToString("f2") + "  Y: " + m_cMYK.Y.ToString("f2") + "  K: " + m_cMYK.K.ToString("f2");
          str += "  Lab: " + m_labValue.L.ToString("f1") + " " + m_labValue.a.ToString("f1") + " " + m_labValue.b.ToString("f1");
          return str;
        }

        #region ICloneable Members

        public object Clone()
        {
            // The colour objects, Densities and PatchColors are copied, since MemberwiseClone copies
            // only their references.
            ColorBarPatchMeasurement patch = (ColorBarPatchMeasurement)this.MemberwiseClone();
            patch.PatchColors = m_patchColors == null ? null : new List<int>(m_patchColors);
            // Each colour object is cloned without a null check, so all four must be set before
            // cloning.
            patch.CMYK = (CMYK)this.CMYK.Clone();
            patch.Densities = new double[Densities.Length];
            System.Array.Copy(Densities, patch.Densities, Densities.Length);
            patch.GraphDValue = (GraphD)this.GraphDValue.Clone();
            patch.LabValue = (Lab)this.LabValue.Clone();
            patch.RemissionValue = (Remission)this.RemissionValue.Clone();
            return patch;
        }

        #endregion
	}
}
