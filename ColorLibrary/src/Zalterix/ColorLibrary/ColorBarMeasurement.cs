/*
 * Holds one measured color bar strip as a list of patch measurements together with its geometry,
 * and aligns it against a reference strip of the same type. MatchColorBar tries every cyclic start
 * offset of the reference and scores how well the measured patches fit. It then records the
 * winning first and last patch, lays the patches out along the bar with UpdatePatchPositions and
 * converts the covered span into ink zones. CheckColorBar copies patch type and colors from the
 * aligned reference patches and marks ill-fitting ones "NO", after which leading "NO" patches are
 * dropped and the geometry is recomputed. CorrectPaperWhite separately averages the "CAL" patches
 * into a paper white and rewrites the patches relative to it in place.
 */
using System;
using System.Collections.Generic;

namespace Zalterix.ColorLibrary
{
	/// <summary>
	/// Serializable, and Clone gives each copy its own patch list. The reference strip passed to
	/// the matching methods is another instance of this type, whose Patches, PatchColorsRemission
	/// and ZoneWidth describe the expected bar.
	/// </summary>
	[Serializable] 
	public class ColorBarMeasurement : ICloneable
	{
        /// <summary>
        /// Threshold used by CheckColorBar: a non-CAL patch whose paper-white-corrected density
        /// correlation with its reference falls below it becomes "NO", unless SkipNoFieldCheck or
        /// IsFullArea is set. Defaults to 0.9.
        /// </summary>
        public double MinCorrelation
        {
            get { return m_minCorrelation; }
            set { m_minCorrelation = value; }
        }
        
        /// <summary>
        /// When true, CheckColorBar never turns a patch into "NO" by correlation or by low density;
        /// patches whose reference position is "NO" still become "NO".
        /// </summary>
        public bool SkipNoFieldCheck
        {
            get { return m_noFieldCheck; }
            set { m_noFieldCheck = value; }
        }

        private double m_minCorrelation = 0.9;
        private bool m_noFieldCheck = false;

        private DateTime m_measurementTime;
		private double m_patchWidth;
		private double m_patchHeight;
		private double m_measurementWidth;
        /// <summary>
        /// Bar coordinate where the first patch starts; UpdatePatchPositions counts from it, and
        /// matching sets it to (first patch − 1) × patch width.
        /// </summary>
        private double m_firstPatchPosition;
        private GraphD m_paperWhiteGraphD = null;
        private Remission m_paperWhiteRemission = null;

        /// <summary>
        /// 1-based index into the reference strip of the first measured patch, folded into one
        /// repeat of the reference by matching. m_lastPatch is computed from the unfolded start, so
        /// it can exceed the reference length.
        /// </summary>
        private int m_firstPatch;
        private int m_lastPatch;

        /// <summary>
        /// Ink zones covered by the patches, 1-based, derived from patch positions and m_zoneWidth.
        /// </summary>
        private int m_firstZone;
        private int m_lastZone;
        private double m_zoneWidth;

        private int m_noOfColors;
		private int m_noOfColorsUsed;
		/// <summary>
		/// Reference remissions of the single inks; PatchColor n (1-based) corresponds to entry n −
		/// 1. Entries may be null and are skipped during matching.
		/// </summary>
		private List<Remission> m_patchColorsRemission;

        private List<ColorBarPatchMeasurement> m_patches;
        private CMYK m_slopeCYMK = new CMYK(1.0, 1.0, 1.0, 1.0);

        /// <summary>
        /// When true, CheckColorBar skips the correlation test that would mark a patch "NO".
        /// </summary>
        private bool m_IsFullArea;

		/// <summary>
		/// Timestamps the measurement with the current time and starts with an empty patch list;
		/// geometry fields stay zero until set or computed by matching.
		/// </summary>
		public ColorBarMeasurement()
		{
            m_measurementTime = DateTime.Now;
            m_patches = new List<ColorBarPatchMeasurement>();
		}

