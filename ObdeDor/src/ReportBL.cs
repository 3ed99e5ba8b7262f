/*
 * Builds an XML job report for both sides of the loaded job and stores it through the LORMETRO web
 * service. CreateReport fills a fresh clsDBRecReport, gets the XML from GenerateJobReportXml, and
 * replaces any stored report that has the same job name and workstation. GenerateJobReportXml sets
 * JobHandler.LoadedJob.ActiveSide to top and then to bottom, and asks ISOReportEngine and
 * ReportEngine for results keyed by measurement kind, such as "DeltaE", "TonalValues" and
 * "SolidDensity". It passes each result dictionary to the write helpers, which gather per-strip
 * values through ReportHelper and emit Summary and Values elements. The helpers read the active
 * side, so they must run inside that side switch.
 */
using System;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Base;

using PersistentData;
using PersistentDataAccess;

using Zalterix.ColorLibrary;

using ZalterixReport;
using ObdeDor.TKExPressoServer;

namespace ObdeDor
{
    /// <summary>
    /// Has no fields of its own; everything it reads comes from other classes, such as
    /// LORMETROServer.Instance, JobHandler.LoadedJob, the report engine instances and ReportHelper.
    /// </summary>
    static public class ReportBL
    {
		/// <summary>
		/// Builds one report record for the job, fills it with the generated XML and stores it on
		/// the server in place of earlier reports for the same job name and workstation. Without a
		/// debugger the upload always happens. With one, the XML is also written to a local file,
		/// and the upload happens only after the user confirms.
		/// </summary>
		static public void CreateReport(Job job)
		{
            clsDBRecReport dbr = new clsDBRecReport();
			// InitDBRec replaces every property of the record with a fresh instance and gives the
			// ID a new GUID, so it has to run before any Value below is set; values assigned
			// earlier would be discarded.
			InitDBRec(dbr);
			
            dbr.WorkStationID.Value = LORMETROServer.Instance.WorkStationID;
            // ReferenceID stays empty; the report is found again by ReferenceName together with
            // WorkStationID, which is the pair the delete filter below matches on.
            dbr.ReferenceID.Value = "";
            dbr.ReferenceName.Value = job.Name;
            dbr.ReferenceType.Value = "Job";
            dbr.ReportType.Value = "JobReport";
			dbr.CreatedAt.Value = DateTime.Now;
			dbr.ModifiedAt.Value = DateTime.Now;

			// The XML is built from JobHandler.LoadedJob, not from the job argument; only the
			// record's ReferenceName comes from job.Name.
			string xmloutput = GenerateJobReportXml(JobHandler.LoadedJob);
			dbr.Data.Value = xmloutput;

			if (Debugger.IsAttached)
			{
                // The relative path resolves against the process's current directory, and this
                // StreamWriter constructor overwrites an existing file, so only the latest debug
                // output is kept.
                System.IO.StreamWriter file = new System.IO.StreamWriter("TestJobOutput.xml");
				file.WriteLine(xmloutput);
				file.Close();
			}

            if (!Debugger.IsAttached)
            {
                // The filter is plain text passed to GetReports, with each value inside single
                // quotes; EscapeSqlValue doubles embedded quotes, so a job name Job's A appears as
                // 'Job''s A' in the filter.
                clsDBRecReport[] reports = LORMETROServer.Instance.LORMETROWebService.GetReports("ReferenceName='" + EscapeSqlValue(job.Name) + "' AND WorkStationID = '" + EscapeSqlValue(LORMETROServer.Instance.WorkStationID) + "'", "");
                // Every matching report is deleted before the new record is saved, so the new
                // record replaces them; if SaveReport fails after the deletes, the older reports
                // are already gone.
                foreach (clsDBRecReport r in reports)
                {
                    LORMETROServer.Instance.LORMETROWebService.DeleteReport(r.ID.Value);
                }
                LORMETROServer.Instance.LORMETROWebService.SaveReport(dbr);

            }

            if (Debugger.IsAttached)
            {
                // Under a debugger the same delete-then-save sequence runs only when the user
                // answers yes to the prompt; otherwise nothing is sent to the server.
                if (Notifier.ShowMessage("Send Report to Server?", true))
                {

                    clsDBRecReport[] reports = LORMETROServer.Instance.LORMETROWebService.GetReports("ReferenceName='" + EscapeSqlValue(job.Name) + "' AND WorkStationID = '" + EscapeSqlValue(LORMETROServer.Instance.WorkStationID) + "'", "");
                    foreach (clsDBRecReport r in reports)
                    {
                        LORMETROServer.Instance.LORMETROWebService.DeleteReport(r.ID.Value);
                    }
                    LORMETROServer.Instance.LORMETROWebService.SaveReport(dbr);

                }
            }
		}
		
		/// <summary>
		/// Writes measurement-info attributes onto the element the caller has just opened, so it
		/// must be called right after WriteStartElement and before any child element, because
		/// XmlWriter accepts attributes only before content.
		/// </summary>
		static void writeMeasInfoValues(Job job, XmlWriter xmlwriter, Dictionary<string, ArrayList> resultISO)
		{
			// The measurement count is the number of DeltaE result sets; a result dictionary
			// without the DeltaE key throws KeyNotFoundException here.
			xmlwriter.WriteAttributeString("NoOfMeasurements", resultISO["DeltaE"].Count.ToString());
			xmlwriter.WriteAttributeString("FirstMeasurementAt", MeasurementHandler.getDateTimeOfMeasurementNo(1));
			// The first timestamp is measurement number 1 and the last is number N, where N is the
			// measurement count for the job's ActiveSide, which GenerateJobReportXml sets before
			// each call.
			xmlwriter.WriteAttributeString("LastMeasurementAt", MeasurementHandler.getDateTimeOfMeasurementNo(MeasurementHandler.getNrOfMeasurements(job, (Job.Side)job.ActiveSide)));
			// A sheet number of zero or less means no OK sheet is set, and "---" is written
			// instead of the number.
			int sheetNo = job.okSheetNumber(job.ActiveSide);
			if (sheetNo > 0)
			{
				xmlwriter.WriteAttributeString("OKBogenNo", job.okSheetNumber(job.ActiveSide).ToString());
			}
			else
			{
				xmlwriter.WriteAttributeString("OKBogenNo", "---");
			}
		}
		
