/*
 * Maps target sets between the in-memory TargetSet and Target objects and the web service's target
 * records, whose Data field carries the targets as XML. Reads call GetTargets or GetTarget and
 * rebuild each TargetSet through CopyDBTargetSetToTargetSet, which parses that XML. Writes go
 * through CopyTargetSetToDBTargetSet, which serializes with TargetsToXml and stamps the owning
 * workstation ID and a protected flag. Records are keyed by the set's GUID. The shared
 * LORMETROServer instance supplies both the service client and the current workstation ID. Numbers
 * are written and parsed with en-US culture, so the XML reads the same under any machine locale.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using PersistentDataAccess;
using PersistentData;
using System.Xml;
using System.Diagnostics;

namespace ObdeDor
{
    public static class TargetSetBL
    {
        /// <summary>
        /// Set only when GetTargetSetList catches a WebException and never cleared, so it may
        /// describe an earlier call.
        /// </summary>
        static Exception m_lastException = null;

        public static Exception LastException
        {
            get { return TargetSetBL.m_lastException; }
        }


        public static List<TargetSet> GetTargetSetList()
        {
            return GetTargetSetList("", "");
        }

        public static List<TargetSet> GetTargetSetListByName()
        {
            return GetTargetSetList("", "Name");
        }
        public static List<TargetSet> GetTargetSetListFromThisWorkstation()
        {
            // The filter text goes to GetTargets as written, so the ID is quoted here with its
            // quotes escaped; for example an ID of ab'c gives WorkStationID='ab''c'.
            return GetTargetSetList("WorkStationID='" + EscapeFilterValue(LORMETROServer.Instance.WorkStationID) + "'", "");
        }
        public static List<TargetSet> GetTargetSetListFromOtherWorkstations()
        {
            return GetTargetSetList("WorkStationID<>'" + EscapeFilterValue(LORMETROServer.Instance.WorkStationID) + "'", "");
        }

        /// <summary>
        /// Doubles each single quote so the value cannot close the quoted literal early; null
        /// becomes an empty string.
        /// </summary>
        static private string EscapeFilterValue(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }


        /// <summary>
        /// Returns null, not an empty list, when the web service throws a WebException or gives no
        /// list; callers must check for null. Other exceptions are not caught.
        /// </summary>
        public static List<TargetSet> GetTargetSetList(string filter, string order )
        {
            List<TargetSet> tSetList = new List<TargetSet>();

            try
            {
                ObdeDor.TKExPressoServer.clsDBRecTarget[] al = LORMETROServer.Instance.LORMETROWebService.GetTargets(filter, order);
                // A null array returns null, the same as a network failure, while an empty array
                // gives an empty list.
                if (al == null)
                {
                    return null;
                }
                foreach (ObdeDor.TKExPressoServer.clsDBRecTarget dbTarget in al )
                {
                    TargetSet tset = new TargetSet();
                    CopyDBTargetSetToTargetSet(tset, dbTarget);
                    tSetList.Add(tset);
                }
            }
            catch (WebException ex)
            {
                // Recorded so a caller that gets null can look up the cause through LastException.
                m_lastException = ex;
                return null;
            }
            return tSetList;
        }

        public static bool CreateTargetSet(TargetSet targetset )
        {
            // A GUID is required because it becomes the record ID, which Read, Update and Delete
            // use for lookup.
            if (targetset == null || targetset.GUID == null )
            {
                return false;
            }

            // A set owned by another workstation is refused. A set with an empty ID is claimed for
            // this workstation before saving, which changes the caller's object.
            if (targetset.WorkStationID != "" && targetset.WorkStationID != LORMETROServer.Instance.WorkStationID)
            {
                return false;
            }

            if (targetset.WorkStationID == "")
            {
                targetset.WorkStationID = LORMETROServer.Instance.WorkStationID;
            }

            ObdeDor.TKExPressoServer.clsDBRecTarget dbTarget = new ObdeDor.TKExPressoServer.clsDBRecTarget();
            // The new record passes through TSHelper.InitDBRec before CopyTargetSetToDBTargetSet
            // writes into its fields through their Value members.
            TSHelper.InitDBRec(dbTarget);
            
            CopyTargetSetToDBTargetSet(dbTarget, targetset);

            // The SaveTarget result is not checked, so true means only that the call returned
            // without throwing.
            LORMETROServer.Instance.LORMETROWebService.SaveTarget(dbTarget);
            return true;
        }

        public static bool ReadTargetSet(TargetSet targetset)
        {
            if (targetset == null || targetset.GUID == null)
            {
                return false;
            }

            // On success the record's values overwrite the passed-in object. Targets parsed from
            // the XML are appended to its existing TargetList rather than replacing it.
            ObdeDor.TKExPressoServer.clsDBRecTarget dbTarget = LORMETROServer.Instance.LORMETROWebService.GetTarget(targetset.GUID);
            if (dbTarget != null)
            {
                CopyDBTargetSetToTargetSet(targetset, dbTarget);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Updates the Targetset in the DB. We could use the identifier, but we decided to use the GUID instead; this way we can 
        /// update and insert in one call.
        /// </summary>
        public static bool UpdateTargetSet(TargetSet targetset)
        {
            if (targetset == null || targetset.GUID == null)
            {
                return false;
            }

            ObdeDor.TKExPressoServer.clsDBRecTarget dbTarget = LORMETROServer.Instance.LORMETROWebService.GetTarget(targetset.GUID);
            // A missing record, or one with no ID value, is sent to CreateTargetSet, so this
            // method also inserts; only that path applies the workstation ownership checks.
            if (dbTarget == null || dbTarget.ID == null || dbTarget.ID.Value == null)
            {
                return CreateTargetSet(targetset);
            }
            else
            {
                // The fetched record is overwritten with the local values, then the old row is
                // deleted and the record saved again. After the copy, the ID used for the delete
                // equals the GUID used for the lookup.
                CopyTargetSetToDBTargetSet(dbTarget, targetset);
                LORMETROServer.Instance.LORMETROWebService.DeleteTarget(dbTarget.ID.Value);
                LORMETROServer.Instance.LORMETROWebService.SaveTarget(dbTarget);
                return true;
            }
        }

        /// <summary>
        /// Deletes the targetset in the DB.
        /// </summary>
        public static bool DeleteTargetSet(TargetSet targetset)
        {
            if (targetset == null || targetset.GUID == null)
            {
                return false;
            }

            ObdeDor.TKExPressoServer.clsDBRecTarget dbTarget = LORMETROServer.Instance.LORMETROWebService.GetTarget(targetset.GUID);
            if (dbTarget != null )
            {
                // Deletes by the ID of the stored record found for this GUID.
                LORMETROServer.Instance.LORMETROWebService.DeleteTarget(dbTarget.ID.Value);
                return true;
            }
            return false;
        }

        public static bool DeleteAllTargetSets()
        {
            // Only records matching this workstation's filter are removed; other workstations'
            // records stay. A null answer gives false, and an empty one gives true.
            string filter = TSHelper.FilterWorkstationID(LORMETROServer.Instance.WorkStationID);
            ObdeDor.TKExPressoServer.clsDBRecTarget[] dbTargetSet = LORMETROServer.Instance.LORMETROWebService.GetTargets(filter, "");

            if (dbTargetSet == null)
            {
                return false;
            }

            if (dbTargetSet.Length != 0)
            {
                foreach (ObdeDor.TKExPressoServer.clsDBRecTarget dbTarget in dbTargetSet)
                {
                    LORMETROServer.Instance.LORMETROWebService.DeleteTarget(dbTarget.ID.Value);
                }
            }
            return true;
        }

        public static bool IsTargetSetProtectedByIdentifier(TargetSet targetset)
        {
            // Protection depends only on the identifier starting with a fixed prefix. The
            // identifier is upper-cased first, so a lower-case form of the prefix also counts.
            return targetset.Identifier.ToUpperInvariant().StartsWith("ZALTERIX.");
        }

        /// <summary>
        /// Copies the target set data from the TargetSet object to the database record.
        /// </summary>
        static private void CopyTargetSetToDBTargetSet(ObdeDor.TKExPressoServer.clsDBRecTarget dbTarget, TargetSet targetset)
        {
            dbTarget.ID.Value = targetset.GUID;
            dbTarget.WorkStationID.Value = targetset.WorkStationID;
            dbTarget.Identifier.Value = targetset.Identifier;
            dbTarget.Name.Value = targetset.Name;
            dbTarget.CreatedAt.Value = targetset.Created;
            dbTarget.ModifiedAt.Value = targetset.Modified;
            // The flag is derived from the identifier on every save, so the stored value always
            // follows the prefix rule.
            dbTarget.Protected.Value = IsTargetSetProtectedByIdentifier(targetset) ? (byte)1 : (byte)0;

            string xmlContent = TargetsToXml(targetset);
            dbTarget.Data.Value = xmlContent;

            // With a debugger attached, the XML is also written to a file in the current working
            // directory, replacing any earlier copy.
            if (Debugger.IsAttached)
            {
                System.IO.StreamWriter sw = new System.IO.StreamWriter("TestTargetSetOutput.xml");
                sw.WriteLine(xmlContent);
                sw.Close();
            }
        }

        /// <summary>
        /// Copies the target set data from the database record to the TargetSet object.
        /// </summary>
        static private void CopyDBTargetSetToTargetSet(TargetSet targetset, ObdeDor.TKExPressoServer.clsDBRecTarget dbTarget)
        {
            // en-US parsing matches how TargetsToXml formats numbers. On a locale with comma
            // decimals, text such as 1.5 would otherwise read as 15, because the dot is taken as a
            // group separator.
            System.Globalization.CultureInfo us_ci = new System.Globalization.CultureInfo("en-US");

            targetset.GUID = dbTarget.ID.Value;
            targetset.WorkStationID = dbTarget.WorkStationID.Value;
            targetset.Name = dbTarget.Name.Value;
            // A null date leaves the object's existing Created or Modified value unchanged.
            if (dbTarget.CreatedAt.Value != null)
            {
                targetset.Created = (System.DateTime)dbTarget.CreatedAt.Value;
            }
            if (dbTarget.ModifiedAt.Value != null)
            {
                targetset.Modified = (System.DateTime)dbTarget.ModifiedAt.Value;
            }
            targetset.Identifier = dbTarget.Identifier.Value;

            string xmlContent = dbTarget.Data.Value;

            System.Xml.XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the stored XML are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.LoadXml(xmlContent);
            // Only Target elements under the root's Targets element are read; the MetaData element
            // written by TargetsToXml is not used here.
            System.Xml.XmlNodeList nodeList = doc.SelectNodes("/ZALTERIXExPressoServer/Targets/Target");
            foreach (XmlNode node in nodeList)
            {
                Target target = new Target();

                // Every one of these attributes must exist: for a missing one GetNamedItem returns
                // null, and reading Value then throws.
                string sDeltaETolerance = node.Attributes.GetNamedItem("DeltaETolerance").Value;
                string sInkIdentifier = node.Attributes.GetNamedItem("InkIdentifier").Value;
                string sLab_L = node.Attributes.GetNamedItem("Lab_L").Value;
                string sLab_a = node.Attributes.GetNamedItem("Lab_a").Value;
                string sLab_b = node.Attributes.GetNamedItem("Lab_b").Value;
                string sDensity = node.Attributes.GetNamedItem("Density").Value;
                string sDensityTolerance = node.Attributes.GetNamedItem("DensityTolerance").Value;


                double deltaETolerance = 0;
                double Lvalue = 0;
                double avalue = 0;
                double bvalue = 0;
                double density = 0;
                double densityTol = 0;

                // Text that fails to parse leaves the out value at 0, so bad input becomes 0
                // without an error. AllowExponent accepts forms such as 1E-05, which the writer's
                // formatting can produce.
                Double.TryParse(sDeltaETolerance, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, us_ci, out deltaETolerance);
                Double.TryParse(sLab_L, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, us_ci, out Lvalue);
                Double.TryParse(sLab_a, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, us_ci, out avalue);
                Double.TryParse(sLab_b, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, us_ci, out bvalue);
                Double.TryParse(sDensity, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, us_ci, out density);
                Double.TryParse(sDensityTolerance, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, us_ci, out densityTol);

                // These keys match the ones TargetsToXml reads, except for the ink. The XML
                // carries the ink identifier, stored here as TargetInkIdentifier, while the writer
                // looks the ink up by TargetInkID.
                target["DeltaETolerance"] = deltaETolerance;
                target["TargetLValue"] = Lvalue;
                target["TargetaValue"] = avalue;
                target["TargetbValue"] = bvalue;
                target["TargetDensityTolerance"] = densityTol;
                target["TargetDensity"] = density;
                target["TargetInkIdentifier"] = sInkIdentifier;

                // The first child of Target is taken as the DotGainTable element, matching the
                // order in which TargetsToXml writes it.
                XmlNodeList dotNodeList = node.FirstChild.ChildNodes;
                // A Target with no DotGain rows gets none of the three DotGainTable keys.
                if (dotNodeList.Count > 0)
                {
                    // The three arrays are filled in parallel, so index i of each comes from the
                    // same DotGain element.
                    double[] entry = new double[dotNodeList.Count];
                    double[] value = new double[dotNodeList.Count];
                    double[] tolerance = new double[dotNodeList.Count];

                    int count = 0;
                    foreach (XmlNode subnode in dotNodeList)
                    {
                        string sEntry = subnode.Attributes.GetNamedItem("Entry").Value;
                        string sValue = subnode.Attributes.GetNamedItem("Value").Value;
                        string sTolerance = subnode.Attributes.GetNamedItem("Tolerance").Value;

                        double dEntry = 0;
                        double dValue = 0;
                        double dTol = 0;

                        Double.TryParse(sEntry, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, us_ci, out dEntry);
                        Double.TryParse(sValue, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, us_ci, out dValue);
                        Double.TryParse(sTolerance, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, us_ci, out dTol);

                        entry[count] = dEntry;
                        value[count] = dValue;
                        tolerance[count] = dTol;                            
                        count++;
                    }

                    target["DotGainTable"] = new PersistentData.DoubleList_p(entry);
                    target["DotGainTableValues"] = new PersistentData.DoubleList_p(value);
                    target["DotGainTableTolerances"] = new PersistentData.DoubleList_p(tolerance);
                }
                targetset.TargetList.Add(target);
            }

            if (Debugger.IsAttached)
            {
                // The debug copy is named after the set; for example a set named Cyan gives
                // TestTargetSetOutput-Cyan.xml.
                System.IO.StreamWriter sw = new System.IO.StreamWriter("TestTargetSetOutput-" + targetset.Name + ".xml");
                sw.WriteLine(xmlContent );
                sw.Close();
            }

        }

        /// <summary>
        /// Legacy: always reports the target set as unprotected.
        /// </summary>
        static private byte GetProtectedFromTargetSet(TargetSet target)
        {
            return 0;
        }

        static private string TargetsToXml(TargetSet targetSet)
        {
            System.Globalization.CultureInfo us_ci = new System.Globalization.CultureInfo("en-US");
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // The output is indented and has no XML declaration. It is built into a string, not
            // written to a file.
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            
            using (XmlWriter w = XmlWriter.Create(sb, settings) )
            {
                if (w == null) return "";

                w.WriteStartDocument();
                // The layout is a root element, then a MetaData element holding the set
                // identifier, then Targets. Targets holds one Target per non-null entry, each with
                // a DotGainTable of DotGain rows, which is the shape CopyDBTargetSetToTargetSet
                // expects.
                w.WriteStartElement("ZALTERIXExPressoServer");

                w.WriteStartElement("MetaData");
                w.WriteAttributeString("TargetIdentifier", targetSet.Identifier);
                w.WriteAttributeString("Type", "TargetData");
                w.WriteEndElement();
                w.WriteStartElement("Targets");

                foreach (Target t in targetSet.TargetList)
                {
                    if (t != null)
                    {
                        w.WriteStartElement("Target");
                        
                        // Each value is cast straight to double, so these keys must hold doubles.
                        // The en-US format always uses a dot as the decimal separator.
                        w.WriteAttributeString("DeltaETolerance", String.Format(us_ci, "{0}", (double)t["DeltaETolerance"]));
                        w.WriteAttributeString("Lab_L", String.Format(us_ci, "{0}", (double)t["TargetLValue"]));
                        w.WriteAttributeString("Lab_a", String.Format(us_ci, "{0}", (double)t["TargetaValue"]));
                        w.WriteAttributeString("Lab_b", String.Format(us_ci, "{0}", (double)t["TargetbValue"]));
                        // When both density keys are unset, zeros are written, so the reader
                        // always finds both attributes.
                        if (t["TargetDensityTolerance"] != null || t["TargetDensity"] != null)
                        {
                            w.WriteAttributeString("DensityTolerance", String.Format(us_ci, "{0}", (double)t["TargetDensityTolerance"]));
                            w.WriteAttributeString("Density", String.Format(us_ci, "{0}", (double)t["TargetDensity"]));
                        }
                        else
                        {
                            w.WriteAttributeString("DensityTolerance", "0");
                            w.WriteAttributeString("Density", "0");
                        }

                        // The ink is loaded by its ID and only its identifier is stored, which the
                        // reader puts back as TargetInkIdentifier.
                        Ink targetInk = InkHandler.loadInk(t.TargetInkID);
                        w.WriteAttributeString("InkIdentifier", targetInk.Identifier);
                        // DotGainTable is written even when it has no rows, because the reader
                        // takes the Target's first child as this table.
                        w.WriteStartElement("DotGainTable");
                        
                        if (t["DotGainTable"] != null && t["DotGainTableValues"] != null && t["DotGainTableTolerances"] != null)
                        {
                            double[] entries = ((PersistentData.DoubleList_p)t["DotGainTable"]).ListToArray;
                            double[] values = ((PersistentData.DoubleList_p)t["DotGainTableValues"]).ListToArray;
                            double[] tolerances = ((PersistentData.DoubleList_p)t["DotGainTableTolerances"]).ListToArray;

                            // Rows are written up to the shortest of the three lists; for example
                            // lengths 5, 5 and 4 give 4 rows, dropping the last entry and value.
                            for (int i = 0; i < Math.Min(entries.Length,Math.Min(values.Length,tolerances.Length)); i++)
                            {
                                w.WriteStartElement("DotGain");
                                w.WriteAttributeString("Tolerance", String.Format(us_ci, "{0}", tolerances[i]));
                                w.WriteAttributeString("Value", String.Format(us_ci, "{0}", values[i]));
                                w.WriteAttributeString("Entry", String.Format(us_ci, "{0}", entries[i]));
                                w.WriteEndElement();
                                }
                            }
                        w.WriteEndElement();
                        w.WriteEndElement();
                        }
                }
                // Closes Targets; WriteEndDocument then closes the root element.
                w.WriteEndElement();
                w.WriteEndDocument();
            }
            // The writer has been disposed by this point, flushing its output into sb before the
            // string is read.
            return sb.ToString();
        }


        static private Dictionary<int, DataContainer_p> XmlToTargets(string xml)
        {
            return new Dictionary<int, DataContainer_p>();
        }
    }
}
