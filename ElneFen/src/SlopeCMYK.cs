using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalterix.ColorLibrary;

namespace ElneFen
{
	/// <summary>
	/// This class is delared to correct the CMYK values according to a slope correction.
	/// </summary>
    public class SlopeCMYK
    {
		#region Member Values
        private SlopeCalibration m_cyan = new SlopeCalibration();
        private SlopeCalibration m_magenta = new SlopeCalibration();
        private SlopeCalibration m_yellow = new SlopeCalibration();
        private SlopeCalibration m_black = new SlopeCalibration();
		#endregion

		#region Constructor(s)
		public SlopeCMYK()
        {
			m_cyan = new SlopeCalibration();
			m_magenta = new SlopeCalibration();
			m_yellow = new SlopeCalibration();
			m_black = new SlopeCalibration();
		}
		/// <summary>
		/// Parses groups of eight numbers per row: reference and value for cyan, magenta, yellow
		/// and black in that order. Trailing tokens short of a full group are ignored.
		/// </summary>
		public SlopeCMYK(string slope):this()
		{
			float val1, ref1, val2, ref2, val3, ref3, val4, ref4;
			// float.TryParse uses the current culture, so decimal separators in the string must
			// match it.
			string[] valueStrings = slope.Split(new string[] { " ", "\t", ";", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

			int length = valueStrings.Length / 8;
			for (int index = 0; index < length; index++)
			{
				// A bad number stops parsing but keeps the rows already added, so a partly read
				// string yields a partial calibration.
				if (!float.TryParse(valueStrings[index * 8], out ref1))
				{
					return;
				}
				if (!float.TryParse(valueStrings[index * 8 + 1], out val1))
				{
					return;
				}
				if (!float.TryParse(valueStrings[index * 8 + 2], out ref2))
				{
					return;
				}
				if (!float.TryParse(valueStrings[index * 8 + 3], out val2))
				{
					return;
				}
				if (!float.TryParse(valueStrings[index * 8 + 4], out ref3))
				{
					return;
				}
				if (!float.TryParse(valueStrings[index * 8 + 5], out val3))
				{
					return;
				}
				if (!float.TryParse(valueStrings[index * 8 + 6], out ref4))
				{
					return;
				}
				if (!float.TryParse(valueStrings[index * 8 + 7], out val4))
				{
					return;
				}
				Cyan.Add(ref1, val1);
				Magenta.Add(ref2, val2);
				Yellow.Add(ref3, val3);
				Black.Add(ref4, val4);
			}
		}
		#endregion

		#region Public Methods
		public SlopeCalibration Cyan
        {
            get { return m_cyan; }
            set { m_cyan = value; }
        }

        public SlopeCalibration Magenta
        {
            get { return m_magenta; }
            set { m_magenta = value; }
        }

        public SlopeCalibration Yellow
        {
            get { return m_yellow; }
            set { m_yellow = value; }
        }

        public SlopeCalibration Black
        {
            get { return m_black; }
            set { m_black = value; }
        }
		/// <summary>
		/// This function will correct the given CMYK color value.
		/// </summary>
		/// <param name="cmyk">The color value that should be corrected using the slope correction.</param>
		public void Slope(ref CMYK cmyk)
        {
            cmyk.C = Cyan.Calculate((float)cmyk.C);
            cmyk.M = Magenta.Calculate((float)cmyk.M);
            cmyk.Y = Yellow.Calculate((float)cmyk.Y);
            cmyk.K = Black.Calculate((float)cmyk.K);
        }

        /// <summary>
        /// The number of references used for the slope.
        /// </summary>
        public int Count
        {
            // The smallest list length over all channels; it includes the default (0, 0) point, so
            // an empty calibration reports 1.
            get
            {
                int count = int.MaxValue;

                count = Math.Min(count, Cyan.SlopeValue.Count);
                count = Math.Min(count, Cyan.SlopeReference.Count);
                count = Math.Min(count, Magenta.SlopeValue.Count);
                count = Math.Min(count, Magenta.SlopeReference.Count);
                count = Math.Min(count, Yellow.SlopeValue.Count);
                count = Math.Min(count, Yellow.SlopeReference.Count);
                count = Math.Min(count, Black.SlopeValue.Count);
                count = Math.Min(count, Black.SlopeReference.Count);

                return count;
            }
        }

        /// <summary>
        /// Deletes all cyan, magenta, yellow and black content.
        /// </summary>
        public void Clear()
        {
            Cyan.Clear();
            Magenta.Clear();
            Yellow.Clear();
            Black.Clear();
        }
		/// <summary>
		/// Returns the content of the SC trc file as it is saved on the orinting device.
		/// </summary>
		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			// Starts at 1 to leave out the default (0, 0) point, so the output can be parsed back
			// by the string constructor.
			for (int index = 1; index < this.Count; index++)
			{
				result.AppendLine(this.Cyan.SlopeReference[index] + "    " + this.Cyan.SlopeValue[index] + "    " + this.Magenta.SlopeReference[index] + "    " +
					this.Magenta.SlopeValue[index] + "    " + this.Yellow.SlopeReference[index] + "    " + this.Yellow.SlopeValue[index] + "    " + this.Black.SlopeReference[index] + "    " + this.Black.SlopeValue[index] + "  ");
			}
			return result.ToString().Trim();
		}
		/// <summary>
		/// This function here check each "SlopePair" (Value + Reference) to see if it is valid or not. 
		///  Validity is given if the reference and value are within 0.5 and 2.3 and the slope is within -20% and +20%.
		/// This is following the rules set within the RIP.
		/// </summary>
		/// <param name="reference">Value entered as cyan/magenta/yellow/black reference.</param>
		/// <param name="value">Value entered as cyan/magenta/yellow/black in trc file</param>
		public bool CheckSlope(double reference, double value)
		{
			if( reference < 0.5 || reference > 2.3 || value < 0.5 || value > 2.3)
            {
				return false;
            }
			// Ratio of value to reference; for example 1.1 / 1.0 = 1.1 passes, while 1.3 / 1.0 =
			// 1.3 fails.
			double slope = value / reference;
			if(slope < 0.79999 || slope > 1.20001) // To avoid rounding issues
            {
				return false;
            }
			return true;
		}
		/// <summary>
		/// This function here summarises the test for the Cyan, Magenta, Yellow and Black channels by it self.
		/// </summary>
		public string CheckSlopeValuesCMYK()
		{
			string message = "";
			var slopeCollection = new Dictionary<string, SlopeCalibration>();
			slopeCollection.Add("Cyan", this.Cyan);
			slopeCollection.Add("Magenta", this.Magenta);
			slopeCollection.Add("Yellow", this.Yellow);
			slopeCollection.Add("Black", this.Black);
			foreach (var slope in slopeCollection)
			{
				if( slope.Value.SlopeValue.Count < slope.Value.SlopeReference.Count)
                {
					message += (slope.Key + " slope values and reference entries inconsistent" + Environment.NewLine);
					continue;
                }
				// Index 0 is the default (0, 0) point, which would always fail the range check, so
				// it is skipped.
				for (int index = 1; index < slope.Value.SlopeReference.Count; index++)
				{
					if( !CheckSlope(slope.Value.SlopeReference[index], slope.Value.SlopeValue[index]))
					{
						message += (slope.Key + " slope values are out of allowed range" + Environment.NewLine);
						break;
					}
					// References closer than 0.01 count as duplicates; unlike the range check this
					// does not stop the loop, so one message is added per pair.
					if(slope.Value.SlopeReference[index] < slope.Value.SlopeReference[index - 1] + 0.01)
                    {
						message += (slope.Key + " slope values are invalid (duplicated)" + Environment.NewLine);
					}
				}
			}
			return message;
		}
		#endregion
	}
}