		/// <summary>
		/// Writes the PaperWhite element: tolerances for L, a and b, then for each channel a
		/// Summary of its in/out statuses and one Value per paper-white result set with mean, max
		/// and min.
		/// </summary>
		static void writePaperwhiteValues(XmlWriter xmlwriter, Dictionary<string, ArrayList> resultISO, Job.Side side)
		{
			xmlwriter.WriteStartElement("PaperWhite");
			
			// Tolerances come from the first PaperWhite result set only, so that list must not be
			// empty, and the cast requires a boxed double. Numbers are formatted with en-US
			// settings so the decimal separator is always a point.
			double paperTolerance = (double)ReportHelper.getValueByTypeName("L_Paper tolerance", (ArrayList)resultISO["PaperWhite"][0]);
			xmlwriter.WriteAttributeString("Tolerance_L", paperTolerance.ToString(new CultureInfo("en-US").NumberFormat));
			
			paperTolerance = (double)ReportHelper.getValueByTypeName("a_Paper tolerance", (ArrayList)resultISO["PaperWhite"][0]);
			xmlwriter.WriteAttributeString("Tolerance_a", paperTolerance.ToString(new CultureInfo("en-US").NumberFormat));
			
			paperTolerance = (double)ReportHelper.getValueByTypeName("b_Paper tolerance", (ArrayList)resultISO["PaperWhite"][0]);
			xmlwriter.WriteAttributeString("Tolerance_b", paperTolerance.ToString(new CultureInfo("en-US").NumberFormat));
			
			// Nine parallel lists, three per channel, are filled by ReportHelper from each result
			// set in order; the Values loop later reads all of them with one shared strip index.
			List<double> L_values = new List<double>();
			List<double> a_values = new List<double>();
			List<double> b_values = new List<double>();
			List<string> L_status = new List<string>();
			List<string> a_status = new List<string>();
			List<string> b_status = new List<string>();
			List<List<double>> L_StructureValues = new List<List<double>>();
			List<List<double>> a_StructureValues = new List<List<double>>();
			List<List<double>> b_StructureValues = new List<List<double>>();
			
			Dictionary<string, List<string>> labValues = new Dictionary<string, List<string>>();
			
			foreach (ArrayList resultSet in resultISO["PaperWhite"])
			{
				ReportHelper.fillValuesList(L_values, "DeltaE L_Paper", resultSet);
				ReportHelper.fillValuesList(a_values, "DeltaE a_Paper", resultSet);
				ReportHelper.fillValuesList(b_values, "DeltaE b_Paper", resultSet);
				ReportHelper.fillISOInOutList(L_status, "in/out L_Paper" ,resultSet);
				ReportHelper.fillISOInOutList(a_status, "in/out a_Paper", resultSet);
				ReportHelper.fillISOInOutList(b_status, "in/out b_Paper", resultSet);
				ReportHelper.fillISOMinMaxList(L_StructureValues, "Min/Max L_Paper", resultSet);
				ReportHelper.fillISOMinMaxList(a_StructureValues, "Min/Max a_Paper", resultSet);
				ReportHelper.fillISOMinMaxList(b_StructureValues, "Min/Max b_Paper", resultSet);
			}
			
			// The keys serve as the XML element names and as the switch labels below, so both
			// places must use the same strings.
			labValues.Add("Lab_L", L_status);
			labValues.Add("Lab_a", a_status);
			labValues.Add("Lab_b", b_status);
            
			foreach (KeyValuePair<string, List<string>> labPart in labValues)
			{
				xmlwriter.WriteStartElement(labPart.Key);
				xmlwriter.WriteStartElement("Summary");
				bool? intolerance;
				// The summary value and the tri-state result come from the status list; a NaN
				// value is written as "---", and a null result writes "---" for Status instead of
				// In or Out.
				double val = ReportHelper.getISOInToleranceCount(labPart.Value, out intolerance);
				if (!double.IsNaN(val))
				{
					xmlwriter.WriteAttributeString("Value", val.ToString(new CultureInfo("en-US").NumberFormat));
				}
				else
				{
					xmlwriter.WriteAttributeString("Value", "---");
				}
				if (intolerance == true)
				{
					xmlwriter.WriteAttributeString("Status", "In");
				}
				else if (intolerance == false)
				{
					xmlwriter.WriteAttributeString("Status", "Out");
				}
				else
				{
					xmlwriter.WriteAttributeString("Status", "---");
				}
				xmlwriter.WriteEndElement(); //Summary
		        
				xmlwriter.WriteStartElement("Values");
				// The loop bound is the L list's length for all three channels, so the a and b
				// value and min/max lists must hold at least as many entries. Each min/max entry
				// is a pair with min at [0] and max at [1]; a NaN mean writes "---" for all three
				// attributes.
				for (int i = 0; i < L_values.Count; i++)
				{
					xmlwriter.WriteStartElement("Value");
					switch (labPart.Key)
					{
						case "Lab_L":
							if (!double.IsNaN(L_values[i]))
							{
								xmlwriter.WriteAttributeString("Mean", L_values[i].ToString(new CultureInfo("en-US").NumberFormat));
								xmlwriter.WriteAttributeString("Max", L_StructureValues[i][1].ToString(new CultureInfo("en-US").NumberFormat));
								xmlwriter.WriteAttributeString("Min", L_StructureValues[i][0].ToString(new CultureInfo("en-US").NumberFormat));
							} else {
								xmlwriter.WriteAttributeString("Mean", "---");
								xmlwriter.WriteAttributeString("Max", "---");
								xmlwriter.WriteAttributeString("Min", "---");
							}
							break;
						case "Lab_a":
							if (!double.IsNaN(a_values[i]))
							{
								xmlwriter.WriteAttributeString("Mean", a_values[i].ToString(new CultureInfo("en-US").NumberFormat));
								xmlwriter.WriteAttributeString("Max", a_StructureValues[i][1].ToString(new CultureInfo("en-US").NumberFormat));
								xmlwriter.WriteAttributeString("Min", a_StructureValues[i][0].ToString(new CultureInfo("en-US").NumberFormat));
							} else {
								xmlwriter.WriteAttributeString("Mean", "---");
								xmlwriter.WriteAttributeString("Max", "---");
								xmlwriter.WriteAttributeString("Min", "---");
							}
							break;
						case "Lab_b":
							if (!double.IsNaN(b_values[i]))
							{
								xmlwriter.WriteAttributeString("Mean", b_values[i].ToString(new CultureInfo("en-US").NumberFormat));
								xmlwriter.WriteAttributeString("Max", b_StructureValues[i][1].ToString(new CultureInfo("en-US").NumberFormat));
								xmlwriter.WriteAttributeString("Min", b_StructureValues[i][0].ToString(new CultureInfo("en-US").NumberFormat));
							} else {
								xmlwriter.WriteAttributeString("Mean", "---");
								xmlwriter.WriteAttributeString("Max", "---");
								xmlwriter.WriteAttributeString("Min", "---");
							}
							break;
						default:
		            	
							break;
					}
					xmlwriter.WriteEndElement(); //Value
				}
				xmlwriter.WriteEndElement(); //ValueList
		        
				xmlwriter.WriteEndElement(); //PaperWhite-Lab_L/a/b
			}
			xmlwriter.WriteEndElement(); //PaperWhite
		}
		
		/// <summary>
		/// Maps the four process-ink identifiers to the single-letter suffix used in result type
		/// names; for example Zalterix.CYN gives C, which builds "DeltaETolerance C". Any other
		/// identifier yields an empty string.
		/// </summary>
		static string getShortyOfIdentifier(string inkIdentifier)
		{
			switch(inkIdentifier)
			{
				case "Zalterix.BLK":
					return "K";
				case "Zalterix.CYN":
					return "C";
				case "Zalterix.MAG":
					return "M";
				case "Zalterix.YLW":
					return "Y";
				default:
					return "";
			}
		}
		