		public DateTime MeasurementTime
		{
			get { return m_measurementTime; }
			set { m_measurementTime = value; }
		}
		
		public double PatchWidth
		{
			get { return m_patchWidth; }
			set { m_patchWidth = value; }
		}

		public double PatchHeight
		{
			get { return m_patchHeight; }
			set { m_patchHeight = value; }
		}

		public double MeasurementWidth
		{
			get 
			{
				// Reading the width first re-lays every patch, so a value assigned through the
				// setter is replaced by the end coordinate of the last patch.
				UpdatePatchPositions();
				return m_measurementWidth; 
			}
			set { m_measurementWidth = value; }
		}

		public double FirstPatchPosition
		{
			get { return m_firstPatchPosition; }
			set { m_firstPatchPosition = value; }
		}

        public int FirstPatch
        {
            get { return m_firstPatch; }
            set { m_firstPatch = value; }
        }

        public int LastPatch
        {
            get { return m_lastPatch; }
            set { m_lastPatch = value; }
        }

        public int FirstZone
        {
            get { return m_firstZone; }
            set { m_firstZone = value; }
        }

        public int LastZone
        {
            get { return m_lastZone; }
            set { m_lastZone = value; }
        }

        public double ZoneWidth
        {
            get { return m_zoneWidth; }
            set { m_zoneWidth = value; }
        }

        public int NoOfColors
        {
            get { return m_noOfColors; }
            set { m_noOfColors = value; }
        }

        public int NoOfColorsUsed
        {
            get { return m_noOfColorsUsed; }
            set { m_noOfColorsUsed = value; }
        }

        public List<Remission> PatchColorsRemission
        {
            get { return m_patchColorsRemission; }
            set { m_patchColorsRemission = value; }
        }

        public List<ColorBarPatchMeasurement> Patches
		{
			get { return m_patches; }
			set { m_patches = value; }
		}

        public GraphD PaperWhiteGraphD
        {
            get { return m_paperWhiteGraphD; }
            set { m_paperWhiteGraphD = value; }
        }

        public Remission PaperWhiteRemission
        {
            get { return m_paperWhiteRemission; }
            set { m_paperWhiteRemission = value; }
        }

        /// <summary>
        /// Lays patches edge to edge from FirstPatchPosition, giving each the common PatchWidth.
        /// With start 10, width 5 and three patches, positions are 10, 15 and 20, and
        /// m_measurementWidth becomes 25, the end coordinate rather than the span.
        /// </summary>
        public void UpdatePatchPositions()
		{
            double pos = m_firstPatchPosition;
            foreach (ColorBarPatchMeasurement patch in m_patches)
            {
                patch.PatchWidth = m_patchWidth;
                patch.PatchPosition = pos;
                pos += m_patchWidth;
            }
            m_measurementWidth = pos;
		}

        public CMYK SlopeCYMK
        {
            get { return m_slopeCYMK; }
            set { m_slopeCYMK = value; }
        }

        public bool IsFullArea
        {
            get { return m_IsFullArea; }
            set { m_IsFullArea = value; }
        }

        /// <summary>
        /// Aligns this measurement to the reference strip cb, returning 1 minus the fraction of
        /// flagged patches and outputting the 1-based best start and the patch count. The first
        /// pass also scores "NO" positions. If its result fails MatchColorBarIsValid, the list is
        /// narrowed to "CAL" (plus "DP") and matching runs again. Each pass rewrites geometry,
        /// zones and patch types of this instance.
        /// </summary>
        public double MatchColorBar(ColorBarMeasurement cb, int noPatchesColorBar, GraphD paperWhite, out int firstPatch, out int noOfPatches)
        {
            List<string> considerPatchList = new List<string>();
            considerPatchList.Add("CAL");
            considerPatchList.Add("NO");
            // Dot patches join the list only when the reference uses fewer than three colors.
            if (cb.NoOfColorsUsed < 3)
                considerPatchList.Add("DP");

            double error = MatchColorBarWithNoPatchList(cb, noPatchesColorBar, considerPatchList, paperWhite, out firstPatch, out noOfPatches);
            if (!MatchColorBarIsValid(error))
            {
                considerPatchList.Clear();
                considerPatchList.Add("CAL");
                if (cb.NoOfColorsUsed < 3)
                    considerPatchList.Add("DP");
                error = MatchColorBarWithNoPatchList(cb, noPatchesColorBar, considerPatchList, paperWhite, out firstPatch, out noOfPatches);
                if (!MatchColorBarIsValid(error))
                {
                    error = MatchColorBarWithNoPatchList(cb, noPatchesColorBar, considerPatchList, paperWhite, out firstPatch, out noOfPatches);
                }
            }
            return error;
        }

