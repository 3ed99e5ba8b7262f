/*
 * Holds one colour patch of a reference: its name, a norm Lab value, per-channel temperature
 * coefficients and warning and error limits, usually parsed from one whitespace-separated line.
 * The temperature-adjusted reference is rebuilt from norm, coefficients and temperature whenever
 * one of those is set through its property. A measured Lab value, once stored, is compared with
 * that reference to give a colour difference and a "+", "0" or "-" grade. An item with no
 * measurement reports the largest double as its difference and an empty grade.
 */
using System;
using Zalterix.ColorLibrary;
using Zalterix.ColorMeasurement;
using System.Globalization;

namespace ElneFen
{
    [Serializable()]

	/// <summary>
	/// This class will handle the ref items. 
	/// </summary>
    public class MelvavelCheckReferenceItem
    {
		#region Member Values
		private string m_colorName = "";
        private Lab m_labNormReference = new Lab();
        private Lab m_labCoefficients = new Lab();
        /// <summary>
        /// Only RecalcReference writes this, and it changes the fields of the same object, so a
        /// caller holding the returned Lab sees each recalculation.
        /// </summary>
        private Lab m_labReference = new Lab();
        /// <summary>
        /// Null means the patch has not been measured; DeltaE, DeltaE2000 and Quality all check for
        /// it.
        /// </summary>
        private Lab m_labValue = null;
        private double m_temperature = 22.5;
        /// <summary>
        /// These defaults apply when a line has fewer than nine or eight fields.
        /// </summary>
        private double m_deltaEWarning = 0.5;
        private double m_deltaEError = 1.0;
        #endregion

        public MelvavelCheckReferenceItem()
        {
        }

        public MelvavelCheckReferenceItem(string line)
        {
            // Consecutive spaces or tabs count as one separator.
            string[] split = line.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Both constructors funnel into InitReferenceItem, so parsing rules live in one place.
            InitReferenceItem(split);
            
           
        }

        public MelvavelCheckReferenceItem(string[] entries)
        {
            InitReferenceItem(entries);
        }

        /// <summary>
        /// Fields: name, norm L a b, temperature coefficients L a b, error limit, warning limit.
        /// Missing or bad fields keep their defaults.
        /// </summary>
        public void InitReferenceItem(string[] entries)
        {
            // An empty array keeps the name "" and every default, but the reference is still
            // recalculated below.
            if (entries.Length >= 1)
            {
                m_colorName = entries[0];
            }


            // A fixed culture makes "." the decimal separator whatever the machine settings are.
            IFormatProvider format = new CultureInfo("en-US");
            // Fields are read in whole groups: a line with 5 or 6 fields sets the norm but leaves
            // the coefficients at their defaults.
            if (entries.Length >= 4)
            {
                double val;
                if (Double.TryParse(entries[1], NumberStyles.Any, format, out val))
                {
                    m_labNormReference.L = val;
                }

                double a;
                if (Double.TryParse(entries[2], NumberStyles.Any, format, out a))
                {
                    m_labNormReference.a = a;
                }

                double b;
                if (Double.TryParse(entries[3], NumberStyles.Any, format, out b))
                {
                    m_labNormReference.b = b;
                }
            }
            if (entries.Length >= 7)
            {
                double val;
                if (Double.TryParse(entries[4], NumberStyles.Any, format, out val))
                {
                    m_labCoefficients.L = val;
                }

                double a;
                if (Double.TryParse(entries[5], NumberStyles.Any, format, out a))
                {
                    m_labCoefficients.a = a;
                }

                double b;
                if (Double.TryParse(entries[6], NumberStyles.Any, format, out b))
                {
                    m_labCoefficients.b = b;
                }
            }
            if (entries.Length >= 8)
            {
                double val;
                if (Double.TryParse(entries[7], NumberStyles.Any, format, out val))
                {
                    m_deltaEError = val;
                }
            }
            if (entries.Length >= 9)
            {
                double val;
                if (Double.TryParse(entries[8], NumberStyles.Any, format, out val))
                {
                    m_deltaEWarning = val;
                }
            }
            // Runs after parsing so the reference matches the new values; at the default 22.5
            // degrees the temperature term is zero and the reference equals the norm.
            RecalcReference();
        }
		#region Properties
		public string ColorName
        {
            get { return m_colorName; }
            set { m_colorName = value; }
        }

        /// <summary>
        /// Changing L, a or b on the returned object does not run RecalcReference; only assigning a
        /// whole Lab through this setter does.
        /// </summary>
        public Lab LabNormReference
        {
            get { return m_labNormReference; }
            set
            {
                m_labNormReference = value;
                RecalcReference();
            }
        }

        public Lab LabCoefficients
        {
            get { return m_labCoefficients; }
            set
            {
                m_labCoefficients = value;
                RecalcReference();
            }
        }

        public Lab LabReference
        {
            get { return m_labReference; }
        }

        public Lab LabValue
        {
            get { return m_labValue; }
            set
            {
                m_labValue = value;
            }
        }
		#endregion

		public double DeltaE
        {
            get
            {
                if (m_labValue == null)
                {
                    // The largest double stands in for a distance, so callers that format or
                    // compare it should check LabValue first.
                    return double.MaxValue;
                }
                else
                {
                    // This uses the library's default formula; the grade below is based on it, not
                    // on DeltaE2000.
                    return m_labValue.DeltaE(m_labReference);
                }
            }
        }

        public double DeltaE2000
        {
            get
            {
                if (m_labValue == null)
                {
                    return double.MaxValue;
                }
                else
                {
                    // Same as DeltaE but with the CIEDE2000 formula chosen explicitly.
                    return m_labValue.DeltaE(m_labReference,DeltaEFormulaType.CIEDE2000);
                }
            }
        }

        public string Quality
        {
            get
            {
                if (m_labValue == null)
                {
                    // An empty grade matches none of the cases counted by
                    // MelvavelCheckReference.Quality, which also skips unmeasured items.
                    return "";
                }

                // With the default limits, a difference of 0.3 gives "+", 0.8 gives "0" and 1.2
                // gives "-".
                double dE = DeltaE;

                // Warning is the tighter limit: at or under it gives "+", at or under the error
                // limit gives "0".
                if (dE <= m_deltaEWarning)
                {
                    return "+";
                }
                else if (dE <= m_deltaEError)
                {
                    return "0";
                }
                else
                {
                    return "-";
                }

            }
        }


        /// <summary>
        /// Setting the temperature recalculates the reference, so the file values must be loaded
        /// first.
        /// </summary>
        public double Temperature
        {
            get
            {
                return m_temperature;
            }
            set
            {
                m_temperature = value;
                RecalcReference();
            }
        }

        public double DeltaEWarning
        {
            get
            {
                return m_deltaEWarning;
            }
            set
            {
                m_deltaEWarning = value;
            }
        }

        public double DeltaEError
        {
            get
            {
                return m_deltaEError;
            }
            set
            {
                m_deltaEError = value;
            }
        }

        private void RecalcReference()
        {

            // The coefficients give the change per 10 degrees from 22.5; for example a coefficient
            // of 0.4 at 27.5 degrees adds 0.2.
            m_labReference.L = m_labNormReference.L + m_labCoefficients.L * (m_temperature - 22.5) / 10.0;
            // The a and b channels use the same rule as L, each with its own coefficient.
            m_labReference.a = m_labNormReference.a + m_labCoefficients.a * (m_temperature - 22.5) / 10.0;
            m_labReference.b = m_labNormReference.b + m_labCoefficients.b * (m_temperature - 22.5) / 10.0;
        }

      
        
    }
}
