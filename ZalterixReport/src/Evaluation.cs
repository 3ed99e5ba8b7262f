using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.Core;
using PersistentData;
using PersistentDataAccess;
using Zalterix.ColorLibrary;

namespace ZalterixReport
{
    /// <summary>
    /// What the report engines measure on a job's side: for a strip number (the strip a printing
    /// unit's ink is measured in) the values of each zone of a measurement, and a result set of
    /// named values. A result set is an ArrayList of two parts: the type names (List&lt;string&gt;)
    /// and their values (ArrayList), at the same index.
    /// </summary>
    public abstract class Evaluation
    {
        protected Job m_job;
        protected Job.Side m_side;
        /// <summary>The dot percentages the side's tints are measured at.</summary>
        protected List<int> m_dotPercentages;

        protected Evaluation(Job job, Job.Side side)
        {
            m_job = job;
            m_side = side;
            m_dotPercentages = DotPercentages(job, side);
        }

        protected IList<ScanMeasurement_p> Measurements
        {
            get { return m_job.Measurements(m_side).ScanMeasurements; }
        }

        protected IList<UnitBoundValues_p> Units
        {
            get { return m_job.Units.UnitList; }
        }

        /// <summary>The measurement that is the side's OK sheet, null when the side has none.</summary>
        protected ScanMeasurement_p OKSheet
        {
            get
            {
                int number = m_job.okSheetNumber(m_side);
                return number > 0 && number <= Measurements.Count ? Measurements[number - 1] : null;
            }
        }

        protected static ArrayList ResultSet()
        {
            return new ArrayList { new List<string>(), new ArrayList() };
        }

        protected static void Add(ArrayList resultSet, string name, object value)
        {
            ((List<string>)resultSet[0]).Add(name);
            ((ArrayList)resultSet[1]).Add(value);
        }

        protected static bool Has(ScanMeasurementZone_p zone, int strip)
        {
            return zone.StripNumbers.List.Contains(strip);
        }

        /// <summary>The value of each zone that has the strip (NaN values left out).</summary>
        protected static List<double> PerZone(ScanMeasurement_p measurement, int strip, Func<ScanMeasurementZone_p, double> value)
        {
            return measurement.ZonalMeasurementValues.Where(z => Has(z, strip)).Select(value).Where(v => !double.IsNaN(v)).ToList();
        }

        protected static double Mean(List<double> values)
        {
            return values.Count == 0 ? double.NaN : values.Average();
        }

        /// <summary>The smallest and the largest value, null when there is none.</summary>
        protected static List<double> MinMax(List<double> values)
        {
            return values.Count == 0 ? null : new List<double> { values.Min(), values.Max() };
        }

        /// <summary>"in" within the tolerance, "out" beyond it, "---" for no value.</summary>
        protected static string InOut(double deviation, double tolerance)
        {
            return double.IsNaN(deviation) ? "---" : Math.Abs(deviation) <= tolerance ? "in" : "out";
        }

        /// <summary>As InOut, with "warn" for a deviation within twice the tolerance.</summary>
        protected static string InWarnOut(double deviation, double tolerance)
        {
            return double.IsNaN(deviation) ? "---" : Math.Abs(deviation) <= tolerance ? "in" : Math.Abs(deviation) <= 2 * tolerance ? "warn" : "out";
        }

        protected static double Density(ScanMeasurementZone_p zone, int strip)
        {
            return zone.getDensityOfStripNr(strip);
        }

        protected static Lab SolidLab(ScanMeasurementZone_p zone, int strip)
        {
            return zone.getLabOfStripNr(strip, true);
        }

        /// <summary>The density of the zone's paper patch (CAL), 0 when it has none.</summary>
        protected static double PaperDensity(ScanMeasurementZone_p zone)
        {
            int paper = zone.SpecialFields.List.IndexOf("CAL");
            return paper < 0 ? 0 : zone.DensityValues.List[paper];
        }

        /// <summary>
        /// The tone value increase of the strip's tints in the zone, by dot percentage: the tone
        /// value less the percentage. The tone value is the spot colour tone value the zone gives
        /// when "TVIColorimetric" is set, else Murray-Davies from the densities of tint, solid and
        /// paper: 100 (1 - 10^-(Dt - Dp)) / (1 - 10^-(Ds - Dp)).
        /// </summary>
        protected static Dictionary<int, double> ToneValueIncreases(ScanMeasurement_p measurement, ScanMeasurementZone_p zone, int strip)
        {
            Dictionary<int, double> increases = new Dictionary<int, double>();
            Dictionary<int, double> patches = zone.getDotPercentagesOfStripNr(strip, measurement);
            if (patches == null)
            {
                return increases;
            }
            bool colorimetric = PropertyService.Get("TVIColorimetric", false);
            double paper = PaperDensity(zone);
            double solid = Density(zone, strip) - paper;
            foreach (KeyValuePair<int, double> patch in patches)
            {
                double toneValue = colorimetric ? patch.Value : 100 * (1 - Math.Pow(10, -(patch.Value - paper))) / (1 - Math.Pow(10, -solid));
                increases[patch.Key] = toneValue - patch.Key;
            }
            return increases;
        }

        /// <summary>The tone value increases of each zone with the strip, by dot percentage.</summary>
        protected static Dictionary<int, List<double>> ToneValueIncreases(ScanMeasurement_p measurement, int strip)
        {
            Dictionary<int, List<double>> increases = new Dictionary<int, List<double>>();
            foreach (ScanMeasurementZone_p zone in measurement.ZonalMeasurementValues.Where(z => Has(z, strip)))
            {
                foreach (KeyValuePair<int, double> increase in ToneValueIncreases(measurement, zone, strip))
                {
                    if (!increases.ContainsKey(increase.Key))
                    {
                        increases[increase.Key] = new List<double>();
                    }
                    increases[increase.Key].Add(increase.Value);
                }
            }
            return increases;
        }

        /// <summary>The dot percentages the side's tints are measured at, in ascending order.</summary>
        public static List<int> DotPercentages(Job job, Job.Side side)
        {
            SortedSet<int> percentages = new SortedSet<int>();
            foreach (ScanMeasurement_p measurement in job.Measurements(side).ScanMeasurements)
            {
                foreach (ScanMeasurementZone_p zone in measurement.ZonalMeasurementValues)
                {
                    foreach (string field in zone.SpecialFields.List.Where(f => f != null && f.StartsWith("DP")))
                    {
                        int percentage;
                        foreach (string part in field.Split(','))
                        {
                            if (int.TryParse(part, out percentage))
                            {
                                percentages.Add(percentage);
                            }
                        }
                    }
                }
            }
            return percentages.ToList();
        }

        /// <summary>The unit printing the ink of the identifier, null when none does.</summary>
        protected UnitBoundValues_p UnitOf(string inkIdentifier)
        {
            return PressUnitDataHandler.UnitOfInk(m_job, inkIdentifier);
        }
    }
}
