/*
 * Tests ScanMeasurementZone_p readings after a round trip through the database. Measurements are
 * built in memory, added to a job copied from JobTemplate, stored, and read back after
 * Host.Reconnect and Host.Initialize. The Zone helper turns short patch rows into the zone's
 * parallel lists, one entry per patch in each list. StoreJob places the zones on the job's top or
 * bottom measurement list under the job's tree id. The readers then find patches by strip number
 * or special field code and derive density, Lab, trapping, slur and dot-percentage values from
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.Core;
using PersistentData;
using TestSupport;
using Xunit;
using Zalterix.ColorLibrary;

namespace PersistentData.Tests
{
    public class ScanZoneTests
    {
        /// <summary>
        /// D50 white point with the 2° observer. Each patch's X and Z scale it by Y/100, so every
        /// patch is a neutral grey whose Lab a and b are zero.
        /// </summary>
        private static readonly double[] s_white = new IlluminantObserver(IlluminantType.CIE_D50, ObserverType.CIE_1931_2, null).WhitePoint;

        /// <summary>A zone's patches: field code, strip number, interpolated, density and the XYZ of a grey of that luminance.</summary>
        private static ScanMeasurementZone_p Zone(params object[][] patches)
        {
            // Every list gets one entry per row, so an index selects the same patch in each list.
            ScanMeasurementZone_p zone = new ScanMeasurementZone_p();
            foreach (object[] patch in patches)
            {
                // A four-item row has no luminance, so Y is 0 and its XYZ is black.
                double y = patch.Length > 4 ? (double)patch[4] : 0;
                zone.SpecialFields.add((string)patch[0]);
                zone.StripNumbers.add((int)patch[1]);
                zone.InterpolationFlags.add((bool)patch[2]);
                zone.DensityValues.add((double)patch[3]);
                // For example, Y 10 gives X = Xn × 0.1 and Z = Zn × 0.1.
                zone.XValues.add(s_white[0] * y / 100);
                zone.YValues.add(y);
                zone.ZValues.add(s_white[2] * y / 100);
                // The colour-guide values are fixed: the density plus 0.01 and a best ΔE of 1.5.
                // ValuesAreReadPerStrip checks both.
                zone.ColorGuideDensities.add((double)patch[3] + 0.01);
                zone.ColorGuideBestDeltaEs.add(1.5);
            }
            return zone;
        }

        /// <summary>
        /// Looks up the job in JobList's Jobs by the tree id that StoreJob returned, then finds the
        /// named side list inside it.
        /// </summary>
        private static ScanMeasurementList_p Side(int job, string side)
        {
            return (ScanMeasurementList_p)PersistentDataHandler.getDataNodeByName(side, ((JobList_p)Host.Node("JobList").PersistentData).Jobs[job]).PersistentData;
        }

        /// <summary>A measurement, on the top side of a new job, of these zones, each under the job's tree id (negated on the bottom side).</summary>
        private static int StoreJob(params ScanMeasurementZone_p[][] measurements)
        {
            // job is set inside the delegate and read after MainThread.Run returns.
            int job = 0;
            MainThread.Run(() =>
            {
                // The new job is a copy of JobTemplate under a fresh tree id registered as "Job".
                job = Host.Entry("JobTemplate", "Job");
                for (int i = 0; i < measurements.Length; i++)
                {
                    // The last measurement goes to the bottom side only when there are three or
                    // more; with one or two, all stay on top.
                    bool bottom = i == measurements.Length - 1 && measurements.Length > 2;
                    ScanMeasurement_p measurement = new ScanMeasurement_p();
                    // The bottom side uses the negated id, so job 1 gives -1.
                    measurement.TreeID = bottom ? -job : job;
                    // Measurement i gets day 1 + i, so the order can be checked after reading
                    // back.
                    measurement.MeasuringTime = new DateTime(2024, 5, 1 + i, 9, 0, 0);
                    foreach (ScanMeasurementZone_p zone in measurements[i])
                    {
                        // Each zone takes its measurement's tree id, so it is stored with that
                        // side of the job.
                        zone.TreeID = measurement.TreeID;
                        measurement.ZonalMeasurementValues.Add(zone);
                    }
                    ((ScanMeasurementList_p)PersistentDataHandler.getDataNodeByName(bottom ? "ScanMeasurementListBottom" : "ScanMeasurementListTop", Host.Entry(job)).PersistentData).addMeasurement(measurement);
                }
                ((JobList_p)Host.Node("JobList").PersistentData).addJob(job, Host.Entry(job));
            });
            // Reloading makes callers read the job from the database rather than from the objects
            // built here.
            Host.Reconnect("LocalConnection");
            Host.Initialize();
            return job;
        }

        /// <summary>A measurement of the zone stored in a new job and read back in a new scope.</summary>
        private static ScanMeasurement_p Stored(ScanMeasurementZone_p zone)
        {
            // Each call starts a fresh database.
            Host.Start();
            int job = StoreJob(new[] { zone });
            ScanMeasurement_p stored = null;
            MainThread.Run(() => stored = Side(job, "ScanMeasurementListTop").ScanMeasurements[0]);
            // NotSame shows that the zone was read in a new scope and is not the object built in
            // memory.
            Assert.NotSame(zone, stored.ZonalMeasurementValues[0]);
            return stored;
        }

        [Fact]
        public void MeasurementsAreRemovedOneByOneOrAllOfASide()
        {
            Host.Start();
            // Three measurements: the first two go on top with densities 1.0 and 1.1, and the
            // third goes to the bottom with 1.2.
            int job = StoreJob(new[] { Zone(new object[] { "SD", 1, false, 1.0 }) }, new[] { Zone(new object[] { "SD", 1, false, 1.1 }) }, new[] { Zone(new object[] { "SD", 1, false, 1.2 }) });
            MainThread.Run(() =>
            {
                ScanMeasurementList_p top = Side(job, "ScanMeasurementListTop");
                // Top index 1 holds the measurement with density 1.1.
                Assert.Equal(1.1, top.ScanMeasurements[1].ZonalMeasurementValues[0].getDensityOfStripNr(1));
                // There are only two measurements on top, so index 3 is out of range.
                Assert.Throws<ArgumentOutOfRangeException>(() => top.removeMeasurement(3, true));
                top.removeMeasurement(1);
                Side(job, "ScanMeasurementListBottom").deleteAllScanMeasurements(false);
            });

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                // After removeMeasurement(1), the top side keeps only the measurement from the
                // second day.
                Assert.Equal(new[] { new DateTime(2024, 5, 2, 9, 0, 0) }, Side(job, "ScanMeasurementListTop").ScanMeasurements.Select(m => m.MeasuringTime));
                Assert.Empty(Side(job, "ScanMeasurementListBottom").ScanMeasurements);
                // The emptied bottom list keeps its negated job id.
                Assert.Equal(-job, Side(job, "ScanMeasurementListBottom").TreeID);
            });
            // One zone row is left, under the job's id.
            Assert.Equal(new[] { job + "|1" }, Host.Rows("SELECT m__tree_i_d, COUNT(*) FROM scan_measurement_zone_p GROUP BY m__tree_i_d"));
            // Eleven double-list rows remain under the job's id; rows with tree id -1 are left out
            // of the count.
            Assert.Equal(new[] { job + "|11" }, Host.Rows("SELECT m__tree_i_d, COUNT(*) FROM double_list_p WHERE m__tree_i_d <> -1 GROUP BY m__tree_i_d"));
            // One string-list row remains, matching the single "SD" code of the remaining zone's
            // only patch.
            Assert.Equal(new[] { "1" }, Host.Rows("SELECT COUNT(*) FROM string_list_p_m_list"));
        }

        [Fact]
        public void PatchIndexesSkipEmptyAndRepeatedPatches()
        {
            // Row 0 is an SD patch on strip 1, and row 1 is empty.
            List<object[]> patches = new List<object[]> { new object[] { "SD", 1, false, 1.0 }, new object[] { "", 0, false, 0.0 } };
            // Rows 2 to 9 are two groups of GB,1 to GB,4 on strip 2.
            for (int group = 0; group < 2; group++)
            {
                for (int repeat = 1; repeat <= 4; repeat++)
                {
                    patches.Add(new object[] { "GB," + repeat, 2, false, 0.5 });
                }
            }
            // Row 10 is empty, and row 11 is an interpolated SD patch on strip 7.
            patches.Add(new object[] { "", 0, false, 0.0 });
            patches.Add(new object[] { "SD", 7, true, 1.0 });
            // Rows 12 to 19 are DP fields whose last number is i × 5, running from 60 to 95.
            for (int i = 12; i < 20; i++)
            {
                patches.Add(new object[] { "DP,1," + (i * 5), 3, false, 0.3 });
            }
            // Row 20 is a second, non-interpolated SD patch on strip 7.
            patches.Add(new object[] { "SD", 7, false, 1.1 });
            ScanMeasurementZone_p zone = Stored(Zone(patches.ToArray())).ZonalMeasurementValues[0];

            // Patch 20, less two empty patches and three of each four of the eight "GB" repeats.
            Assert.Equal(12, zone.getIndexOfStripNr(7));
            // The SD patch on strip 1 is patch 0.
            Assert.Equal(0, zone.getIndexOfStripNr(1));
            // Strip 3 appears only on DP rows, and the lookup gives -1 for it, as for the absent
            // strip 99.
            Assert.Equal(-1, zone.getIndexOfStripNr(3));
            Assert.Equal(-1, zone.getIndexOfStripNr(99));
            // Before field 12: "SD", the first of each "GB" group and the interpolated "SD".
            Assert.Equal(4, zone.getPatchNoOfSpecialFieldIndex(12));
            // The field index counts raw rows: DP,1,60 is row 12 (12 × 5 = 60), whereas its patch
            // number above is 4.
            Assert.Equal(12, zone.getIndexOfSpecialField("DP", 60));
            // No DP row carries 7.
            Assert.Equal(-1, zone.getIndexOfSpecialField("DP", 7));
        }

        [Fact]
        public void ValuesAreReadPerStrip()
        {
            ScanMeasurementZone_p zone = Stored(Zone(
                new object[] { "SD", 4, true, 1.2, 10.0 },
                new object[] { "SD0", 4, false, 0.70 },
                new object[] { "SD90", 4, false, 0.72 },
                new object[] { "CY", 5, false, 0.9 },
                new object[] { "CM", 5, false, 0.8 },
                new object[] { "MY", 5, false, 0.85 })).ZonalMeasurementValues[0];

            // Strip 4's density is the SD row's 1.2, not the SD0 or SD90 rows on the same strip.
            Assert.Equal(1.2, zone.getDensityOfStripNr(4));
            // An absent strip gives density 0 and, below, interpolation flag false.
            Assert.Equal(0, zone.getDensityOfStripNr(99));
            Assert.True(zone.getInterpolationFlagOfStripNr(4));
            Assert.False(zone.getInterpolationFlagOfStripNr(5));
            Assert.False(zone.getInterpolationFlagOfStripNr(99));
            // The CY row on strip 5 gives 0.9 + 0.01 = 0.91, compared to 9 decimal places to allow
            // for floating-point error.
            Assert.Equal(0.91, zone.getColorGuideDensityOfStripNr(5), 9);
            Assert.Equal(1.5, zone.getColorGuideBestDeltaEOfStripNr(5));
            // The SD0 and SD90 rows on strip 4 are keyed by the number after "SD", each with its
            // density.
            Assert.Equal(new Dictionary<int, double> { { 0, 0.70 }, { 90, 0.72 } }, zone.getSlurDoubleOfStripNr(4));
            // Trapping collects the CY, CM and MY rows by their codes.
            Assert.Equal(new Dictionary<string, double> { { "CY", 0.9 }, { "CM", 0.8 }, { "MY", 0.85 } }, zone.getTrapping());
            // No remission data were set, so both calls give 31 zeros.
            Assert.Equal(new double[31], zone.GetRemissionValues(3).Values);
            Assert.Equal(new double[31], zone.GetGraphDValues(-1).Values);

            // Lab of the patch from its XYZ, under the measuring device's D50 and 2° observer.
            Assert.Null(zone.getLabOfStripNr(4, false));
            Lab lab = zone.getLabOfStripNr(4, true);
            // Y 10 against Yn 100 gives f = 0.1^(1/3) ≈ 0.4642, so L = 116 × 0.4642 − 16 ≈ 37.85.
            Assert.Equal(116 * Math.Pow(0.1, 1.0 / 3) - 16, lab.L, 4);
            // a is 0 because X and Z scale the white point exactly as Y does.
            Assert.Equal(0, lab.a, 3);

            // Setting the zone's tree id passes it on to the zone's lists.
            zone.TreeID = 6;
            Assert.Equal(6, zone.DensityValues.TreeID);
            Assert.Equal(6, zone.StripNumbers.TreeID);
        }

        [Fact]
        public void DotPercentagesGiveDensityOrSpotColourToneValue()
        {
            // Strip 3 holds the solid SD (Y 5) and DP,50 (Y 30) and DP,100 (Y 5); CAL (Y 85) on
            // strip 0 is the paper.
            ScanMeasurement_p measurement = Stored(Zone(
                new object[] { "SD", 3, false, 1.40, 5.0 },
                new object[] { "DP,50", 3, false, 0.60, 30.0 },
                new object[] { "DP,100", 3, false, 1.39, 5.0 },
                new object[] { "CAL", 0, false, 0.05, 85.0 }));
            ScanMeasurementZone_p zone = measurement.ZonalMeasurementValues[0];

            // With TVIColorimetric off, each DP percentage maps to its density: 50 to 0.60 and 100
            // to 1.39.
            PropertyService.Set("TVIColorimetric", false);
            Assert.Equal(new Dictionary<int, double> { { 50, 0.60 }, { 100, 1.39 } }, zone.getDotPercentagesOfStripNr(3, measurement));

            PropertyService.Set("TVIColorimetric", true);
            Dictionary<int, double> toneValues = zone.getDotPercentagesOfStripNr(3, measurement);
            // ISO 20654: the solid gives 100; a grey between paper and solid gives the share of the
            // way in V = 116 f(Y / Yn) - 16, the same for X and Z.
            Assert.Equal(100, toneValues[100], 6);
            // Worked values: v = 116 × 0.669 − 16 ≈ 61.65, paper ≈ 93.89, solid ≈ 26.73, so the
            // DP,50 tone value is 100 × 32.24 / 67.16 ≈ 48.0.
            double v = 116 * Math.Pow(0.30, 1.0 / 3) - 16;
            double paper = 116 * Math.Pow(0.85, 1.0 / 3) - 16;
            double solid = 116 * Math.Pow(0.05, 1.0 / 3) - 16;
            Assert.Equal(100 * (paper - v) / (paper - solid), toneValues[50], 6);
            // PropertyService is global, so the setting is turned off again for the tests that
            // follow.
            PropertyService.Set("TVIColorimetric", false);
        }
    }
}