        /// <summary>
        /// The value checked is what MatchColorBarWithNoPatchList returns, 1 minus the flagged
        /// fraction. So more than 0.7 means under 30% of scored patches were flagged; 2 flagged out
        /// of 10 gives 0.8 and passes.
        /// </summary>
        public bool MatchColorBarIsValid(double correlation)
        {
            return (correlation > 0.7);
        }

        /// <summary>
        /// For every start offset in the reference, the measured patches are compared with
        /// reference patches taken cyclically from that offset. correlationCounter sums per-patch
        /// scores, errorCounter counts scored patches, greyCounterZeroPatch counts flagged ones and
        /// greyCounter counts considered ones. The offset with the highest average score wins,
        /// provided errorCounter exceeds 60% of greyCounter, and its flagged fraction becomes the
        /// error. If no offset qualifies, firstPatch stays 1 and the result is 0.
        /// </summary>
        private double MatchColorBarWithNoPatchList(ColorBarMeasurement cb, int noPatchesColorBar, List<string> considerPatchList, GraphD paperWhite, out int firstPatch, out int noOfPatches)
        {
            double maxCorrelation = 0.0;
            double error = 1.0;
            firstPatch = 1;
            noOfPatches = Patches.Count;
            // Zone width comes from the reference and is the divisor in the zone calculation
            // below.
            m_zoneWidth = cb.ZoneWidth;
            for (int startPatch = 0; startPatch < cb.Patches.Count; startPatch++)
            {
                double absCorr = 0.0;
                double correlationCounter = 0.0;
                double errorCounter = 0.0;
                double greyCounterZeroPatch = 0.0;
                double greyCounter = 0.0;

                GraphD[] measurement = new GraphD[Patches.Count];
                for (int i = 0; i < measurement.Length; i++)
                {
                    measurement[i] = ColorTransform.RemissionToGraphD(Patches[i].RemissionValue);
                }

                GraphD[] shiftedMeasurement = new GraphD[cb.Patches.Count];
                for (int i = 0; i < cb.Patches.Count; i++)
                {
                    shiftedMeasurement[i] = ColorTransform.RemissionToGraphD(cb.Patches[i].RemissionValue);
                }

                GraphD[] colorPatchMeasurements = new GraphD[cb.Patches.Count];
                // Without single-ink references this array keeps the reference patch count and
                // only null entries; the loops below read it only when PatchColorsRemission is
                // set.
                if (cb.PatchColorsRemission != null)
                {
                    colorPatchMeasurements = new GraphD[cb.PatchColorsRemission.Count];
                    for (int i = 0; i < cb.PatchColorsRemission.Count; i++)
                    {
                        if (cb.PatchColorsRemission[i] != null)
                        {
                            colorPatchMeasurements[i] = ColorTransform.RemissionToGraphD(cb.PatchColorsRemission[i]);
                        }
                    }
                }

                for (int i = 0; i < Patches.Count; i++)
                {
                    // Wraps around the reference: with 40 reference patches, start 38 and i = 5,
                    // the patch compared is index 3.
                    int idx = (startPatch + i) % cb.Patches.Count;
                    ColorBarPatchMeasurement patch = cb.Patches[idx];
                    GraphD patchGraphD = shiftedMeasurement[idx];

                    // Greyeffect - Corrolation with gray patch

                    if (patch.PatchType == "SD" || patch.PatchType == "DP" ||
                        patch.PatchType == "SD0" || patch.PatchType == "SD90")
                    {
                        // Every solid or dot patch adds to greyCounter, even a full-area one
                        // (PatchColor 0), which adds nothing to errorCounter.
                        greyCounter += 1;
                        if (cb.PatchColorsRemission != null)
                        {
                            if (patch.PatchColor == 0)  // full area
                            {
                            }
                            else
                            {
                                // Finds the single-ink reference whose density curve best matches
                                // the measured patch; if it is the ink the reference patch names
                                // (PatchColor is 1-based), the patch scores a full 1.
                                int matchingColorPatch = 0;
                                double dotCorrelation = -1.0;
                                for (int j = 0; j < cb.PatchColorsRemission.Count; j++)
                                {
                                    if (cb.PatchColorsRemission[j] != null)
                                    {
                                        GraphD p1 = measurement[i];
                                        GraphD p2 = colorPatchMeasurements[j];
                                        double corr = p1.Correlation(p2);

                                        if (corr > dotCorrelation)
                                        {
                                            dotCorrelation = corr;
                                            matchingColorPatch = j;
                                        }
                                    }
                                }
                                if (matchingColorPatch + 1 == patch.PatchColor)
                                {
                                    correlationCounter += 1;
                                    errorCounter += 1;

                                    // point found - do not calculate all colors
                                }
                                else
                                {
                                    // Otherwise the measured curve is compared with the reference
                                    // patch itself, and a correlation below 0.9 flags the patch.
                                    double corr = measurement[i].Correlation(patchGraphD);
                                    correlationCounter += corr;
                                    errorCounter += 1.0;
                                    if (corr < 0.9)
                                    {
                                        greyCounterZeroPatch++;      // greyeffect null - fullarea
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without single-ink references only this direct comparison with the
                            // reference patch is made.
                            double corr = measurement[i].Correlation(patchGraphD);
                            correlationCounter += corr;
                            errorCounter += 1.0;
                            if (corr < 0.9)
                            {
                                greyCounterZeroPatch++;      // greyeffect null - fullarea
                            }
                        }
                    }

                    // End Greyeffect

                    if (considerPatchList.Contains(patch.PatchType))
                    {
                        // A "DP" patch that also passed through the block above is counted in
                        // greyCounter twice.
                        greyCounter += 1;

                        int matchingColorPatch = 0;
                        double dotCorrelation = -1.0;

                        for (int j = 0; cb.PatchColorsRemission != null && j < cb.PatchColorsRemission.Count; j++)
                        {
                            if (cb.PatchColorsRemission[j] != null)
                            {
                                GraphD p1 = measurement[i];
                                GraphD p2 = colorPatchMeasurements[j];
                                double corr = p1.Correlation(p2);

                                // For dot patches each ink is weighed against paper white instead:
                                // every ink that correlates worse than paper white flags the patch
                                // and costs 1 score point. dotCorrelation stays at -1 for "DP", so
                                // such a patch always takes the else branch below and gains 1
                                // back.
                                if (patch.PatchType == "DP")
                                {
                                    double corr2 = p1.Correlation(paperWhite);

                                    if (corr < corr2)
                                    {
                                        greyCounterZeroPatch++;
                                        correlationCounter -= 1;
                                    }
                                }
                                else if (corr > dotCorrelation)
                                {
                                    dotCorrelation = corr;
                                    matchingColorPatch = j;
                                }
                            }
                        }

                        // hack for best result with pt2 profiles:
                        double noDotThreshold = 0.95;
                        double noZoneThreshold = 0.2;

                        // A "CAL" or "NO" position whose measurement matches some ink above 0.95
                        // and has a maximum density over 0.2 is flagged, as it looks like printed
                        // ink; every other case scores as a full match.
                        if (dotCorrelation > noDotThreshold && measurement[i].MaxDensity() > noZoneThreshold)
                        {
                            errorCounter += 1;
                            greyCounterZeroPatch += 1;	// error in corrolation is ignored
                        }
                        else
                        {
                            errorCounter += 1;
                            correlationCounter += 1;    // error in corrolation is ignored
                        }
                    }
                }
                // Example: scores summing to 8.5 over 10 scored patches give 0.85, and 2 flagged
                // give absCorr 0.2. The offset is taken only if 0.85 beats the best so far and 10
                // exceeds 0.6 × greyCounter, e.g. 8.4 for greyCounter 14.
                if (errorCounter > 0.0)
                {
                    correlationCounter /= errorCounter;
                    absCorr = greyCounterZeroPatch / errorCounter;
                    if (correlationCounter > maxCorrelation && errorCounter > greyCounter * 0.6)
                    {
                        maxCorrelation = correlationCounter;
                        error = absCorr;
                        firstPatch = startPatch + 1;
                    }
                }
            }
            // Fold the matched start back onto one repeat of the reference strip, 1-based. With 40
            // reference patches, a best start of 43 gives 1 + 42 % 40 = 3.
            m_firstPatch = 1 + (firstPatch-1) % noPatchesColorBar;
            // Uses the unfolded start: with 40 reference patches, start 43 and 12 patches it is 54
            // while m_firstPatch is 3.
            m_lastPatch = firstPatch + m_patches.Count - 1;
            m_firstPatchPosition = (m_firstPatch - 1) * m_patchWidth;
            UpdatePatchPositions();

            // Rounding to one decimal before Floor and Ceiling makes values such as 2.0000001
            // count as 2. Example: first patch 3, patch width 5, zone width 32.5 and 10 patches
            // give 2 × 5 / 32.5 + 1 = 1.31, so 1.3 and zone 1, and 12 × 5 / 32.5 = 1.85, so 1.8
            // and zone 2.
            double firstZone = (m_firstPatch - 1) * m_patchWidth / m_zoneWidth + 1.0;
            firstZone = Math.Round(firstZone, 1);
            firstZone = Math.Floor(firstZone);
            double lastZone = ((m_firstPatch - 1) + m_patches.Count) * m_patchWidth / m_zoneWidth;
            lastZone = Math.Round(lastZone, 1);
            lastZone = Math.Ceiling(lastZone);

            m_firstZone = (int)firstZone;
            m_lastZone = (int)lastZone;

            // Must run after m_firstPatch is stored, because it reads that value to pair measured
            // and reference patches.
            CheckColorBar(cb, paperWhite);

            // Skip leading (and ending) NO patches
            int noOfLeadingNoPatches = 0;
            // Only a run of "NO" patches at the front is removed; each one moves the 1-based start
            // one reference patch further, so the recomputation below begins at the first kept
            // patch.
            for (int i = 0; i < Patches.Count; i++)
            {
                if (Patches[i].PatchType == "NO")
                {
                    firstPatch = firstPatch + 1;
                    noOfLeadingNoPatches++;
                }
                else break;
            }
            if (noOfLeadingNoPatches > 0)
            {
				Patches.RemoveRange(0, noOfLeadingNoPatches);
			}

			// Same geometry and zone derivation as above, now for the trimmed list.
			m_firstPatch = 1 + (firstPatch-1) % noPatchesColorBar;
			m_lastPatch = firstPatch + m_patches.Count - 1;
			m_firstPatchPosition = (m_firstPatch - 1) * m_patchWidth;
			UpdatePatchPositions();

			double firstZone1 = (m_firstPatch - 1) * m_patchWidth / m_zoneWidth + 1.0;
			firstZone1 = Math.Round(firstZone1, 1);
			firstZone1 = Math.Floor(firstZone1);
			double lastZone1 = ((m_firstPatch - 1) + m_patches.Count) * m_patchWidth / m_zoneWidth;
			lastZone1 = Math.Round(lastZone1, 1);
			lastZone1 = Math.Ceiling(lastZone1);

			m_firstZone = (int)firstZone1;
			m_lastZone = (int)lastZone1;

			// With error still at its initial 1.0, because no offset qualified, this returns 0.
			return 1.0 - error;
		}

		/// <summary>
		/// Builds a paper white from the "CAL" patches and rewrites the patches relative to it,
		/// changing their values in place. Returns false, leaving PaperWhiteGraphD and
		/// PaperWhiteRemission null, when there are no patches, no "CAL" patch, or none selected
		/// for averaging.
		/// </summary>
		public bool CorrectPaperWhite()
		{
            m_paperWhiteGraphD = null;
            m_paperWhiteRemission = null;
            if (m_patches == null || m_patches.Count == 0)
            {
                return false;
            }
            List<int> paperWhiteIndices = new List<int>();
            List<GraphD> paperWhiteGraphDs = new List<GraphD>();
            List<Remission> paperWhiteRemissions = new List<Remission>();
            List<CMYK> paperWhiteCMYKs = new List<CMYK>();
            GraphD paperWhiteGraphD = new GraphD();
            Remission paperWhiteRemission = new Remission();
            CMYK paperWhiteCYMK = new CMYK();
            CMYK yellow = new CMYK();
            // Smallest density correlation of any CAL patch with a default CMYK; CAL patches whose
            // correlation is 0.4 or more above it are left out of the average.
            double minYellow = double.MaxValue;

            for (int i = 0; i < m_patches.Count; i++)
            {
				if (m_patches[i].PatchType == "CAL")    // calibration paper - paper white
				{
					paperWhiteIndices.Add(i);
					paperWhiteGraphDs.Add((GraphD)m_patches[i].GraphDValue.Clone());
					paperWhiteRemissions.Add((Remission)m_patches[i].RemissionValue.Clone());
					paperWhiteCMYKs.Add((CMYK)m_patches[i].CMYK.Clone());
					double corr = m_patches[i].CMYK.DensityCorrelation(yellow);
					minYellow = Math.Min(minYellow, corr);
				}
            }
            if (paperWhiteIndices.Count == 0)
            {
                return false;   // no paper white
            }

            int numberofAverage = 0;
            for (int i = 0; i < paperWhiteIndices.Count; i++)
            {
                double corrYellow = m_patches[paperWhiteIndices[i]].CMYK.DensityCorrelation(yellow);
                // Example: correlations 0.1, 0.3 and 0.6 give a cut of 0.5, so the first two
                // patches are averaged.
                if (corrYellow < minYellow + 0.4)
                {
                    // average the result
                    paperWhiteGraphD.Polfilter = m_patches[paperWhiteIndices[i]].GraphDValue.Polfilter;
                    // Settings are copied, not averaged, so the last included patch decides them.
                    paperWhiteGraphD.Reference = m_patches[paperWhiteIndices[i]].GraphDValue.Reference;
                    paperWhiteRemission.Polfilter = m_patches[paperWhiteIndices[i]].RemissionValue.Polfilter;
                    paperWhiteRemission.Reference = m_patches[paperWhiteIndices[i]].RemissionValue.Reference;
                    // All 31 curve values are summed here and divided by the count after the loop,
                    // so both curves must hold at least 31 values.
                    for (int j = 0; j < 31; j++)
                    {
                        paperWhiteGraphD.Values[j] += m_patches[paperWhiteIndices[i]].GraphDValue.Values[j];
                        paperWhiteRemission.Values[j] += m_patches[paperWhiteIndices[i]].RemissionValue.Values[j];
                    }
                    paperWhiteCYMK.Polfilter = m_patches[paperWhiteIndices[i]].CMYK.Polfilter;
                    paperWhiteCYMK.Reference = m_patches[paperWhiteIndices[i]].CMYK.Reference;
                    paperWhiteCYMK.Filter = m_patches[paperWhiteIndices[i]].CMYK.Filter;
                    paperWhiteCYMK.C += m_patches[paperWhiteIndices[i]].CMYK.C;
                    paperWhiteCYMK.M += m_patches[paperWhiteIndices[i]].CMYK.M;
                    paperWhiteCYMK.Y += m_patches[paperWhiteIndices[i]].CMYK.Y;
                    paperWhiteCYMK.K += m_patches[paperWhiteIndices[i]].CMYK.K;
                    numberofAverage++;
                }
            }
            if (numberofAverage == 0)
            {
                return false;
            }
            for (int j = 0; j < 31; j++)
            {
                paperWhiteGraphD.Values[j] /= numberofAverage;
                paperWhiteRemission.Values[j] /= numberofAverage;
            }
            paperWhiteCYMK.C /= numberofAverage;
            paperWhiteCYMK.M /= numberofAverage;
            paperWhiteCYMK.Y /= numberofAverage;
            paperWhiteCYMK.K /= numberofAverage;
            m_paperWhiteGraphD = paperWhiteGraphD;
            m_paperWhiteRemission = paperWhiteRemission;
            // calculate density
            bool validUntresholdedGraphD = false;
            // The first patch's CMYK reference type alone decides. Subtracting the averaged paper
            // white from every patch, CAL patches included, turns absolute densities into
            // densities over paper.
            if (m_patches[0].CMYK != null && m_patches[0].CMYK.Reference == WhiteRefType.Absolute)
			{
				if (paperWhiteGraphD == null) return false;
				for (int i = 0; i < m_patches.Count; i++)
				{
					for (int j = 0; j < 31; j++)
					{
						m_patches[i].GraphDValue.Values[j] -= paperWhiteGraphD.Values[j];
                        validUntresholdedGraphD |= (Math.Abs(paperWhiteGraphD.Values[j]) > 0.03);
					}
					m_patches[i].CMYK.C -= paperWhiteCYMK.C;
					m_patches[i].CMYK.M -= paperWhiteCYMK.M;
					m_patches[i].CMYK.Y -= paperWhiteCYMK.Y;
					m_patches[i].CMYK.K -= paperWhiteCYMK.K;
				}
			}
            // Likewise decided by the first patch's Lab reference type. Remissions are divided by
            // the paper white per value, zero entries leaving the value unchanged, then Lab is
            // recomputed with the first patch's illuminant and observer.
            if (m_patches[0].LabValue != null && m_patches[0].LabValue.Reference == WhiteRefType.Absolute)
			{
				if (paperWhiteRemission == null) return false;
				for (int i = 0; i < m_patches.Count; i++)
				{
					for (int j = 0; j < 31; j++)
					{
						if (paperWhiteRemission.Values[j] != 0)
						{
							m_patches[i].RemissionValue.Values[j] /= paperWhiteRemission.Values[j];
						}
					}
				}

				IlluminantType illum = m_patches[0].LabValue.Illuminant;
				ObserverType observer = m_patches[0].LabValue.Observer;
				for (int i = 0; i < m_patches.Count; i++)
				{
					m_patches[i].LabValue = ColorTransform.RemissionToLab(m_patches[i].RemissionValue, illum, observer);
				}
			}
			return true;
		}

        /// <summary>
        /// Applies the alignment in m_firstPatch: each measured patch takes a new copy of the
        /// PatchColors list, the PatchColor and then the type of its cyclically matched reference
        /// patch. Patches that fit badly or are too light become "NO". paperWhite may be null, in
        /// which case no subtraction is made.
        /// </summary>
        public void CheckColorBar(ColorBarMeasurement cb, GraphD paperWhite)
        {
            for (int i = 0; i < Patches.Count; i++)
            {
                int idx = (m_firstPatch - 1 + i) % cb.Patches.Count;
                ColorBarPatchMeasurement cbPatch = cb.Patches[idx];
                Patches[i].PatchColors = new List<int>(cb.Patches[idx].PatchColors);
                Patches[i].PatchColor = cb.Patches[idx].PatchColor;
                // Check if it is N (none patch), SD (Solid Dot), SD90, SD0, DP (Dot Patch) or CAL (full cal area
                // The correlation of the measured color patches should be high enough to decide
                if (cbPatch.PatchType != "NO")
                {
                    GraphD graphD = ColorTransform.RemissionToGraphD(Patches[i].RemissionValue);
                    GraphD cbPatchGraphD = ColorTransform.RemissionToGraphD(cbPatch.RemissionValue);
                    if (paperWhite != null)
                    {
                        graphD -= paperWhite;
                    }
                    double correlation = graphD.Correlation(cbPatchGraphD);
                    System.Console.WriteLine("Patch Corr: " + correlation.ToString());
                    // A paper-white-corrected correlation below MinCorrelation marks the patch
                    // "NO", except for CAL references, full-area bars, or when the check is
                    // skipped.
                    if (!SkipNoFieldCheck && correlation < m_minCorrelation && cbPatch.PatchType != "CAL" && !IsFullArea)
                    {
                        Patches[i].PatchType = "NO";
                        System.Diagnostics.Debug.WriteLine("########## NO - Patch set");
                    }
                    else
                    {
                        Patches[i].PatchType = cb.Patches[idx].PatchType;
                        // discard fields that are light (relative to halftone tint)
                        double tintPercentage = 100;
                        if (cbPatch.PatchType == "SD")
                        {
                            tintPercentage = 100;
                        }
                        if (cbPatch.PatchType == "DP")
                        {
                            // PatchColor is 1-based here, so a DP reference needs a PatchColor of
                            // at least 1 and a PatchColors entry giving that ink's tint
                            // percentage.
                            tintPercentage = cb.Patches[idx].PatchColors[cb.Patches[idx].PatchColor - 1];
                        }
                        if (cbPatch.PatchType == "SD0" || cbPatch.PatchType == "SD90")
                        {
                            tintPercentage = 50;
                        }
                        // Stays 0 when the reference has no positive density, so the test below
                        // then compares against 0.
                        double minMaxDensity = 0;
                        double maxDensityCb = ColorTransform.RemissionToGraphD(cbPatch.RemissionValue).MaxDensity();   // this must be the untresholded density!
                        double maxDensity = ColorTransform.RemissionToGraphD(Patches[i].RemissionValue).MaxDensity();   // this also

                        if (maxDensityCb > 0)
                        {
                            // Murray-Davies density expected for the tint at the reference's
                            // maximum density. Example: reference density 1.0 and tint 40 give
                            // -log10(1 − 0.4 × 0.9) = 0.194, so an SD or DP patch whose maximum
                            // density stays under 0.0194 becomes "NO".
                            minMaxDensity = -Math.Log10(1.0 - tintPercentage / 100.0 * (1.0 - Math.Pow(10.0, - maxDensityCb)));
                        }

                        if (!SkipNoFieldCheck && maxDensity < 0.1 * minMaxDensity && (cbPatch.PatchType == "SD" || cbPatch.PatchType == "DP"))
                        {
                            Patches[i].PatchType = "NO";
                            System.Diagnostics.Debug.WriteLine("########## NO - Patch set");
                        }
                    }
                }
                else
                {
                    // Reference "NO" positions become "NO" in the measurement regardless of the
                    // check switches.
                    Patches[i].PatchType = "NO";
                    System.Diagnostics.Debug.WriteLine("########## NO - Patch set");
                }
            }
        }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies every field, then the patch list is replaced by clones of each
        /// patch. Other reference-type fields, such as the paper white, PatchColorsRemission and
        /// SlopeCYMK, stay shared with the original.
        /// </summary>
        public object Clone()
		{
			ColorBarMeasurement newColorBar = (ColorBarMeasurement)this.MemberwiseClone();
			newColorBar.Patches = new List<ColorBarPatchMeasurement>();
			foreach (ColorBarPatchMeasurement patch in this.Patches)
			{
                newColorBar.Patches.Add((ColorBarPatchMeasurement)patch.Clone());
			}
			return newColorBar;
		}

		#endregion
    }
}
