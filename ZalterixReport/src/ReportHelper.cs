using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PersistentDataAccess;

namespace ZalterixReport
{
    /// <summary>
    /// Reads the result sets of the report engines: a value by its type name, or, for the result
    /// sets with a block of values for each printing unit, the value of the unit measured in a
    /// strip. Each fill method adds one entry for a result set to the list given. In a status
    /// summary only "in", "warn" and "out" count; following ISO 12647-2, a side conforms when 68 %
    /// of its measurements are within tolerance.
    /// </summary>
    public static class ReportHelper
    {
        private const double Conforming = 68;

        public static object getValueByTypeName(string typeName, ArrayList resultSet)
        {
            int index = ((List<string>)resultSet[0]).IndexOf(typeName);
            return index < 0 ? null : ((ArrayList)resultSet[1])[index];
        }

        /// <summary>[0] the type names, [1] the values, at the same index.</summary>
        public static List<object> getResultAndStructure(ArrayList resultSet)
        {
            return new List<object> { resultSet[0], resultSet[1] };
        }

        /// <summary>The dot percentages the loaded job's active side is measured at.</summary>
        public static List<int> getDotPercentagesOfSide()
        {
            return Evaluation.DotPercentages(JobHandler.LoadedJob, (Job.Side)JobHandler.LoadedJob.ActiveSide);
        }

        /// <summary>The value of the block of the unit measured in the strip.</summary>
        private static object ofStrip(int stripNo, string typeName, ArrayList resultSet)
        {
            List<string> names = (List<string>)resultSet[0];
            Dictionary<int, int> units = (Dictionary<int, int>)getValueByTypeName("Units and strip numbers", resultSet);
            int unit = units.Values.ToList().IndexOf(stripNo);
            return ((ArrayList)resultSet[1])[names.IndexOf(typeName) + (names.Count - 1) * unit];
        }

        private static T at<T>(object values, int dotPercentage, T otherwise)
        {
            T value;
            return values != null && ((Dictionary<int, T>)values).TryGetValue(dotPercentage, out value) ? value : otherwise;
        }

        public static void fillValuesList(List<double> list, string typeName, ArrayList resultSet)
        {
            list.Add((double)getValueByTypeName(typeName, resultSet));
        }

        public static void fillValuesList(List<double> list, int stripNo, string typeName, ArrayList resultSet)
        {
            list.Add((double)ofStrip(stripNo, typeName, resultSet));
        }

        public static void fillISOInOutList(List<string> list, string typeName, ArrayList resultSet)
        {
            list.Add((string)getValueByTypeName(typeName, resultSet));
        }

        public static void fillISOInOutList(List<string> list, string typeName, string shorty, int dotPercentage, ArrayList resultSet)
        {
            list.Add(at(getValueByTypeName(typeName, resultSet), dotPercentage, "---"));
        }

        /// <summary>The status at the first of the percentages the result set has one for.</summary>
        public static void fillISOInOutList(List<string> list, string typeName, List<int> percentages, ArrayList resultSet)
        {
            Dictionary<int, string> statuses = (Dictionary<int, string>)getValueByTypeName(typeName, resultSet);
            int percentage = percentages.FirstOrDefault(statuses.ContainsKey);
            list.Add(at(statuses, percentage, "---"));
        }

        /// <summary>Adds [min, max], or null.</summary>
        public static void fillISOMinMaxList(List<List<double>> list, string typeName, ArrayList resultSet)
        {
            list.Add((List<double>)getValueByTypeName(typeName, resultSet));
        }

        public static void fillISOMinMaxList(List<List<double>> list, string typeName, int dotPercentage, ArrayList resultSet)
        {
            list.Add(at<List<double>>(getValueByTypeName(typeName, resultSet), dotPercentage, null));
        }

        public static void fillISOPercentagesList(List<double> list, string typeName, int dotPercentage, ArrayList resultSet)
        {
            list.Add(at(getValueByTypeName(typeName, resultSet), dotPercentage, double.NaN));
        }

        /// <summary>The share (%) of "in" among the statuses; whether it conforms, null when none counts (NaN).</summary>
        public static double getISOInToleranceCount(List<string> statuses, out bool? inTolerance)
        {
            List<string> counted = statuses.Where(s => s == "in" || s == "out").ToList();
            double share = counted.Count == 0 ? double.NaN : 100.0 * counted.Count(s => s == "in") / counted.Count;
            inTolerance = double.IsNaN(share) ? (bool?)null : share >= Conforming;
            return share;
        }

        public static void fillInOutList(List<string> list, int stripNo, string typeName, ArrayList resultSet)
        {
            list.Add((string)ofStrip(stripNo, typeName, resultSet));
        }

        public static void fillInOutList(int dotPercentage, List<string> list, int stripNo, string typeName, ArrayList resultSet)
        {
            list.Add(at(ofStrip(stripNo, typeName, resultSet), dotPercentage, "---"));
        }

        public static void fillMinMaxList(List<List<double>> list, int stripNo, string typeName, ArrayList resultSet)
        {
            list.Add((List<double>)ofStrip(stripNo, typeName, resultSet));
        }

        public static void fillMinMaxList(List<List<double>> list, int stripNo, string typeName, int dotPercentage, ArrayList resultSet)
        {
            list.Add(at<List<double>>(ofStrip(stripNo, typeName, resultSet), dotPercentage, null));
        }

        public static void fillPercentagesList(int dotPercentage, List<double> list, int stripNo, string typeName, ArrayList resultSet)
        {
            list.Add(at(ofStrip(stripNo, typeName, resultSet), dotPercentage, double.NaN));
        }

        /// <summary>The shares (%) of "in" and of "warn" among the statuses, and whether together they conform (null when none counts).</summary>
        public static void getInToleranceCount(List<string> statuses, out bool? inTolerance, out double inTol, out double inWarn)
        {
            List<string> counted = statuses.Where(s => s == "in" || s == "warn" || s == "out").ToList();
            inTol = counted.Count == 0 ? double.NaN : 100.0 * counted.Count(s => s == "in") / counted.Count;
            inWarn = counted.Count == 0 ? double.NaN : 100.0 * counted.Count(s => s == "warn") / counted.Count;
            inTolerance = counted.Count == 0 ? (bool?)null : inTol + inWarn >= Conforming;
        }

        /// <summary>Adds the spread and its tolerance at the first of the percentages the result set has one for.</summary>
        public static void fillSpreadsList(List<double> means, List<double> tolerances, string typeName, List<int> percentages, ArrayList resultSet)
        {
            Dictionary<int, List<double>> spreads = (Dictionary<int, List<double>>)getValueByTypeName(typeName, resultSet);
            int percentage = percentages.FirstOrDefault(spreads.ContainsKey);
            List<double> spread = at<List<double>>(spreads, percentage, null);
            means.Add(spread == null ? double.NaN : spread[0]);
            tolerances.Add(spread == null ? double.NaN : spread[1]);
        }
    }
}