		/// <summary>
		/// Writes one InkUnit element per process ink for the ISO report. It first gathers
		/// per-strip delta E values, statuses and min/max pairs, then the tonal values for each dot
		/// percentage, and only then writes XML, so all lists are complete before output starts.
		/// </summary>
		static void writeISOInkUnitValues(XmlWriter xmlwriter, Dictionary<string, ArrayList> resultISO, Job.Side side)
		{
			// The fixed order cyan, magenta, yellow, black ties list index 0 to 3 to the C, M, Y
			// and K result names below, and position i also gives the press unit number i+1 used
			// for the target dot gain.
			List<string> inkIdentifiers = new List<string>();
			inkIdentifiers.Add("Zalterix.CYN");
			inkIdentifiers.Add("Zalterix.MAG");
			inkIdentifiers.Add("Zalterix.YLW");
			inkIdentifiers.Add("Zalterix.BLK");
			
			List<List<double>> dEValues = new List<List<double>>();
			dEValues.Add(new List<double>());
			dEValues.Add(new List<double>());
			dEValues.Add(new List<double>());
			dEValues.Add(new List<double>());

			List<List<string>> dEstatus = new List<List<string>>();
			dEstatus.Add(new List<string>());
			dEstatus.Add(new List<string>());
			dEstatus.Add(new List<string>());
			dEstatus.Add(new List<string>());
			
			List<List<List<double>>> dEStructureValues = new List<List<List<double>>>();
			dEStructureValues.Add(new List<List<double>>());
			dEStructureValues.Add(new List<List<double>>());
			dEStructureValues.Add(new List<List<double>>());
			dEStructureValues.Add(new List<List<double>>());
			
			// The enumerator walks the DeltaE result sets in step with the counted loop; each set
			// feeds all four inks.
			IEnumerator enumerator = resultISO["DeltaE"].GetEnumerator();
			
			// The DeltaE count also bounds the tonal-value loop below, so the tonal lists line up
			// strip for strip with the delta E lists.
			int stripsNoWithoutControl = resultISO["DeltaE"].Count;
          
			for (int i = 0; i < Math.Max(0, resultISO["DeltaE"].Count); i++)
			{
				// iterate over values
				bool hasNext = enumerator.MoveNext();
				if (hasNext)
				{
					object current = enumerator.Current;
					ReportHelper.fillValuesList(dEValues[0], "DeltaE C", (ArrayList)current);
					ReportHelper.fillValuesList(dEValues[1], "DeltaE M", (ArrayList)current);
					ReportHelper.fillValuesList(dEValues[2], "DeltaE Y", (ArrayList)current);
					ReportHelper.fillValuesList(dEValues[3], "DeltaE K", (ArrayList)current);
					ReportHelper.fillISOInOutList(dEstatus[0], "in/out C" ,(ArrayList)current);
					ReportHelper.fillISOInOutList(dEstatus[1], "in/out M", (ArrayList)current);
					ReportHelper.fillISOInOutList(dEstatus[2], "in/out Y", (ArrayList)current);
					ReportHelper.fillISOInOutList(dEstatus[3], "in/out K", (ArrayList)current);
					ReportHelper.fillISOMinMaxList(dEStructureValues[0], "Min/Max C", (ArrayList)current);
					ReportHelper.fillISOMinMaxList(dEStructureValues[1], "Min/Max M", (ArrayList)current);
					ReportHelper.fillISOMinMaxList(dEStructureValues[2], "Min/Max Y", (ArrayList)current);
					ReportHelper.fillISOMinMaxList(dEStructureValues[3], "Min/Max K", (ArrayList)current);
				}
				else
				{
					// no default value support in current zalterix object model
					dEValues[0].Add(double.NaN);
					dEValues[1].Add(double.NaN);
					dEValues[2].Add(double.NaN);
					dEValues[3].Add(double.NaN);
					dEStructureValues[0].Add(null);
					dEStructureValues[1].Add(null);
					dEStructureValues[2].Add(null);
					dEStructureValues[3].Add(null);
				}
			}
			
			// Each dictionary maps a dot percentage to four ink lists in the same C, M, Y, K
			// order; Dictionary.Add throws ArgumentException if getDotPercentagesOfSide returns a
			// percentage twice.
			Dictionary<int, List<List<double>>> percentageValues = new Dictionary<int, List<List<double>>>();
			Dictionary<int, List<List<string>>> percentageStatus = new Dictionary<int, List<List<string>>>();
			Dictionary<int, List<List<List<double>>>> percentageStructure = new Dictionary<int, List<List<List<double>>>>();
			
			foreach (int dotpercentage in ReportHelper.getDotPercentagesOfSide())
			{
				percentageValues.Add(dotpercentage, new List<List<double>>());
				percentageStatus.Add(dotpercentage, new List<List<string>>());
				percentageStructure.Add(dotpercentage, new List<List<List<double>>>());
			
				for (int i = 0; i < 4; i++) // inks
				{
					percentageValues[dotpercentage].Add(new List<double>());
					percentageStatus[dotpercentage].Add(new List<string>());
					percentageStructure[dotpercentage].Add(new List<List<double>>());
				}
			}
			
			// getDotPercentagesOfSide is called again and must return the same percentages as in
			// the loop above; otherwise the dictionary lookups throw KeyNotFoundException.
			foreach (int dotpercentage in ReportHelper.getDotPercentagesOfSide())
			{
				// A fresh enumerator for each dot percentage restarts the walk over TonalValues at
				// the first result set.
				enumerator = resultISO["TonalValues"].GetEnumerator();
				// This loop runs as many times as there are DeltaE sets; if TonalValues holds
				// fewer sets, MoveNext returns false, and NaN, "---" and null placeholders keep
				// the lists the same length as the DeltaE lists.
				for (int i = 0; i < stripsNoWithoutControl; i++)
				{
					// iterate over values
					bool hasNext = enumerator.MoveNext();
					if (hasNext)
					{
						object current = enumerator.Current;
						
						ReportHelper.fillISOPercentagesList(percentageValues[dotpercentage][0], "Percentages C", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOPercentagesList(percentageValues[dotpercentage][1], "Percentages M", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOPercentagesList(percentageValues[dotpercentage][2], "Percentages Y", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOPercentagesList(percentageValues[dotpercentage][3], "Percentages K", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOInOutList(percentageStatus[dotpercentage][0], "in/out C" , "C", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOInOutList(percentageStatus[dotpercentage][1], "in/out M" , "M", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOInOutList(percentageStatus[dotpercentage][2], "in/out Y" , "Y", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOInOutList(percentageStatus[dotpercentage][3], "in/out K" , "K", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOMinMaxList(percentageStructure[dotpercentage][0], "Min/Max C", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOMinMaxList(percentageStructure[dotpercentage][1], "Min/Max M", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOMinMaxList(percentageStructure[dotpercentage][2], "Min/Max Y", dotpercentage, (ArrayList)current);
						ReportHelper.fillISOMinMaxList(percentageStructure[dotpercentage][3], "Min/Max K", dotpercentage, (ArrayList)current);
					}
					else
					{
						// no default value support in current zalterix object model
						percentageValues[dotpercentage][0].Add(double.NaN);
						percentageValues[dotpercentage][1].Add(double.NaN);
						percentageValues[dotpercentage][2].Add(double.NaN);
						percentageValues[dotpercentage][3].Add(double.NaN);
						percentageStatus[dotpercentage][0].Add("---");
						percentageStatus[dotpercentage][1].Add("---");
						percentageStatus[dotpercentage][2].Add("---");
						percentageStatus[dotpercentage][3].Add("---");
						percentageStructure[dotpercentage][0].Add(null);
						percentageStructure[dotpercentage][1].Add(null);
						percentageStructure[dotpercentage][2].Add(null);
						percentageStructure[dotpercentage][3].Add(null);
					}
					
					// For an OK-sheet job, each strip's just-appended tonal value is replaced by
					// its difference from the nominal dot gain, so the values written later are
					// differences; for the same reason TargetDotGain is written as OK-Sheet below.
					if (JobHandler.LoadedJob.okSheetNumber(side) > 0)
					{
						for(int j = 0; j < inkIdentifiers.Count; j++)
						{
							// Reference percentages and nominal dot gains are read from the first
							// TonalValues set for every strip and ink; the structure list names
							// each element, and the same index selects that element in elements.
							List<object> resultAndStructure = ReportHelper.getResultAndStructure((ArrayList)resultISO["TonalValues"][0]);
							List<string> structure = (List<string>)resultAndStructure[0];
							ArrayList elements = (ArrayList)resultAndStructure[1];
							
							// innerindex is the position of this dot percentage in the ink's
							// reference list; if the percentage is absent, IndexOf returns -1 and
							// reading nominalDotgains with it throws ArgumentOutOfRangeException.
							int index = structure.IndexOf("ReferencePercentages " + getShortyOfIdentifier(inkIdentifiers[j]));
							List<int> referencePercentages = (List<int>)elements[index];
							int innerindex = referencePercentages.IndexOf(dotpercentage);
							
							index = structure.IndexOf("NominalDotgains " + getShortyOfIdentifier(inkIdentifiers[j]));
							List<double> nominalDotgains = (List<double>)elements[index];
							
							// Example: a measured value of 14.0 with a nominal dot gain of 12.5 at
							// this percentage leaves 1.5 in the list for ink j, strip i.
							percentageValues[dotpercentage][j][i] = percentageValues[dotpercentage][j][i] - nominalDotgains[innerindex];
						}
					}
				}
			}
			
			// Output phase: for each ink, one InkUnit element with a dE block followed by one TZ
			// block per dot percentage.
			for (int i = 0; i < inkIdentifiers.Count; i++)
			{
				xmlwriter.WriteStartElement("InkUnit");
				xmlwriter.WriteAttributeString("InkIdentifier", inkIdentifiers[i]);
				xmlwriter.WriteAttributeString("InkName", InkHandler.loadInkByIdentifier(inkIdentifiers[i]).Name);
				
				xmlwriter.WriteStartElement("dE");
				// The delta E tolerance for the ink is read from the first DeltaE set under the
				// name built from the ink's letter, for example "DeltaETolerance M" for magenta.
				double dETolerance = (double)ReportHelper.getValueByTypeName("DeltaETolerance " + getShortyOfIdentifier(inkIdentifiers[i]), (ArrayList)resultISO["DeltaE"][0]);
				xmlwriter.WriteAttributeString("Tolerance", dETolerance.ToString(new CultureInfo("en-US").NumberFormat));
				xmlwriter.WriteStartElement("Summary");
				bool? intolerance;
				double val = ReportHelper.getISOInToleranceCount(dEstatus[i], out intolerance);
				if (!double.IsNaN(val))
				{
					xmlwriter.WriteAttributeString("Value", val.ToString(new CultureInfo("en-US").NumberFormat));
				}
				else
				{
					xmlwriter.WriteAttributeString("Value", "---");
				}
				if (intolerance == true)
				{
					xmlwriter.WriteAttributeString("Status", "In");
				}
				else if (intolerance == false)
				{
					xmlwriter.WriteAttributeString("Status", "Out");
				}
				else
				{
					xmlwriter.WriteAttributeString("Status", "---");
				}
				xmlwriter.WriteEndElement(); // Summary
		        
				xmlwriter.WriteStartElement("Values");
				// One Value per strip; a null min/max entry writes "---" for Min and Max, and any
				// status other than "in" is reported as Out.
				for (int strip = 0; strip < dEValues[i].Count; strip++)
				{
					xmlwriter.WriteStartElement("Value");
					if (dEValues[i] != null)
					{
						xmlwriter.WriteAttributeString("Mean", dEValues[i][strip].ToString(new CultureInfo("en-US").NumberFormat));
					} else {
						xmlwriter.WriteAttributeString("Mean", "---");
					}
					if (dEStructureValues[i][strip] != null)
					{
						xmlwriter.WriteAttributeString("Min", dEStructureValues[i][strip][0].ToString(new CultureInfo("en-US").NumberFormat));
					} else {
						xmlwriter.WriteAttributeString("Min", "---");
					}
					if (dEStructureValues[i][strip] != null)
					{
						xmlwriter.WriteAttributeString("Max", dEStructureValues[i][strip][1].ToString(new CultureInfo("en-US").NumberFormat));
					} else {
						xmlwriter.WriteAttributeString("Max", "---");
					}
					
					if (dEstatus[i][strip] == "in")
					{
						xmlwriter.WriteAttributeString("Status", "In");
					}
					else
					{
						xmlwriter.WriteAttributeString("Status", "Out");
					}
					xmlwriter.WriteEndElement(); //Value
				}
				xmlwriter.WriteEndElement(); //ValueList
				xmlwriter.WriteEndElement(); //dE
				
				// Dot gain tolerances for the ink come as one list from the first TonalValues set;
				// entries are taken in the order getDotPercentagesOfSide returns the percentages,
				// tracked by index.
				List<double> percentageTolerances = (List<double>)ReportHelper.getValueByTypeName("ToleranceDotgains " + getShortyOfIdentifier(inkIdentifiers[i]), (ArrayList)resultISO["TonalValues"][0]);
				
				int index = 0;
				foreach (int dotpercentage in ReportHelper.getDotPercentagesOfSide())
				{
					xmlwriter.WriteStartElement("TZ");
					xmlwriter.WriteAttributeString("DotPercentage", dotpercentage.ToString(new CultureInfo("en-US").NumberFormat));
					
					// The target dot gain is looked up by press unit number i+1, so cyan uses unit
					// 1 and black uses unit 4.
					double targetDotgain = PressUnitDataHandler.getTargetDotGain(i+1, dotpercentage);
					
					// Check, ob der Auftrag als OKBogen angelegt ist. Dann keine zielwerte verwenden
					if (JobHandler.LoadedJob.okSheetNumber(side) > 0)
					{
						targetDotgain = 0;
						// For an OK-sheet job the tonal values were already turned into
						// differences above, so no target value is written and the attribute reads
						// OK-Sheet.
						xmlwriter.WriteAttributeString("TargetDotGain", "OK-Sheet");
					} else {
						xmlwriter.WriteAttributeString("TargetDotGain", targetDotgain.ToString(new CultureInfo("en-US").NumberFormat));
					}
					xmlwriter.WriteAttributeString("Tolerance", percentageTolerances[index++].ToString(new CultureInfo("en-US").NumberFormat));
					
					intolerance = null;
					// The summary value is written without a NaN check, so an undefined value
					// appears as the text NaN in en-US formatting.
					val = ReportHelper.getISOInToleranceCount(percentageStatus[dotpercentage][i], out intolerance);
					
					xmlwriter.WriteStartElement("Summary");
					xmlwriter.WriteAttributeString("Value", val.ToString(new CultureInfo("en-US").NumberFormat));
					if (intolerance == true)
					{
						xmlwriter.WriteAttributeString("Status", "In");
					}
					else if (intolerance == false)
					{
						xmlwriter.WriteAttributeString("Status", "Out");
					}
					else
					{
						xmlwriter.WriteAttributeString("Status", "---");
					}
					xmlwriter.WriteEndElement(); // Summary
			        
					xmlwriter.WriteStartElement("Values");
					// The strip count is taken from the cyan list for every ink, which relies on
					// all four ink lists having the same length.
					for (int strip = 0; strip < percentageValues[dotpercentage][0].Count; strip++)
					{
						xmlwriter.WriteStartElement("Value");
						if (!double.IsNaN(percentageValues[dotpercentage][i][strip]))
						{
							xmlwriter.WriteAttributeString("Mean", percentageValues[dotpercentage][i][strip].ToString(new CultureInfo("en-US").NumberFormat));
							xmlwriter.WriteAttributeString("Min", percentageStructure[dotpercentage][i][strip][0].ToString(new CultureInfo("en-US").NumberFormat));
							xmlwriter.WriteAttributeString("Max", percentageStructure[dotpercentage][i][strip][1].ToString(new CultureInfo("en-US").NumberFormat));
						} else {
							xmlwriter.WriteAttributeString("Mean", "---");
							xmlwriter.WriteAttributeString("Min", "---");
							xmlwriter.WriteAttributeString("Max", "---");
						}
						
						if (percentageStatus[dotpercentage][i][strip] == "in")
						{
							xmlwriter.WriteAttributeString("Status", "In");
						}
						else
						{
							xmlwriter.WriteAttributeString("Status", "Out");
						}
						
						xmlwriter.WriteEndElement(); //Value
					}
					xmlwriter.WriteEndElement(); //ValueList
		        
					xmlwriter.WriteEndElement(); //TZ
				}
		        
				xmlwriter.WriteEndElement(); //InkUnit
			}
		}

        /// <summary>
        /// Writes the non-ISO InkUnit elements for one side: for each press unit in the
        /// SolidDensity structure, a Density block, one TZ block per dot percentage, a DeltaE
        /// block, an optional SlurDouble block and a Contrast block. Values are first gathered into
        /// lists indexed by the unit's position in inkUnits, then written in a second pass over the
        /// same dictionary.
        /// </summary>
        static void writeInkUnitValues(XmlWriter xmlwriter, Dictionary<string, ArrayList> result, Job.Side side)
		{
            // The structure list names the elements of the first SolidDensity set; an IndexOf
            // lookup on a name gives the position of the matching object in elements.
            List<object> resultAndStructure = ReportHelper.getResultAndStructure((ArrayList)result["SolidDensity"][0]);
            List<string> structure = (List<string>)resultAndStructure[0];
            ArrayList elements = (ArrayList)resultAndStructure[1];
            
            // Farben zu den Units ermitteln
            int unitsIndex = structure.IndexOf("Units and strip numbers");
            // Maps each unit key to a number that is passed to every ReportHelper fill call as
            // inkUnit.Value; the key selects the unit's ink through PressUnitDataHandler.
            Dictionary<int, int> inkUnits = (Dictionary<int, int>)elements[unitsIndex];
            List<string> inkIdentifiers = new List<string>();

            // inkIdentifiers is built in the enumeration order of inkUnits, and every later loop
            // over the same unmodified dictionary uses a running index, so position n in each list
            // belongs to the same unit.
            foreach (KeyValuePair<int, int> inkUnit in inkUnits)
            {
                inkIdentifiers.Add(InkHandler.loadInk(PressUnitDataHandler.getInkIDOfUnit(inkUnit.Key)).Identifier);
            }
            
			List<List<double>> ltvalues = new List<List<double>>();
			List<List<double>> ltcontrol = new List<List<double>>();
			List<List<string>> ltstatus = new List<List<string>>();
			List<List<List<double>>> ltstructure = new List<List<List<double>>>();
			List<List<List<double>>> ltstructureCTRL = new List<List<List<double>>>();
		    
			List<List<double>> dEValues = new List<List<double>>();
			List<List<string>> dEstatus = new List<List<string>>();
			List<List<List<double>>> dEStructureValues = new List<List<List<double>>>();
			
			List<List<double>> sdValues = new List<List<double>>();
			List<List<List<double>>> sdMinMax = new List<List<List<double>>>();
			List<List<double>> contrastValues = new List<List<double>>();
			List<List<List<double>>> contrastMinMax = new List<List<List<double>>>();
		    
			int index = 0;
			foreach (KeyValuePair<int, int> inkUnit in inkUnits)
            {
				ltvalues.Add(new List<double>());
				ltcontrol.Add(new List<double>());
				ltstatus.Add(new List<string>());
				ltstructure.Add(new List<List<double>>());
				ltstructureCTRL.Add(new List<List<double>>());
				
				dEValues.Add(new List<double>());
				dEstatus.Add(new List<string>());
				dEStructureValues.Add(new List<List<double>>());
				
				sdValues.Add(new List<double>());
				sdMinMax.Add(new List<List<double>>());
				contrastValues.Add(new List<double>());
				contrastMinMax.Add(new List<List<double>>());
				
				// Four enumerators advance together, so strip i reads the i-th set of each result
				// kind. Only the SolidDensity MoveNext result is checked, so DeltaE, SlurDouble
				// and Contrast need at least as many sets; reading Current past the end of an
				// ArrayList throws InvalidOperationException.
				IEnumerator enumeratorSD = result["SolidDensity"].GetEnumerator();
				IEnumerator enumeratorDE = result["DeltaE"].GetEnumerator();
				IEnumerator enumeratorSlurDouble = result["SlurDouble"].GetEnumerator();
				IEnumerator enumeratorContrast = result["Contrast"].GetEnumerator();
				
				for (int i = 0; i < result["SolidDensity"].Count; i++)
				{
					// iterate over values
					bool hasNext = enumeratorSD.MoveNext();
					enumeratorDE.MoveNext();
					enumeratorSlurDouble.MoveNext();
					enumeratorContrast.MoveNext();
					if (hasNext)
					{
						object current = enumeratorSD.Current;
						// ltvalues gets the DeltaDPercentage values and ltcontrol the DeltaD
						// values; the output writes the first for OK-sheet jobs and, otherwise,
						// the second added to the target density.
						ReportHelper.fillValuesList(ltvalues[index], inkUnit.Value, "DeltaDPercentage StripNumber n", (ArrayList)current);
						ReportHelper.fillValuesList(ltcontrol[index], inkUnit.Value, "DeltaD StripNumber n", (ArrayList)current);
						ReportHelper.fillInOutList(ltstatus[index], inkUnit.Value, "in/out StripNumber n", (ArrayList)current);
						ReportHelper.fillMinMaxList(ltstructure[index], inkUnit.Value, "Min/Max StripNumber n", (ArrayList)current);
						ReportHelper.fillMinMaxList(ltstructureCTRL[index], inkUnit.Value, "Min/Max Percentages StripNumber n", (ArrayList)current);
						
						current = enumeratorDE.Current;
						ReportHelper.fillValuesList(dEValues[index], inkUnit.Value, "DeltaE StripNumber n", (ArrayList)current);
						ReportHelper.fillInOutList(dEstatus[index], inkUnit.Value, "in/out StripNumber n" ,(ArrayList)current);
						ReportHelper.fillMinMaxList(dEStructureValues[index], inkUnit.Value, "Min/Max StripNumber n", (ArrayList)current);
						
						current = enumeratorSlurDouble.Current;
						ReportHelper.fillValuesList(sdValues[index], inkUnit.Value, "SD StripNumber n", (ArrayList)current);
						ReportHelper.fillMinMaxList(sdMinMax[index], inkUnit.Value, "Min/Max StripNumber n", (ArrayList)current);
						
						current = enumeratorContrast.Current;
						ReportHelper.fillValuesList(contrastValues[index], inkUnit.Value, "Contrast StripNumber n", (ArrayList)current);
						ReportHelper.fillMinMaxList(contrastMinMax[index], inkUnit.Value, "Min/Max StripNumber n", (ArrayList)current);
					}
					else
					{
						// no default value support in current zalterix object model
						ltvalues[index].Add(double.NaN);
						ltcontrol[index].Add(double.NaN);
						ltstatus[index].Add("---");
						ltstructure[index].Add(null);
						ltstructureCTRL.Add(null);
						dEValues[index].Add(double.NaN);
						dEstatus[index].Add("---");
						dEStructureValues[index].Add(null);
						sdValues[index].Add(double.NaN);
						sdMinMax[index].Add(null);
						contrastValues[index].Add(double.NaN);
						contrastMinMax[index].Add(null);
					}
				}
				index++;
            }
			
			// Dot gain lists per dot percentage and per unit, filled with the same running index
			// as the lists above.
			Dictionary<int, List<List<double>>> dotGainValues = new Dictionary<int, List<List<double>>>();
			Dictionary<int, List<List<string>>> dotGainStatus = new Dictionary<int, List<List<string>>>();
			Dictionary<int, List<List<List<double>>>> dotGainStructureValues = new Dictionary<int, List<List<List<double>>>>();
			
			foreach (int dotpercentage in ReportHelper.getDotPercentagesOfSide())
			{
				dotGainValues.Add(dotpercentage, new List<List<double>>());
				dotGainStatus.Add(dotpercentage, new List<List<string>>());
				dotGainStructureValues.Add(dotpercentage, new List<List<List<double>>>());
				
				index = 0;
				foreach (KeyValuePair<int, int> inkUnit in inkUnits)
	            {
					dotGainValues[dotpercentage].Add(new List<double>());
					dotGainStatus[dotpercentage].Add(new List<string>());
					dotGainStructureValues[dotpercentage].Add(new List<List<double>>());
					
					// Restarted for each unit, so every unit reads all TonalValues sets from the
					// first one.
					IEnumerator enumerator = result["TonalValues"].GetEnumerator();
					
					for (int i = 0; i < result["TonalValues"].Count; i++)
					{
						// iterate over values
						bool hasNext = enumerator.MoveNext();
						if (hasNext)
						{
							object current = enumerator.Current;
							ReportHelper.fillPercentagesList(dotpercentage, dotGainValues[dotpercentage][index], inkUnit.Value, "DeltaPercentages StripNumber n", (ArrayList)current);
							ReportHelper.fillInOutList(dotpercentage, dotGainStatus[dotpercentage][index], inkUnit.Value, "in/out StripNumber n", (ArrayList)current);
							ReportHelper.fillMinMaxList(dotGainStructureValues[dotpercentage][index], inkUnit.Value, "Min/Max StripNumber n", dotpercentage, (ArrayList)current);		                
						}
						else
						{
							// no default value support in current zalterix object model
							dotGainValues[dotpercentage][index].Add(double.NaN);
							dotGainStatus[dotpercentage][index].Add("---");
							dotGainStructureValues[dotpercentage].Add(null);
						}
					}
					index++;
	            }
			}
            index = 0;
            foreach (KeyValuePair<int, int> kvp in inkUnits)
            {
                xmlwriter.WriteStartElement("InkUnit");
                xmlwriter.WriteAttributeString("InkIdentifier", inkIdentifiers[index]);
                xmlwriter.WriteAttributeString("InkName", InkHandler.loadInkByIdentifier(inkIdentifiers[index]).Name);

                xmlwriter.WriteStartElement("Density");
                // The tolerance is located by offset: the name's index plus (structure.Count - 1)
                // times the unit position. Example: with 6 names and the tolerance name at index
                // 2, the unit at position 1 reads elements[7].
                int match = structure.IndexOf("TolerancePercentage StripNumber n") + (structure.Count - 1) * index;
                // The value is cast through double to decimal and rounded to two places;
                // decimal.Round without a mode rounds halves to even, so 0.125 becomes 0.12.
                decimal val = decimal.Round((decimal)(double)elements[match], 2);
                xmlwriter.WriteAttributeString("Tolerance", val.ToString(new CultureInfo("en-US").NumberFormat));
                xmlwriter.WriteStartElement("Summary");
                bool? tolerance = null;
                double inTolerance = 0;
                double inWarn = 0;
                
                // getInToleranceCount splits the strip statuses into an in-tolerance count and a
                // warning count; Value_overall is their sum.
                ReportHelper.getInToleranceCount(ltstatus[index], out tolerance, out inTolerance, out inWarn);
                
                xmlwriter.WriteAttributeString("Value_overall", (inTolerance + inWarn).ToString(new CultureInfo("en-US").NumberFormat));
                xmlwriter.WriteAttributeString("Value_in", inTolerance.ToString(new CultureInfo("en-US").NumberFormat));
                xmlwriter.WriteAttributeString("Value_warn", inWarn.ToString(new CultureInfo("en-US").NumberFormat));
                xmlwriter.WriteEndElement(); //Summary
                
                xmlwriter.WriteStartElement("Values");
                for (int i = 0; i < result["SolidDensity"].Count; i++)
                {
                    xmlwriter.WriteStartElement("Value");
                    
                    // Target density for the unit's ink; for non-OK-sheet jobs, means and limits
                    // are written as this target plus the stored delta.
                    double refDensity = PressUnitDataHandler.getTargetDensity(inkIdentifiers[index], 0);
                    
                    if(ltcontrol[index] != null)
                    {
						// Check, ob der Auftrag als OKBogen angelegt ist. Dann keinen zielwert verwenden
						if (JobHandler.LoadedJob.okSheetNumber(side) > 0)
						{
	                    	xmlwriter.WriteAttributeString("Mean", ltvalues[index][i].ToString(new CultureInfo("en-US").NumberFormat));
						} else {
                    		// Example: a target density of 1.45 and a delta of -0.05 give a Mean
                    		// of 1.4.
                    		xmlwriter.WriteAttributeString("Mean", (refDensity + ltcontrol[index][i]).ToString(new CultureInfo("en-US").NumberFormat));
						}
					} else {
                    		xmlwriter.WriteAttributeString("Mean", "---");
					}
                    
                    
                    // For OK-sheet jobs, Min and Max come from the percentage min/max pairs;
                    // otherwise they come from the density min/max pairs offset by the target. A
                    // null percentage pair writes "---".
                    if (ltstructure[index] != null && ltstructureCTRL[index][i] != null)
                    {
						// Check, ob der Auftrag als OKBogen angelegt ist. Dann keinen zielwert verwenden
						if (JobHandler.LoadedJob.okSheetNumber(side) > 0)
						{
	                    	xmlwriter.WriteAttributeString("Min", ltstructureCTRL[index][i][0].ToString(new CultureInfo("en-US").NumberFormat));
						} else {
                    		xmlwriter.WriteAttributeString("Min", (refDensity + ltstructure[index][i][0]).ToString(new CultureInfo("en-US").NumberFormat));
						}
                    } else {
                    	xmlwriter.WriteAttributeString("Min", "---");
					}
						
                    if (ltstructure[index] != null && ltstructureCTRL[index][i] != null)
                    {
						// Check, ob der Auftrag als OKBogen angelegt ist. Dann keinen zielwert verwenden
						if (JobHandler.LoadedJob.okSheetNumber(side) > 0)
						{
	                    	xmlwriter.WriteAttributeString("Max", ltstructureCTRL[index][i][1].ToString(new CultureInfo("en-US").NumberFormat));
						} else {
                    		xmlwriter.WriteAttributeString("Max", (refDensity + ltstructure[index][i][1]).ToString(new CultureInfo("en-US").NumberFormat));
						}
                    } else {
                    	xmlwriter.WriteAttributeString("Max", "---");
					}
						
                    xmlwriter.WriteEndElement(); //Value
                }
                xmlwriter.WriteEndElement(); //ValueList
                
                xmlwriter.WriteEndElement(); //Density
                
                // Dot gain tolerances are read from the structure of the first TonalValues set,
                // using the same per-unit offset scheme as the density tolerance.
                resultAndStructure = ReportHelper.getResultAndStructure((ArrayList)result["TonalValues"][0]);
                List<string> tonalStructure = (List<string>)resultAndStructure[0];
                ArrayList tonalElements = (ArrayList)resultAndStructure[1];
                
                List<int> percentages = ReportHelper.getDotPercentagesOfSide();
                foreach (int dotpercentage in percentages)
                {
					xmlwriter.WriteStartElement("TZ");
					
					// The unit number passed here is the unit key of the dictionary.
					double targetDotgain = PressUnitDataHandler.getTargetDotGain(kvp.Key, dotpercentage);
					xmlwriter.WriteAttributeString("DotPercentage", dotpercentage.ToString(new CultureInfo("en-US").NumberFormat));
					
					// Check, ob der Auftrag als OKBogen angelegt ist. Dann keinen zielwert verwenden
					if (JobHandler.LoadedJob.okSheetNumber(side) > 0)
					{
						targetDotgain = 0;
						xmlwriter.WriteAttributeString("TargetDotGain", "OK-Sheet");
					} else {
						xmlwriter.WriteAttributeString("TargetDotGain", targetDotgain.ToString(new CultureInfo("en-US").NumberFormat));
					}
					
					match = tonalStructure.IndexOf("TargetDotGainTolerances StripNumber n") + (tonalStructure.Count - 1) * index;
					// The element at the computed position is a dictionary from dot percentage to
					// tolerance; a percentage missing from it throws KeyNotFoundException.
					val = decimal.Round((decimal)((Dictionary<int, double>)tonalElements[match])[dotpercentage], 2);
					xmlwriter.WriteAttributeString("Tolerance", val.ToString(new CultureInfo("en-US").NumberFormat));
					
					xmlwriter.WriteStartElement("Summary");
					tolerance = null;
					inTolerance = 0;
					inWarn = 0;
					
					ReportHelper.getInToleranceCount(dotGainStatus[dotpercentage][index], out tolerance, out inTolerance, out inWarn);
					xmlwriter.WriteAttributeString("Value_overall", (inTolerance + inWarn).ToString(new CultureInfo("en-US").NumberFormat));
					xmlwriter.WriteAttributeString("Value_in", inTolerance.ToString(new CultureInfo("en-US").NumberFormat));
					xmlwriter.WriteAttributeString("Value_warn", inWarn.ToString(new CultureInfo("en-US").NumberFormat));
					xmlwriter.WriteEndElement(); //Summary
			        
					xmlwriter.WriteStartElement("Values");
					for (int strip = 0; strip < dotGainValues[dotpercentage][index].Count; strip++)
					{
						xmlwriter.WriteStartElement("Value");
						if(dotGainValues[dotpercentage][index] != null)
						{
							// Mean is the target dot gain plus the stored delta, for example 14 +
							// 1.2 = 15.2; for OK-sheet jobs the target was set to 0, so the raw
							// delta is written.
							xmlwriter.WriteAttributeString("Mean", (targetDotgain + dotGainValues[dotpercentage][index][strip]).ToString(new CultureInfo("en-US").NumberFormat));
						} else {
							xmlwriter.WriteAttributeString("Mean", "---");
						}
						if (dotGainStructureValues[dotpercentage][index] != null && dotGainStructureValues[dotpercentage][index][strip] != null)
						{
							// Max is written before Min here, unlike in the density values.
							xmlwriter.WriteAttributeString("Max", dotGainStructureValues[dotpercentage][index][strip][1].ToString(new CultureInfo("en-US").NumberFormat));
						} else {
							xmlwriter.WriteAttributeString("Max", "---");
						}
						if (dotGainStructureValues[dotpercentage][index] != null && dotGainStructureValues[dotpercentage][index][strip] != null)
						{
							xmlwriter.WriteAttributeString("Min", dotGainStructureValues[dotpercentage][index][strip][0].ToString(new CultureInfo("en-US").NumberFormat));
						} else {
							xmlwriter.WriteAttributeString("Min", "---");
						}
		                
						xmlwriter.WriteEndElement(); //Value
					}
					xmlwriter.WriteEndElement(); //ValueList
		        
					xmlwriter.WriteEndElement(); //TZ
                }
                
                xmlwriter.WriteStartElement("DeltaE");
                
                resultAndStructure = ReportHelper.getResultAndStructure((ArrayList)result["DeltaE"][0]);
                List<string> deltaEStructure = (List<string>)resultAndStructure[0];
                ArrayList deltaEElements = (ArrayList)resultAndStructure[1];
                
                // The delta E tolerance uses the same name-index-plus-offset lookup, here in the
                // structure of the first DeltaE set.
                match = deltaEStructure.IndexOf("Tolerance StripNumber n") + (deltaEStructure.Count - 1) * index;
                val = decimal.Round((decimal)(double)deltaEElements[match], 2);
                xmlwriter.WriteAttributeString("Tolerance", val.ToString(new CultureInfo("en-US").NumberFormat));
                xmlwriter.WriteStartElement("Summary");
                tolerance = null;
                inTolerance = 0;
                inWarn = 0;
                
                ReportHelper.getInToleranceCount(dEstatus[index], out tolerance, out inTolerance, out inWarn);
                xmlwriter.WriteAttributeString("Value_overall", (inTolerance + inWarn).ToString(new CultureInfo("en-US").NumberFormat));
                xmlwriter.WriteAttributeString("Value_in", inTolerance.ToString(new CultureInfo("en-US").NumberFormat));
                xmlwriter.WriteAttributeString("Value_warn", inWarn.ToString(new CultureInfo("en-US").NumberFormat));
                xmlwriter.WriteEndElement(); //Summary
                
                xmlwriter.WriteStartElement("Values");
                for (int i = 0; i < result["DeltaE"].Count; i++)
                {
                    xmlwriter.WriteStartElement("Value");
                    if (dEValues[index] != null)
                    {
	                    xmlwriter.WriteAttributeString("Mean", dEValues[index][i].ToString(new CultureInfo("en-US").NumberFormat));
                    } else {
	                    xmlwriter.WriteAttributeString("Mean", "---");
					}
                    if (dEStructureValues[index] != null)
                    {
	                    xmlwriter.WriteAttributeString("Min", dEStructureValues[index][i][0].ToString(new CultureInfo("en-US").NumberFormat));
					} else {
	                    xmlwriter.WriteAttributeString("Min", "---");
                    }
                    if (dEStructureValues[index] != null)
                    {
	                    xmlwriter.WriteAttributeString("Max", dEStructureValues[index][i][1].ToString(new CultureInfo("en-US").NumberFormat));
					} else {
	                    xmlwriter.WriteAttributeString("Max", "---");
                    }
                    xmlwriter.WriteEndElement(); //Value
                }
                xmlwriter.WriteEndElement(); //ValueList
                xmlwriter.WriteEndElement(); //dE
                
                // The SlurDouble block is written only when the colour bar of the loaded job's
                // active side supports it, which is why the caller must set ActiveSide to the side
                // being written.
                if (ColorBarHandler.colorBarHasSlurDoubling(JobHandler.LoadedJob.ColorbarOfActiveSide.Name))
                {
	                xmlwriter.WriteStartElement("SlurDouble");
	                xmlwriter.WriteStartElement("Values");
	                for (int i = 0; i < result["SlurDouble"].Count; i++)
	                {
                    	xmlwriter.WriteStartElement("Value");
                    	// If the gathered SlurDouble list length differs from the set count, every
                    	// Mean in the block is written as "---"; Min and Max are still read per
                    	// strip.
                    	if (sdValues[index] != null && sdValues[index].Count == result["SlurDouble"].Count )
                    	{
	                    	xmlwriter.WriteAttributeString("Mean", sdValues[index][i].ToString(new CultureInfo("en-US").NumberFormat));
						} else {
	                    	xmlwriter.WriteAttributeString("Mean", "---");
						}
	                    if (sdMinMax[index][i] != null)
	                    {
							xmlwriter.WriteAttributeString("Min", sdMinMax[index][i][0].ToString(new CultureInfo("en-US").NumberFormat));
						} else {
							xmlwriter.WriteAttributeString("Min", "---");
						}
	                    if (sdMinMax[index][i] != null)
	                    {
							xmlwriter.WriteAttributeString("Max", sdMinMax[index][i][1].ToString(new CultureInfo("en-US").NumberFormat));
						} else {
							xmlwriter.WriteAttributeString("Max", "---");
						}
	                    xmlwriter.WriteEndElement(); //Value
	                }
	                xmlwriter.WriteEndElement(); //ValueList
	                xmlwriter.WriteEndElement(); //SlurDouble
                }
	                
                xmlwriter.WriteStartElement("Contrast");
                xmlwriter.WriteStartElement("Values");
                for (int i = 0; i < result["Contrast"].Count; i++)
                {
                    xmlwriter.WriteStartElement("Value");
                    // Contrast Mean falls back to "---" for NaN placeholders, and Min and Max fall
                    // back to "---" for null pairs.
                    if (contrastValues[index] != null && !double.IsNaN(contrastValues[index][i]))
                    {
						xmlwriter.WriteAttributeString("Mean", contrastValues[index][i].ToString(new CultureInfo("en-US").NumberFormat));
					} else {
						xmlwriter.WriteAttributeString("Mean", "---");
					}
                    if (contrastMinMax[index] != null && contrastMinMax[index][i] != null)
                    {
						xmlwriter.WriteAttributeString("Min", contrastMinMax[index][i][0].ToString(new CultureInfo("en-US").NumberFormat));
					} else {
						xmlwriter.WriteAttributeString("Min", "---");
					}
                    if (contrastMinMax[index] != null && contrastMinMax[index][i] != null)
                    {
						xmlwriter.WriteAttributeString("Max", contrastMinMax[index][i][1].ToString(new CultureInfo("en-US").NumberFormat));
					} else {
                    	xmlwriter.WriteAttributeString("Max", "---");
					}
                    xmlwriter.WriteEndElement(); //Value
                }
                xmlwriter.WriteEndElement(); //ValueList
                xmlwriter.WriteEndElement(); //Contrast
                
                xmlwriter.WriteEndElement(); //InkUnit
                index++;
            }
        }
		
		/// <summary>
		/// Writes the Spreading element: one mean per TonalValues set for the tone spread over the
		/// 40 and 50 percent patches, a tolerance, and a summary of the in/out statuses.
		/// </summary>
		static void writeSpreadValues(XmlWriter xmlwriter, Dictionary<string, ArrayList> resultISO, Job.Side side)
		{
			List<double> meanValues = new List<double>();
			List<double> tolerances = new List<double>();
			List<string> toleranceStatus = new List<string>();
			
			int tonalValuesCount = resultISO["TonalValues"].Count;
			
			IEnumerator innerEnumerator = resultISO["TonalValues"].GetEnumerator();
			for (int j = 0; j < tonalValuesCount; j++)
			{
				// iterate over values
				bool hasNext = innerEnumerator.MoveNext();
				
				if (hasNext)
				{
					object current = innerEnumerator.Current;
					// The spread is evaluated for the two dot percentages 40 and 50, which are
					// passed to both ReportHelper calls.
					List<int> twoPercentages = new List<int>(new int[] { 40, 50});
					
					ReportHelper.fillSpreadsList(meanValues, tolerances, "ToneSpread", twoPercentages, (ArrayList)current);
					ReportHelper.fillISOInOutList(toleranceStatus, "in/out ToneSpreads", twoPercentages, (ArrayList)current);
				}
				else
				{
					// no default value support in current zalterix object model
					meanValues.Add(double.NaN);
				}
			}
			
			xmlwriter.WriteStartElement("Spreading");
			// The tolerance attribute takes the first collected tolerance, so at least one
			// TonalValues set is needed; with none, tolerances[0] throws
			// ArgumentOutOfRangeException.
			xmlwriter.WriteAttributeString("Tolerance", tolerances[0].ToString(new CultureInfo("en-US").NumberFormat));
			bool? intolerance = null;
			double val = ReportHelper.getISOInToleranceCount(toleranceStatus, out intolerance);
			xmlwriter.WriteStartElement("Summary");
			xmlwriter.WriteAttributeString("Value", val.ToString(new CultureInfo("en-US").NumberFormat));
			if (intolerance == true)
			{
				xmlwriter.WriteAttributeString("Status", "In");
			}
			else if (intolerance == false)
			{
				xmlwriter.WriteAttributeString("Status", "Out");
			}
			else
			{
				xmlwriter.WriteAttributeString("Status", "---");
			}
			xmlwriter.WriteEndElement(); //Summary
			
			xmlwriter.WriteStartElement("Values");
			// Each Value carries only a Mean, with no Min, Max or Status; a NaN mean is written as
			// the text NaN, not as "---".
			for (int i = 0; i < tonalValuesCount; i++)
			{
				// iterate over values
				xmlwriter.WriteStartElement("Value");
				xmlwriter.WriteAttributeString("Mean", meanValues[i].ToString(new CultureInfo("en-US").NumberFormat));
				xmlwriter.WriteEndElement(); //Value
			}
			xmlwriter.WriteEndElement(); //ValueList
			xmlwriter.WriteEndElement(); //Spreading
		}

        /// <summary>
        /// Produces the full report XML as a string: an ISOReport section from ISOReportEngine and
        /// a JobReport section from ReportEngine, each with Top and Bottom children for the sides
        /// that return results. It changes JobHandler.LoadedJob.ActiveSide while it runs and sets
        /// it back to the original value at the end.
        /// </summary>
        static string GenerateJobReportXml(Job job)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            // No XML declaration is emitted, so WriteStartDocument below only marks the document
            // start; CreateReport stores the resulting string in the record's Data field.
            xmlWriterSettings.OmitXmlDeclaration = true;

            // The active side is saved here because the side switches below overwrite it and the
            // helpers read it.
            Job.Side origSide = (Job.Side)JobHandler.LoadedJob.ActiveSide;

            using (System.Xml.XmlWriter xmlwriter = XmlWriter.Create(stringBuilder, xmlWriterSettings))
            {
                // These early returns happen before ActiveSide is changed, so no restore is needed
                // on this path.
                if (xmlwriter == null)
                    return "";

                if (job == null)
                    return "";

                xmlwriter.WriteStartDocument();
                xmlwriter.WriteStartElement("ZALTERIXExPressoServer");
                xmlwriter.WriteStartElement("MetaData");
                xmlwriter.WriteAttributeString("Type", "JobReport");
                xmlwriter.WriteEndElement(); // MetaData

				//name of report: Auflagenreport	
                xmlwriter.WriteComment("ISO Auflagenreport");
                xmlwriter.WriteStartElement("ISOReport");
                ISOReportEngine repEngine = ISOReportEngine.Instance;
                // writeMeasInfoValues reads job.ActiveSide and writeInkUnitValues reads
                // JobHandler.LoadedJob.ColorbarOfActiveSide; when CreateReport calls this method,
                // job is JobHandler.LoadedJob, so both see the side set here.
                JobHandler.LoadedJob.ActiveSide = 0;

                Dictionary<string, ArrayList> resultTop = repEngine.evaluateJob(job, Job.Side.Top, false);

                // A null result leaves out the Top element entirely; the Bottom side is evaluated
                // either way.
                if (resultTop != null)
                {
                    xmlwriter.WriteStartElement("Top");
                    
                    writeMeasInfoValues(job, xmlwriter, resultTop);
                    
                    writePaperwhiteValues(xmlwriter, resultTop, Job.Side.Top);
                    
                    writeISOInkUnitValues(xmlwriter, resultTop, Job.Side.Top);
                    
                    writeSpreadValues(xmlwriter, resultTop, Job.Side.Top);

                    xmlwriter.WriteEndElement(); // Top
                }

                // Side 1 is set before the Bottom evaluation for the same reason as above.
                JobHandler.LoadedJob.ActiveSide = 1;
                Dictionary<string, ArrayList> resultBottom = repEngine.evaluateJob(job, Job.Side.Bottom, false);

                if (resultBottom != null)
                {
                    xmlwriter.WriteStartElement("Bottom");
                    
                    writeMeasInfoValues(job, xmlwriter, resultBottom);
                    
                    writePaperwhiteValues(xmlwriter, resultBottom, Job.Side.Bottom);
                    
                    writeISOInkUnitValues(xmlwriter, resultBottom, Job.Side.Bottom);
                    
                    writeSpreadValues(xmlwriter, resultBottom, Job.Side.Bottom);
                    
                    xmlwriter.WriteEndElement(); // Bottom
                }

                xmlwriter.WriteEndElement(); // ISOReport

				//name of report: Auflagenreport	
                xmlwriter.WriteComment("Auflagenreport");

                // Second section, built the same way but with ReportEngine results and
                // writeInkUnitValues in place of the ISO helpers.
                xmlwriter.WriteStartElement("JobReport");
                xmlwriter.WriteComment("Auflagenreport");
                
                ReportEngine reportEngine = ReportEngine.Instance;
                
                // Reset to side 0 because the ISO section left the job on side 1.
                JobHandler.LoadedJob.ActiveSide = 0;
                Dictionary<string, ArrayList> resultJobTop = reportEngine.evaluateJob(job, Job.Side.Top, false);

                if (resultJobTop != null)
                {
                    xmlwriter.WriteStartElement("Top");
                    
                    writeMeasInfoValues(job, xmlwriter, resultJobTop);
                    
                    writeInkUnitValues(xmlwriter, resultJobTop, Job.Side.Top);

                    xmlwriter.WriteEndElement(); // Top
                }

                JobHandler.LoadedJob.ActiveSide = 1;
                Dictionary<string, ArrayList> resultJobBottom = reportEngine.evaluateJob(job, Job.Side.Bottom, false);

                if (resultJobBottom != null)
                {
                    xmlwriter.WriteStartElement("Bottom");
                    
                    writeMeasInfoValues(job, xmlwriter, resultJobBottom);
                    
                    writeInkUnitValues(xmlwriter, resultJobBottom, Job.Side.Bottom);

                    xmlwriter.WriteEndElement(); // Bottom
                }
                
                xmlwriter.WriteEndElement(); // JobReport
                xmlwriter.WriteEndDocument();
            }
            // Restored after the writer is disposed; an exception in any helper skips this line
            // and leaves the last side set.
            JobHandler.LoadedJob.ActiveSide = (int)origSide;
            // Disposing the writer at the end of the using block flushes the remaining output, so
            // the builder is read only after that block.
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Assigns a new instance of its own type to every public property of the record through
        /// reflection, using each type's parameterless constructor. A property named ID in any
        /// letter case whose type is clsString also gets a new GUID string as its Value. A property
        /// type without a parameterless constructor, or a property without a setter, makes this
        /// throw.
        /// </summary>
        private static void InitDBRec(object dbrec)
        {
            Type type = dbrec.GetType();
            PropertyInfo[] propinfo = type.GetProperties();
            foreach (PropertyInfo info in propinfo)
            {
                object member = Activator.CreateInstance(info.PropertyType);
                info.SetValue(dbrec, member, null);
                if (info.PropertyType == typeof(clsString) && info.Name.ToUpper() == "ID")
                {
                    PropertyInfo propinfoVal = info.PropertyType.GetProperty("Value");
                    propinfoVal.SetValue(member, Guid.NewGuid().ToString(), null);
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted filter literal; null stays
        /// null, and concatenating null into the filter adds nothing.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
