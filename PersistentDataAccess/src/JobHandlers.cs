using System;
using System.Globalization;
using System.Linq;
using PersistentData;

namespace PersistentDataAccess
{
    /// <summary>The job the application has loaded.</summary>
    public static class JobHandler
    {
        public static Job LoadedJob { get; set; }
    }

    /// <summary>The measurements of the loaded job.</summary>
    public static class MeasurementHandler
    {
        public static int getNrOfMeasurements(Job job, Job.Side side)
        {
            return job.Measurements(side).ScanMeasurements.Count;
        }

        /// <summary>The time of measurement no (from 1) of the loaded job's active side; "---" when there is none.</summary>
        public static string getDateTimeOfMeasurementNo(int no)
        {
            Job job = JobHandler.LoadedJob;
            var measurements = job.Measurements((Job.Side)job.ActiveSide).ScanMeasurements;
            if (no < 1 || no > measurements.Count)
            {
                return "---";
            }
            return measurements[no - 1].MeasuringTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The printing units of the loaded job: their inks and targets.</summary>
    public static class PressUnitDataHandler
    {
        /// <summary>The unit of the number (from 1, in the order of the press).</summary>
        private static UnitBoundValues_p Unit(int unit)
        {
            return JobHandler.LoadedJob.Units.UnitList[unit - 1];
        }

        public static int getInkIDOfUnit(int unitKey)
        {
            return Unit(unitKey).InkID;
        }

        /// <summary>
        /// The target tone value increase of the unit at the dot percentage: from the dot gain
        /// table of its ink's target in the unit's target set, else from the unit's dot gains of
        /// the light (25 %), middle (50 %) and deep (75 %) tones, linear between them and 0 at 0
        /// and 100 %.
        /// </summary>
        public static double getTargetDotGain(int unit, int dotPercentage)
        {
            return TargetDotGain(Unit(unit), dotPercentage, false);
        }

        /// <summary>As getTargetDotGain, the unit's tolerance of it.</summary>
        public static double TargetDotGain(UnitBoundValues_p unit, int dotPercentage, bool tolerance)
        {
            Targets_p set = TargetsHandler.TargetSetList.getTargetSetByID(unit.AssignedTargetSetID);
            int target = set == null ? -1 : set.getTargetIDbyInkID(unit.InkID);
            if (target >= 0)
            {
                Target values = new Target(set.getByID(target));
                DoubleList_p entries = values["DotGainTable"] as DoubleList_p;
                DoubleList_p gains = values[tolerance ? "DotGainTableTolerances" : "DotGainTableValues"] as DoubleList_p;
                int at = entries == null ? -1 : entries.List.IndexOf(dotPercentage);
                if (at >= 0 && gains != null && at < gains.List.Count)
                {
                    return gains.List[at];
                }
            }
            double[] percentages = { 0, 25, 50, 75, 100 };
            double[] gain = tolerance
                ? new[] { 0, unit.DotGainToleranceLight, unit.DotGainToleranceMid, unit.DotGainToleranceDeep, 0 }
                : new[] { 0, unit.DotGainLight, unit.DotGainMid, unit.DotGainDeep, 0 };
            int upper = Math.Max(1, Array.FindIndex(percentages, p => p >= dotPercentage));
            double share = (dotPercentage - percentages[upper - 1]) / (percentages[upper] - percentages[upper - 1]);
            return gain[upper - 1] + share * (gain[upper] - gain[upper - 1]);
        }

        /// <summary>The target density of the unit printing the ink: the solid's (percentage 0); NaN for no such unit.</summary>
        public static double getTargetDensity(string inkIdentifier, int percentage)
        {
            UnitBoundValues_p unit = UnitOfInk(JobHandler.LoadedJob, inkIdentifier);
            return unit == null || percentage != 0 ? double.NaN : unit.TargetDensity;
        }

        /// <summary>The job's unit printing the ink of the identifier, null when none does.</summary>
        public static UnitBoundValues_p UnitOfInk(Job job, string inkIdentifier)
        {
            return job.Units.UnitList.FirstOrDefault(u =>
            {
                Ink ink = InkHandler.loadInk(u.InkID);
                return ink != null && ink.Identifier == inkIdentifier;
            });
        }
    }
}
