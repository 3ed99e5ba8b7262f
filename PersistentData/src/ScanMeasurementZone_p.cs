/*
 * Holds one zone's scan results as persistent lists that share a patch position: strip numbers,
 * special-field tags, interpolation flags, densities, XYZ, color guide values and spectral values.
 * Most lookups find a position by strip number or tag and then read that same position in the
 * other lists. Lab values are built from the XYZ lists using the illuminant and observer that the
 * measurement device service reports at call time. getDotPercentagesOfStripNr collects "DP"
 * patches per strip and, when the TVIColorimetric property is on, turns them into calcSCTV values
 * against a solid ("SD") and paper ("CAL") reference. Setting TreeID stamps the persistent lists,
 * and clone rebuilds every persistent list through its own clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.OpenAccess;
using Zalterix.ColorLibrary;
using System.Linq.Expressions;
using ICSharpCode.Core;

namespace PersistentData
{
    [Persistent]
    public class ScanMeasurementZone_p : IPersistable_p
    {

        /// <summary>
        /// Stays -1 until TreeID is assigned; the setter also pushes the new value to the
        /// persistent lists.
        /// </summary>
        private Int32 m_TreeID = -1;

        /// <summary>
        /// A true entry makes getLabOfStripNr and the averaging getLabOfSpecialField return null
        /// unless the caller allows interpolated values.
        /// </summary>
        [Depend] private BoolList_p m_interpolationFlags = new BoolList_p();
        private bool m_reportFlag = true;
        /// <summary>
        /// One density per patch position, read at the position found through StripNumbers or
        /// SpecialFields.
        /// </summary>
        [Depend] private DoubleList_p m_densityValues = new DoubleList_p();
        /// <summary>
        /// It is used for side density REL_TEST values 
        /// </summary>
        [Transient]
        private DoubleList_p m_sideDensities = new DoubleList_p();

        /// <summary>
        /// Carried over by clone and the PersistentValue setter; no other method in this class
        /// reads it.
        /// </summary>
        private double m_densityFilterWaveLength = 0;
        /// <summary>
        /// XValues, YValues and ZValues are read together at one position to build an XYZ and then
        /// a Lab, so the three lists must stay the same length.
        /// </summary>
        [Depend] private DoubleList_p m_XValues = new DoubleList_p();
        [Depend] private DoubleList_p m_YValues = new DoubleList_p();
        [Depend] private DoubleList_p m_ZValues = new DoubleList_p();
        /// <summary>
        /// Read by getColorGuideDensityOfStripNr at the strip's first position, so it must be
        /// aligned with StripNumbers.
        /// </summary>
        [Depend] private DoubleList_p m_colorGuideDensities = new DoubleList_p();
        /// <summary>
        /// Read by getColorGuideBestDeltaEOfStripNr at the strip's first position, aligned with
        /// StripNumbers.
        /// </summary>
        [Depend] private DoubleList_p m_colorGuideBestDeltaEs = new DoubleList_p();
        /// <summary>
        /// Not aligned with the other lists: getIndexOfStripNr works out positions in this list by
        /// leaving out empty patches and most "GB" patches.
        /// </summary>
        [Depend] private DoubleList_p m_spectralValues = new DoubleList_p();

        /// <summary>
        /// Transient, like the GraphD and CMYK lists below, so it is neither stored nor carried
        /// over by clone or PersistentValue.
        /// </summary>
        [Transient]
        private List<Remission> m_remissionValues = new List<Remission>();
        [Transient]
        private List<GraphD> m_graphDValues = new List<GraphD>();
        [Transient]
        private List<CMYK> m_cmykValues = new List<CMYK>();

        /// <summary>
        /// Tags per patch position: either empty or comma-separated text such as "DP,50", "GB,2",
        /// "SD90", "CAL" or "CY". Lookups match these tags by substring, by prefix or by exact
        /// value.
        /// </summary>
        [Depend] private StringList_p m_specialFields = new StringList_p();
        /// <summary>
        /// A strip number can appear at several positions. Some lookups take only its first
        /// position, and others search forward for every later one.
        /// </summary>
        [Depend] private IntegerList_p m_stripNrs = new IntegerList_p();

        /// <summary>
        /// The wavelength range and step are only stored and copied here; nothing in this class
        /// reads them.
        /// </summary>
        private double m_startWaveLength = 0;
        private double m_endWaveLength = 0;
        private double m_WaveLengthStep = 0;


        /// <summary>
        /// Assigning TreeID also calls setListsTreeID, so the lists carry the same value as the
        /// zone.
        /// </summary>
        public Int32 TreeID // for parsing to "cascaded tree" order
        {
            get { return m_TreeID; }
            set
            {
                m_TreeID = value;
                setListsTreeID();
            }
        }

        #region properties

        /// <summary>
        /// Counts entries in StripNumbers, including repeated strip numbers, so it can be larger
        /// than the number of distinct inks.
        /// </summary>
        [Transient]
        public int NumberOfInks
        {
            get
            {
                return StripNumbers.List.Count;
            }
        }

        public BoolList_p InterpolationFlags
        {
            get { return m_interpolationFlags; }
            set { m_interpolationFlags = value; }
        }

        public bool ReportFlag
        {
            get
            {
                return m_reportFlag;
            }
            set
            {
                m_reportFlag = value;
            }
        }

        public DoubleList_p DensityValues
        {
            get { return m_densityValues; }
            set { m_densityValues = value; }
        }

        /// <summary>
        /// Set if REL_TEST = 1 or 2
        /// </summary>
        public DoubleList_p SideDensities
        {
            get { return m_sideDensities; }
            set { m_sideDensities = value; }
        }

        public double DensityFilterWaveLength
        {
            get { return m_densityFilterWaveLength; }
            set { m_densityFilterWaveLength = value; }
        }

        public DoubleList_p XValues
        {
            get { return m_XValues; }
            set { m_XValues = value; }
        }

        public DoubleList_p YValues
        {
            get { return m_YValues; }
            set { m_YValues = value; }
        }

        public DoubleList_p ZValues
        {
            get { return m_ZValues; }
            set { m_ZValues = value; }
        }

        public DoubleList_p ColorGuideDensities
        {
            get { return m_colorGuideDensities; }
            set { m_colorGuideDensities = value; }
        }

        public DoubleList_p ColorGuideBestDeltaEs
        {
            get { return m_colorGuideBestDeltaEs; }
            set { m_colorGuideBestDeltaEs = value; }
        }

        public DoubleList_p SpectralValues
        {
            get { return m_spectralValues; }
            set { m_spectralValues = value; }
        }

        public List<Remission> RemissionValues
        {
            get { return m_remissionValues; }
            set { m_remissionValues = value; }
        }

        /// <summary>
        /// Returns a new default Remission instead of throwing when the list is null or the index
        /// is outside it. GetGraphDValues and GetCMYKValues follow the same rule.
        /// </summary>
        public Remission GetRemissionValues(int index)
        {
            if (m_remissionValues == null)
                return new Remission();
            if (index < 0 || index >= m_remissionValues.Count())
                return new Remission();
            return m_remissionValues[index];
        }

        public List<GraphD> GraphDValues
        {
            get { return m_graphDValues; }
            set { m_graphDValues = value; }
        }

        public GraphD GetGraphDValues(int index)
        {
            if (m_graphDValues == null)
                return new GraphD();
            if (index < 0 || index >= m_graphDValues.Count())
                return new GraphD();
            return m_graphDValues[index];
        }

        public List<CMYK> CMYKValues
        {
            get { return m_cmykValues; }
            set { m_cmykValues = value; }
        }


        public CMYK GetCMYKValues(int index)
        {
            if (m_cmykValues == null)
                return new CMYK();
            if (index < 0 || index >= m_cmykValues.Count())
                return new CMYK();
            return m_cmykValues[index];
        }

        public StringList_p SpecialFields
        {
            get { return m_specialFields; }
            set { m_specialFields = value; }
        }

        public IntegerList_p StripNumbers
        {
            get { return m_stripNrs; }
            set { m_stripNrs = value; }
        }

        public double StartWaveLength
        {
            get { return m_startWaveLength; }
            set { m_startWaveLength = value; }
        }

        public double EndWaveLength
        {
            get { return m_endWaveLength; }
            set { m_endWaveLength = value; }
        }

        public double WaveLengthStep
        {
            get { return m_WaveLengthStep; }
            set { m_WaveLengthStep = value; }
        }
        #endregion
        public ScanMeasurementZone_p()
        {
        }

        /// <summary>
        /// calculate found index in spectralValues List in time with redundant measurements
        /// </summary>
        /// <param name="stripNr"></param>
        /// <returns>Index found in spectralValues List</returns>
        public int getIndexOfStripNr(int stripNr)
        {
            // Checks the strip's positions in order. The first one whose tag contains "SD" and
            // that is not interpolated gives the result; if none qualifies, the method returns -1.
            int index = StripNumbers.List.IndexOf(stripNr);
            if (index < 0)
                return -1;

            do
            {
                // SpecialFields and InterpolationFlags must reach at least as far as every
                // position where this strip number appears.
                if (SpecialFields.List[index].Contains("SD") && !InterpolationFlags.List[index])
                {
                    // The result indexes the spectral list, which holds no entries for empty
                    // patches and keeps one of every four "GB" patches, so both, as far as they
                    // come before the patch, are subtracted from the patch index.
                    int cnt =0, firstIndex = 0, nbEmptyPatches = 0, nbRedundantPatches = 0;
                    foreach (string sp in SpecialFields.List)
                    {
                        if (sp == string.Empty && cnt < index)
                            nbEmptyPatches++;
                        else if (sp.Contains("GB") && cnt < index)
                        {
                            if(firstIndex == 0)
                                firstIndex = cnt;

                            nbRedundantPatches++;
                        }

                        cnt++;
                    }

                    // Example: patch at position 10, one empty tag before it, and "GB" tags at
                    // positions 4 to 7. Then firstIndex is 4 and the GB count is 4, giving 4/4 = 1
                    // group, so the result is 10 - 1 - 3 = 6.
                    int retIdx = index - nbEmptyPatches;
                    if (firstIndex > 0 && index > firstIndex)
                    {
                        // Integer division counts only complete groups of four. For example, five
                        // "GB" tags still remove only 3 positions.
                        nbRedundantPatches = nbRedundantPatches / 4;
                        retIdx -= nbRedundantPatches * 3;
                    }
                    return retIdx;
                }

                // Continues the search after the current position. When IndexOf finds nothing it
                // returns -1, which ends the loop.
                index = StripNumbers.List.ToList().IndexOf(stripNr, index + 1);
            } while (index >= 0);
            return -1;
        }

        /// <summary>
        /// Counts the positions before fieldIndex whose tag is non-empty and is not "GB,2", "GB,3"
        /// or "GB,4", so a "GB,1" tag is counted once per group. Example: tags ["", "GB,1", "GB,2",
        /// "DP,50"] with fieldIndex 3 give 1. The loop bound is capped at Count - 1.
        /// </summary>
        public int getPatchNoOfSpecialFieldIndex(int fieldIndex)
        {
            int nbMultipleMeasurements = 0;
            for (int i = 0; i < Math.Min(fieldIndex, SpecialFields.List.Count - 1); i++)
            {
                if (SpecialFields.List[i] != "" && SpecialFields.List[i] != "GB,2" && SpecialFields.List[i] != "GB,3" && SpecialFields.List[i] != "GB,4")
                    nbMultipleMeasurements++;
            }

            return nbMultipleMeasurements;
        }

        public int getIndexOfSpecialField(String fieldType, int percentage)
        {
            // idx counts every untagged or unrelated position, but it counts a matching-prefix tag
            // only when that tag's second part is "1". A repeated block therefore takes up one
            // slot.
            int idx = 0;
            String lastField = "";
            foreach (String field in SpecialFields.List)
            {
                if (field != "")
                {
                    // Tags that start with fieldType must contain a comma, because fieldParts[1]
                    // is read after the percentage search.
                    if (field.StartsWith(fieldType))
                    {
                        String[] fieldParts = field.Split(','); 
                        foreach (String fieldPart in fieldParts)
                        {
                            int perc;
                            if (int.TryParse(fieldPart, out perc))
                            {
                                // Any integer part of the tag can match, not only the last one.
                                // Example: tags ["CAL", "", "XX,1,50", "XX,2,50", "XX,1,75"] with
                                // fieldType "XX" and percentage 75 return 3.
                                if (perc == percentage)
                                {
                                    return idx;
                                }
                            }
                        }
                        if (fieldParts[1] == "1")
                        {
                            idx++;
                        }
                    }
                    else
                    {
                        lastField = field;
                        idx++;
                    }
                }
                else
                {
                    idx++;
                }
            }

            // idx is increased automatically at last field but illegal index has to be returned
            return -1;
        }

        /// <summary>
        /// Returns false both for an unknown strip number and when the flag list is shorter than
        /// the strip's first position.
        /// </summary>
        public bool getInterpolationFlagOfStripNr(int stripNr)
        {
            int index = StripNumbers.List.IndexOf(stripNr);

            if (!(index >= 0 && index < InterpolationFlags.List.Count))
                return false;

            return InterpolationFlags.List[index];
        }

        /// <summary>
        /// Uses the first position of the strip. A missing strip returns 0, which callers cannot
        /// tell apart from a measured density of 0.
        /// </summary>
        public double getDensityOfStripNr(int stripNr)
        {
            int index = StripNumbers.List.IndexOf(stripNr);

            if (index >= 0)
            {
                return DensityValues.List[index];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Callers must pass a strip number that is present, because the -1 from IndexOf goes
        /// straight into the list indexer.
        /// </summary>
        public double getColorGuideDensityOfStripNr(int stripNr)
        {
            int index = StripNumbers.List.IndexOf(stripNr);

            return ColorGuideDensities.List[index];
        }

        public double getColorGuideBestDeltaEOfStripNr(int stripNr)
        {
            int index = StripNumbers.List.IndexOf(stripNr);

            return ColorGuideBestDeltaEs.List[index];
        }

        /// <summary>
        /// Only the strip's first position is used. The method returns null when the strip is
        /// absent, or when that position is interpolated and allowInterpolated is false.
        /// </summary>
        public Lab getLabOfStripNr(int stripNr, bool allowInterpolated)
        {
            int index = StripNumbers.List.IndexOf(stripNr);

            if (!(index >= 0 && (!InterpolationFlags.List[index] || allowInterpolated)))
                return null;

            // The illuminant and observer are fetched from the device on every call, so the same
            // XYZ can give a different Lab after the device setting changes.
            IlluminantObserver illObs = Base.Services.MeasurementDeviceService.MeasurementDeviceService.getIlluminantObserverFromDevice();

            var xyz = new XYZ((float)XValues.List[index], (float)YValues.List[index], (float)ZValues.List[index], new IlluminantObserver(illObs.Illuminant, illObs.Observer, illObs));

            return ColorTransform.XYZToLab(xyz);
        }

        /// <summary>
        /// Takes a raw patch position and does no interpolation check. The bounds check is against
        /// SpecialFields, so the XYZ lists must be at least as long.
        /// </summary>
        public Lab getLabOfSpecialField(int index)
        {
            if (SpecialFields.List == null)
                return null;

            if (index < 0 || index >= SpecialFields.List.Count)
                return null;

            IlluminantObserver illObs = Base.Services.MeasurementDeviceService.MeasurementDeviceService.getIlluminantObserverFromDevice();

            var xyz = new XYZ(0, 0, 0, new IlluminantObserver(illObs.Illuminant, illObs.Observer, illObs));

            xyz.X = XValues.List[index];
            xyz.Y = YValues.List[index];
            xyz.Z = ZValues.List[index];

            return ColorTransform.XYZToLab(xyz);
        }

        /// <summary>
        /// Get averaged Lab values of requested special field 
        /// because it could be measured multiple times dependend on selected scan type
        /// </summary>
        /// <param name="field"></param>
        /// <param name="allowInterpolated"></param>
        /// <returns>Lab values averaged</returns>
        public Lab getLabOfSpecialField(string field, bool allowInterpolated)
        {
            // Adds up the XYZ of every position whose tag equals field exactly, then divides by
            // the count. Example: "CAL" at two positions with Y 90 and 92 gives Y 91 before the
            // conversion to Lab.
            if (SpecialFields.List == null)
                return null;

            int index = SpecialFields.List.IndexOf(field);
            int count = 0;
            if (index < 0)
                return null;

            IlluminantObserver illObs = Base.Services.MeasurementDeviceService.MeasurementDeviceService.getIlluminantObserverFromDevice();

            var xyz = new XYZ(0, 0, 0, new IlluminantObserver(illObs.Illuminant, illObs.Observer, illObs));

            /* add all values and divide then
             */
            while (index >= 0)
            {
                // A single interpolated occurrence makes the whole result null when interpolation
                // is not allowed, even if the other occurrences were measured.
                if (InterpolationFlags.List[index] && !allowInterpolated)
                    return null;

                xyz.X += XValues.List[index];
                xyz.Y += YValues.List[index];
                xyz.Z += ZValues.List[index];

                count++;
                index = SpecialFields.List.ToList().IndexOf(field, index + 1);
            }
            // count is at least 1 here, because index was checked before the loop, so dividing is
            // only needed for repeated tags.
            if (count > 1)
            {
                xyz.X /= count;
                xyz.Y /= count;
                xyz.Z /= count;
            }

            return ColorTransform.XYZToLab(xyz);
        }

        /// <summary>
        /// Calculate averaged value
        /// </summary>
        /// <param name="field"></param>
        /// <param name="prevRequiredField"></param>
        /// <param name="allowInterpolated"></param>
        /// <returns>Lab values of requested field</returns>
        public Lab getLabOfSpecialField(string field, string prevRequiredField, bool allowInterpolated)
        {
            // Finds the first position tagged field that lies at or after the first position
            // tagged prevRequiredField, and returns the Lab of that single position without
            // averaging.
            if (SpecialFields.List == null)
                return null;

            var prevIndex = SpecialFields.List.IndexOf(prevRequiredField);
            if (prevIndex < 0)
                return null;

            /* DO NOT DELETE BECAUSE IT COULD CAUSE ERROR DURING TVI-MEASUREMENT */
            var list = new List<string>(SpecialFields.List);
            // Dropping the positions before prevRequiredField limits the search to later
            // positions; adding prevIndex back turns the result into a position in the full list.
            // Example: tags ["X", "P", "X"] with prev "P" and field "X" give position 2.
            list.RemoveRange(0, prevIndex);
            var index = list.IndexOf(field);
            if (index >= 0)
                index += prevIndex;

            if (index < 0)
                return null;

            IlluminantObserver illObs = Base.Services.MeasurementDeviceService.MeasurementDeviceService.getIlluminantObserverFromDevice();

            var xyz = new XYZ(0, 0, 0, new IlluminantObserver(illObs.Illuminant, illObs.Observer, illObs));

            xyz.X += XValues.List[index];
            xyz.Y += YValues.List[index];
            xyz.Z += ZValues.List[index];

            return ColorTransform.XYZToLab(xyz);
        }

        /// <summary>
        /// To calculate scumming and trapping
        /// </summary>
        /// <param name="stripNr"></param>
        /// <returns>Adjusted dot percentages</returns>
        public Dictionary<int, double> getDotPercentagesOfStripNr(int stripNr, ScanMeasurement_p currentMeasurement = null, bool isScaleInk = true)
        {
            // changed to percentage and delta E x %
            var values = new Dictionary<int, double>();
            // Keyed by the percentage as text, so the "SD" and "CAL" entries added later cannot
            // collide with the numeric keys.
            var labValues = new Dictionary<string, Lab>();
            IlluminantObserver illObs = Base.Services.MeasurementDeviceService.MeasurementDeviceService.getIlluminantObserverFromDevice();
            // Returns null rather than an empty dictionary when the device has no defined
            // illuminant.
            if(illObs.Illuminant == IlluminantType.Undefined)
                return null;

            for (int i = 0; i < StripNumbers.List.Count; i++)
            {
                // Searching from i returns the same position for several values of i; the
                // ContainsKey check below keeps each percentage only once, from its first
                // position.
                int index = StripNumbers.List.ToList().IndexOf(stripNr, i);

                if (index < 0)
                {
                    continue;
                }
                else if (SpecialFields.List == null || SpecialFields.List.Count < index + 1)
                    continue;

                string str = SpecialFields.List[index];
                String[] fieldParts;

                /* No need to count DP starting from 1
                 */
                if (str.Contains("DP"))
                {
                    fieldParts = str.Split(',');
                    foreach (string fieldPart in fieldParts)
                    {
                        // Each integer part of a "DP" tag becomes a key. Example: "DP,40" with
                        // density 0.35 stores values[40] = 0.35 and a Lab under "40".
                        if (int.TryParse(fieldPart, out int perc))
                        {
                            if (!values.ContainsKey(perc))
                            {
                                values.Add(perc, DensityValues.List[index]);
                                var xyz = new XYZ(illObs);
                                xyz.X = XValues.List[index];
                                xyz.Y = YValues.List[index];
                                xyz.Z = ZValues.List[index];
                                var lab = ColorTransform.XYZToLab(xyz);
                                labValues.Add(perc.ToString(), lab);
                            }
                        }
                    }
                }
            }

            // Computation of CAL and stripNr is done for Side patches
            if (ICSharpCode.Core.PropertyService.Get("TVIColorimetric", false) && isScaleInk)
            {
                // Takes the Lab of the strip's first position, with interpolated values allowed,
                // as the solid reference.
                Lab sd = getLabOfStripNr(stripNr, true);
                labValues.Add("SD", sd);

                Lab nonPrintedCenter = getLabOfSpecialField("CAL", true);
                // If this zone has no "CAL" patch, the nearest zone in currentMeasurement that has
                // one supplies the paper reference.
                if (nonPrintedCenter == null)
                    nonPrintedCenter = getNearestPaperValue(currentMeasurement);
                labValues.Add("CAL", nonPrintedCenter);

                // Without currentMeasurement the method returns the densities gathered above. With
                // it, calcSCTV replaces them and returns null when the SD or CAL Lab is missing.
                if (currentMeasurement != null)
                    values = calcSCTV(labValues);
            }
            return values;
        }

        /// <summary>
        /// Converts the SD and CAL references back to XYZ and computes one calcSCTVValue for each
        /// numeric key. The non-numeric "SD" and "CAL" keys are skipped, so the result is keyed by
        /// percentage.
        /// </summary>
        private Dictionary<int, double> calcSCTV(Dictionary<string, Lab> vals)
        {
            var dictionary = new Dictionary<int, double>();
            if (!vals.ContainsKey("SD") || vals["SD"] == null || !vals.ContainsKey("CAL") || vals["CAL"] == null)
                return null;

            XYZ XYZ_s = ColorTransform.LabToXYZ(vals["SD"]);
            XYZ XYZ_0 = ColorTransform.LabToXYZ(vals["CAL"]);

            //Changed because all values have to be calc if ones failed
            foreach (var pair in vals)
            {
                if (int.TryParse(pair.Key, out int dicKey))
                {
                    XYZ XYZ_C = ColorTransform.LabToXYZ(pair.Value);
                    // The illuminant and observer are queried again for each percentage rather
                    // than reused from the caller.
                    double val = Base.Numerics.calcSCTVValue(XYZ_s, XYZ_0, XYZ_C,
                        Base.Services.MeasurementDeviceService.MeasurementDeviceService
                        .getIlluminantObserverFromDevice());
                    dictionary.Add(dicKey, val);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Finds this zone's position among the measurement's zones by reference; if the zone is
        /// not found, position 0 is used. It then returns the averaged "CAL" Lab of the closest
        /// zone that has one.
        /// </summary>
        private Lab getNearestPaperValue(ScanMeasurement_p currentMeasurement)
        {
            if (currentMeasurement == null)
                return null;

            int nr = 0;
            int currentNr = 0;
            foreach (var zv in currentMeasurement.ZonalMeasurementValues)
            {
                if(ReferenceEquals(zv,this))
                {
                    currentNr = nr;
                    break;
                }
                nr++;
            }

            nr = 0;
            var zonalValueList = new Dictionary<int, Lab>();
            foreach (var zv in currentMeasurement.ZonalMeasurementValues)
            {
                // Every zone is asked for its averaged "CAL", interpolated values included; zones
                // without one give null and are skipped below.
                zonalValueList.Add(nr++, zv.getLabOfSpecialField("CAL", true));
            }

            int distance = 1000;
            int nearestNr = -1;

            foreach (var pair in zonalValueList)
            {
                // The comparison is strict, so a later zone at equal distance does not replace an
                // earlier one, and zones 1000 or more positions away are never chosen. Example:
                // this zone at 3 with CAL only in zones 1 and 5 picks zone 1.
                if (Math.Abs(pair.Key - currentNr) < distance && pair.Value != null)
                {
                    distance = Math.Abs(pair.Key - currentNr);
                    nearestNr = pair.Key;
                }
            }

            if (nearestNr >= 0)
                return zonalValueList[nearestNr];

            return null;
        }

        /// <summary>
        /// Returns the density of the first position of this strip whose tag contains "SD0" under
        /// key 0, and the first containing "SD90" under key 90. A tag containing both fills both
        /// keys.
        /// </summary>
        public Dictionary<int, double> getSlurDoubleOfStripNr(int stripNr)
        {
            var values = new Dictionary<int, double>();
            for (int i = 0; i < StripNumbers.List.Count; i++)
            {
                var index = StripNumbers.List.ToList().IndexOf(stripNr, i);

                if (index < 0)
                {
                    continue;
                }
                else if (SpecialFields.List == null || SpecialFields.List.Count < index + 1)
                    continue;

                var str = SpecialFields.List[index];

                if (str.Contains("SD0"))
                {
                    if (!values.ContainsKey(0))
                    {
                        values.Add(0, DensityValues.List[index]);
                    }
                }
                if (str.Contains("SD90"))
                {
                    if (!values.ContainsKey(90))
                    {
                        values.Add(90, DensityValues.List[index]);
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Reads the density at the first position tagged exactly "CY", "CM" or "MY"; absent tags
        /// are simply left out, and a null tag list gives an empty dictionary.
        /// </summary>
        public Dictionary<string, double> getTrapping()
        {
            var values = new Dictionary<string, double>();
            if (SpecialFields.List == null)
                return values;

            if (SpecialFields.List.Contains("CY"))
            {
                double Cy = DensityValues.List[SpecialFields.List.IndexOf("CY")];
                values.Add("CY", Cy);
            }
            if (SpecialFields.List.Contains("CM"))
            {
                double Cm = DensityValues.List[SpecialFields.List.IndexOf("CM")];
                values.Add("CM", Cm);
            }
            if (SpecialFields.List.Contains("MY"))
            {
                double My = DensityValues.List[SpecialFields.List.IndexOf("MY")];
                values.Add("MY", My);
            }

            return values;
        }

        #region database
        /// <summary>
        /// Stamps the ten persistent lists. The transient lists and m_sideDensities are not
        /// stamped, and a list assigned later through a property setter is not restamped.
        /// </summary>
        private void setListsTreeID()
        {
            this.m_densityValues.TreeID = this.TreeID;
            this.m_interpolationFlags.TreeID = this.TreeID;
            this.m_colorGuideDensities.TreeID = this.TreeID;
            this.m_colorGuideBestDeltaEs.TreeID = this.TreeID;
            this.m_spectralValues.TreeID = this.TreeID;
            this.m_specialFields.TreeID = this.TreeID;
            this.m_stripNrs.TreeID = this.TreeID;
            this.m_XValues.TreeID = this.TreeID;
            this.m_YValues.TreeID = this.TreeID;
            this.m_ZValues.TreeID = this.TreeID;
        }

        /// <summary>
        /// The getter returns the zone itself. The setter takes list references and scalar values
        /// from another zone, so both zones then share those list objects.
        /// </summary>
        public object PersistentValue
        {
            get
            {
                return this;
            }
            set
            {
                // Values that are not a ScanMeasurementZone_p are ignored. Interpolation flags,
                // color guide lists, report flag and TreeID are not taken over.
                if (value is ScanMeasurementZone_p)
                {
                    ScanMeasurementZone_p val = value as ScanMeasurementZone_p;

                    this.m_densityValues = val.m_densityValues;
                    this.m_densityFilterWaveLength = val.m_densityFilterWaveLength;
                    this.m_XValues = val.m_XValues;
                    this.m_YValues = val.m_YValues;
                    this.m_ZValues = val.m_ZValues;
                    this.m_stripNrs = val.m_stripNrs;
                    this.m_spectralValues = val.m_spectralValues;
                    this.m_startWaveLength = val.m_startWaveLength;
                    this.m_endWaveLength = val.m_endWaveLength;
                    this.m_WaveLengthStep = val.m_WaveLengthStep;
                    this.m_specialFields = val.m_specialFields;
                }
            }
        }

        /// <summary>
        /// Sets TreeID first and then replaces each persistent list with that list's own clone,
        /// made with the same treeID and cloneChildren. Transient lists and side densities start
        /// empty in the copy.
        /// </summary>
        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            ScanMeasurementZone_p clone = new ScanMeasurementZone_p();
            clone.TreeID = treeID;
            clone.m_densityValues = (DoubleList_p)this.m_densityValues.clone(cloneChildren,treeID);
            clone.m_densityFilterWaveLength = this.m_densityFilterWaveLength;
            clone.m_XValues = (DoubleList_p)this.m_XValues.clone(cloneChildren,treeID);
            clone.m_YValues = (DoubleList_p)this.m_YValues.clone(cloneChildren,treeID);
            clone.m_ZValues = (DoubleList_p)this.m_ZValues.clone(cloneChildren,treeID);
            clone.m_colorGuideBestDeltaEs = (DoubleList_p)this.m_colorGuideBestDeltaEs.clone(cloneChildren, treeID);
            clone.m_colorGuideDensities = (DoubleList_p)this.m_colorGuideDensities.clone(cloneChildren, treeID);
            clone.m_interpolationFlags = (BoolList_p)this.m_interpolationFlags.clone(cloneChildren,treeID);
            clone.m_reportFlag = m_reportFlag;
            clone.m_stripNrs = (IntegerList_p)this.m_stripNrs.clone(cloneChildren,treeID);
            clone.m_specialFields = (StringList_p)this.m_specialFields.clone(cloneChildren, treeID);
            clone.m_spectralValues = (DoubleList_p)this.m_spectralValues.clone(cloneChildren,treeID);
            clone.m_startWaveLength = m_startWaveLength;
            clone.m_endWaveLength = m_endWaveLength;
            clone.m_WaveLengthStep = m_WaveLengthStep;

            return clone;
        }

        /// <summary>
        /// Removes this zone from the current OpenAccess object scope and returns true; any failure
        /// shows up only as an exception from Remove.
        /// </summary>
        public bool removeFromDataBase()
        {
            ((Telerik.OpenAccess.IObjectContext)ObjectScopeProvider.ObjectScope()).Remove(this);

            return true;
        }
        #endregion
    }
}
