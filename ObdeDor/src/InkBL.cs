/*
 * Maps ink records from the database web service to Ink objects and back, and wraps the service's
 * read, save and delete calls for them. Every call goes through the LORMETROServer singleton, and
 * the workstation ID held there decides which records the filtered reads and CreateInk accept.
 * Reads go through CopyDBInkToInk, which uses InsertRemissionValues to rebuild the remission list.
 * Writes build or fetch a clsDBRecInk, fill it with CopyInkToDBInk and then save it. Only the two
 * list reads catch WebException, and only they record it in LastException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Drawing;
using PersistentData;
using PersistentDataAccess;
using ObdeDor.TKExPressoServer;

namespace ObdeDor
{
    public static class InkBL
    {
        /// <summary>
        /// Holds the WebException from the latest failed list read. A later successful read does
        /// not clear it, so it can be older than the last call.
        /// </summary>
        private static Exception m_lastException;
        public static Exception LastException
        {
            get { return m_lastException; }
        }

        #region Reading from database

        public static List<Ink> GetInkList()
        {
            return GetInkList("", "");
        }

        public static List<Ink> GetInkListFromOtherWorkstations()
        {
            // A null workstation ID becomes an empty string, and single quotes are doubled so the
            // ID stays one SQL literal. For example, ab'c gives the filter WorkStationID<>'ab''c'.
            return GetInkList("WorkStationID<>'" + (LORMETROServer.Instance.WorkStationID ?? "").Replace("'", "''") + "'", "");
        }

        public static List<Ink> GetInkListFromThisWorkstation()
        {
            return GetInkList("WorkStationID = '" + (LORMETROServer.Instance.WorkStationID ?? "").Replace("'", "''") + "'", "");
        }

        /// <summary>
        /// Protected inks are left out here; GetInkListAll returns them too. Returns null on a
        /// WebException or when the service gives no list.
        /// </summary>
        public static List<Ink> GetInkList(string filter, string order)
        {
            List<Ink> ret = new List<Ink>();

            // Read list of inks from WebService
            try
            {
                // filter and order go to the service unchanged; the wrappers above pass empty
                // strings for "no filter" or "default order".
                clsDBRecInk[] dbInkList = LORMETROServer.Instance.LORMETROWebService.GetInks(filter, order);
                if (dbInkList == null)
                    return null;
                foreach (clsDBRecInk dbInk in dbInkList)
                {
                    Ink ink = new Ink();
                    CopyDBInkToInk(ink, dbInk);
                    // Protected is read from the "InkProtected" string that CopyDBInkToInk has
                    // just set, so a null Protected column counts as not protected.
                    if (!ink.Protected)
                        ret.Add(ink);
                }
            }
            catch (WebException ex)
            {
                m_lastException = ex;
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Same as GetInkList, but protected inks are kept, so its count can be higher for the same
        /// filter.
        /// </summary>
        public static List<Ink> GetInkListAll(string filter, string order)
        {
            System.Collections.Generic.List<Ink> ret = new System.Collections.Generic.List<Ink>();

            // Read list of inks from WebService
            try
            {
                clsDBRecInk[] dbInkList = LORMETROServer.Instance.LORMETROWebService.GetInks(filter, order);
                if (dbInkList == null)
                    return null;
                foreach (clsDBRecInk dbInk in dbInkList)
                {
                    Ink ink = new Ink();
                    CopyDBInkToInk(ink, dbInk);
                    ret.Add(ink);
                }
            }
            catch (WebException ex)
            {
                m_lastException = ex;
                return null;
            }

            return ret;
        }
        #endregion

        #region Ink functions

        /// <summary>
        /// Returns false for a null ink or Guid, and for an ink owned by another workstation. Web
        /// service exceptions are not caught here.
        /// </summary>
        public static bool CreateInk(Ink ink)
        {
            if ((ink == null) || (ink.Guid == null))
                return false;

            // check if the ink belongs to another workstation
            if ((ink.WorkstationID != "") &&
                (ink.WorkstationID != LORMETROServer.Instance.WorkStationID))
                return false;

            // make sure the ink refers to the current workstation
            if (ink.WorkstationID == "")
                ink.WorkstationID = LORMETROServer.Instance.WorkStationID;

            // create new database object and insert data of the ink object
            clsDBRecInk dbInk = new clsDBRecInk();
            // The record is initialised before CopyInkToDBInk fills it.
            TSHelper.InitDBRec(dbInk);
            CopyInkToDBInk(dbInk, ink);

            // save ink
            LORMETROServer.Instance.LORMETROWebService.SaveInk(dbInk);

            return true;
        }

        public static bool ReadInk(Ink ink)
        {
            if ((ink == null) || (ink.Guid == null))
                return false;

            // read ink from webservice
            clsDBRecInk dbInk = LORMETROServer.Instance.LORMETROWebService.GetInk(ink.Guid);
            if (dbInk == null)
                return false;

            // copy data of the ink object
            CopyDBInkToInk(ink, dbInk);

            return true;
        }

        /// <summary>
        /// The record is looked up by Guid. If it is missing or has no ID, the call goes to
        /// CreateInk, which checks the owning workstation. The update path itself compares no
        /// workstation ID.
        /// </summary>
        public static bool UpdateInk(Ink ink)
        {
            if ((ink == null) || (ink.Guid == null))
                return false;

            // read ink from webservice
            clsDBRecInk dbInk = LORMETROServer.Instance.LORMETROWebService.GetInk(ink.Guid);
            if ((dbInk == null) || (dbInk.ID == null) || (dbInk.ID.Value == null))
                return CreateInk(ink);

            // update data of the ink object
            CopyInkToDBInk(dbInk, ink);

            // save ink
            LORMETROServer.Instance.LORMETROWebService.DeleteInk(dbInk.ID.Value);
            // The old record is deleted before the changed one is saved under the same ID; if
            // SaveInk throws, the ink is gone from the database.
            LORMETROServer.Instance.LORMETROWebService.SaveInk(dbInk);

            return true;
        }

        public static bool DeleteInk(Ink ink)
        {
            if ((ink == null) || (ink.Guid == null))
                return false;

            // read ink from webservice
            clsDBRecInk dbInk = LORMETROServer.Instance.LORMETROWebService.GetInk(ink.Guid);
            if (dbInk != null)
            {
                // remove record
                LORMETROServer.Instance.LORMETROWebService.DeleteInk(dbInk.ID.Value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only when the service returns no array; an empty result counts as success
        /// and returns true.
        /// </summary>
        public static bool DeleteAllInksFromThisWorkstation()
        {
            clsDBRecInk[] dbInks = LORMETROServer.Instance.LORMETROWebService.GetInks(TSHelper.FilterWorkstationID(LORMETROServer.Instance.WorkStationID), "");
            if (dbInks == null)
                return false;

            if (dbInks.Length > 0)
            {
                // remove each ink;
                foreach (clsDBRecInk dbInk in dbInks)
                    LORMETROServer.Instance.LORMETROWebService.DeleteInk(dbInk.ID.Value);
            }

            return true;
        }

        public static bool DeleteAllInks()
        {
            clsDBRecInk[] dbInks = LORMETROServer.Instance.LORMETROWebService.GetInks("", "");
            if (dbInks == null)
                return false;

            if (dbInks.Length > 0)
            {
                // remove each ink;
                foreach (clsDBRecInk dbInk in dbInks)
                    LORMETROServer.Instance.LORMETROWebService.DeleteInk(dbInk.ID.Value);
            }

            return true;
        }

        #endregion 

        /// <summary>
        /// Joins both XML lists into one list, density values first. For example, 3 density and 2
        /// colorimetric values give 5 entries at indexes 0 to 4. A null or empty string adds
        /// nothing. The ink's RemissionValues are always replaced, with an empty list if both
        /// strings are empty.
        /// </summary>
        private static void InsertRemissionValues(Ink ink, string densityValues, string colorimetricValues)
        {
            DoubleList_p values = new DoubleList_p();

            if ((densityValues != null) && (densityValues.Length > 0))
            {
                double[] Dvalues = TSHelper.XmlToDoubleList(densityValues);
                foreach (double v in Dvalues)
                    values.add(v);
            }

            if ((colorimetricValues != null) && (colorimetricValues.Length > 0))
            {
                double[] Cvalues = TSHelper.XmlToDoubleList(colorimetricValues);
                foreach (double v in Cvalues)
                    values.add(v);
            }

            ink.RemissionValues = values;
        }
      
        private static void CopyInkToDBInk(clsDBRecInk dbInk, Ink ink)
        {
            dbInk.ID.Value = ink.Guid;
            dbInk.WorkStationID.Value = ink.WorkstationID;
            dbInk.Identifier.Value = ink.Identifier;
            dbInk.Name.Value = ink.Name;
            dbInk.CreatedAt.Value = ink.Created;
            dbInk.ModifiedAt.Value = ink.Modified;
            // The protection flag is stored as the string "true" or "false" on the Ink. Only
            // exactly "true" writes 1; anything else, null included, writes 0.
            dbInk.Protected.Value = (byte)((string)ink["InkProtected"] == "true" ? 1 : 0);
            dbInk.Manufacturer.Value = ink.Manufacturer;
            dbInk.OverPrintType.Value = (string)ink["OverPrintType"];
            dbInk.ColorBookName.Value = (string)ink["InkColorBookName"];
            dbInk.DensityFilter.Value = (short)ink.DensityFilter;
            dbInk.DensityRemission.Value = TSHelper.DoubleListToXml(ink.DensityRemissionValues);
            dbInk.ColoriMetricRemission.Value = TSHelper.DoubleListToXml(ink.ColorimetricRemissionValues);

            // Only the red, green and blue bytes of the ARGB int are stored; alpha is dropped. For
            // example, 0x80FF8000 is stored as 255, 128, 0.
            Color col = Color.FromArgb(ink.RGBValue);
            dbInk.RGB_R.Value = (short)col.R;
            dbInk.RGB_G.Value = (short)col.G;
            dbInk.RGB_B.Value = (short)col.B;
        }

        private static void CopyDBInkToInk(Ink ink, clsDBRecInk dbInk)
        {
            ink.Guid = dbInk.ID.Value;
            ink.WorkstationID = dbInk.WorkStationID.Value;
            ink.Identifier = dbInk.Identifier.Value;
            ink.Name = dbInk.Name.Value;
            // Null dates leave Created and Modified as they already were on the ink, so ReadInk on
            // an existing object keeps its old values.
            if( dbInk.CreatedAt.Value.HasValue )
                ink.Created = dbInk.CreatedAt.Value.Value;
            if (dbInk.ModifiedAt.Value.HasValue)
                ink.Modified = dbInk.ModifiedAt.Value.Value;
            ink["InkProtected"] = (dbInk.Protected.Value.GetValueOrDefault() == 1) ? "true" : "false";
            ink.Manufacturer = dbInk.Manufacturer.Value;
            ink["InkColorBookName"] = dbInk.ColorBookName.Value;
            ink["OverPrintType"] = dbInk.OverPrintType.Value;
            // A colour is built only when all three channels are present; otherwise the
            // Transparent colour is stored instead of an ARGB int.
            if (dbInk.RGB_R.Value.HasValue && dbInk.RGB_G.Value.HasValue && dbInk.RGB_B.Value.HasValue)
            {
                ink["InkRGBValue"] = Color.FromArgb(dbInk.RGB_R.Value.Value, dbInk.RGB_G.Value.Value, dbInk.RGB_B.Value.Value).ToArgb();
            }
            else
            {
                ink["InkRGBValue"] = Color.Transparent;
            }
            if( dbInk.DensityFilter.Value.HasValue )
                ink.DensityFilter = (int)dbInk.DensityFilter.Value.Value;

            // Runs last so the remission list is rebuilt from the record's two XML columns after
            // the other fields are set.
            InsertRemissionValues(ink, dbInk.DensityRemission.Value, dbInk.ColoriMetricRemission.Value);
        }

    }
}
