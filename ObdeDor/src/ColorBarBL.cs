using System;
using System.Collections.Generic;
using System.Net;
using PersistentData;
using PersistentDataAccess;
using ObdeDor.TKExPressoServer;

namespace ObdeDor
{
    /// <summary>
    /// Business logic for colour control strips stored by the database web service; every call goes
    /// through the LORMETROServer singleton and its web service proxy.
    /// </summary>
    public class ColorBarBL
    {
        /// <summary>
        /// Only the list readers set this, and only on a WebException; it is never cleared, so it
        /// may still hold an older failure after a later call succeeds.
        /// </summary>
        private static Exception m_lastException;
        public static Exception LastException
        {
            get { return m_lastException; }
        }

        public static List<ColorBar> GetColorBarList()
        {
            return GetColorBarList("", "");
        }

        public static List<ColorBar> GetColorBarListByName()
        {
            return GetColorBarList("", "Name");
        }

        public static List<ColorBar> GetColorBarListFromOtherWorkstations()
        {
            // Single quotes in the workstation ID are doubled so the ID stays one quoted literal
            // inside the filter string; a null ID is treated as empty.
            return GetColorBarList("WorkStationID<>'" + (LORMETROServer.Instance.WorkStationID ?? "").Replace("'", "''") + "'", "");
        }

        public static List<ColorBar> GetColorBarListFromThisWorkstation()
        {
            return GetColorBarList("WorkStationID = '" + (LORMETROServer.Instance.WorkStationID ?? "").Replace("'", "''") + "'", "");
        }

        /// <summary>
        /// Returns null, not an empty list, when the web service throws a WebException or gives no
        /// list; callers must tell that apart from an empty result. Other exception types are not
        /// caught here.
        /// </summary>
        public static List<ColorBar> GetColorBarList(string filter, string order)
        {
            List<ColorBar> ret = new List<ColorBar>();

            // Read list of color bars from WebService
            try
            {
                clsDBRecPrintControlStripe[] dbColorBarList = LORMETROServer.Instance.LORMETROWebService.GetPrintControlStripes(filter, order);
                if (dbColorBarList == null)
                    return null;
                foreach (clsDBRecPrintControlStripe dbColorBar in dbColorBarList)
                {
                    ColorBar cb = new ColorBar();
                    CopyDBColorBarToColorBar(cb, dbColorBar);
                    ret.Add(cb);
                }
            }
            catch(WebException ex)
            {
                m_lastException = ex;
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Returns false for a null bar, a null Guid, or a bar owned by another workstation; a bar
        /// with an empty WorkstationID is taken over by this workstation before saving.
        /// </summary>
        public static bool CreateColorBar(ColorBar colorbar)
        {
            if ((colorbar == null) || (colorbar.Guid == null))
                return false;

            // check if the color bar belongs to another workstation
            if ((colorbar.WorkstationID != "") && 
                (colorbar.WorkstationID != LORMETROServer.Instance.WorkStationID))
                return false;

            // make sure the color bar refers to the current workstation
            if (colorbar.WorkstationID == "")
                colorbar.WorkstationID = LORMETROServer.Instance.WorkStationID;

            // create new database object and insert data of the color bar object
            clsDBRecPrintControlStripe dbCB = new clsDBRecPrintControlStripe();
            // The record fields are initialised first, because the copy below writes through
            // dbCB.ID.Value and the other field objects.
            TSHelper.InitDBRec(dbCB);
            CopyColorBarToDBColorBar(dbCB, colorbar);

            // save color bar
            LORMETROServer.Instance.LORMETROWebService.SavePrintControlStripe(dbCB);

            return true;
        }

        /// <summary>
        /// Fills the given object in place and returns false when the service has no record with an
        /// ID for that Guid.
        /// </summary>
        public static bool ReadColorBar(ColorBar colorbar)
        {
            if ((colorbar == null) || (colorbar.Guid == null))
                return false;

            // read color bar from webservice
            clsDBRecPrintControlStripe dbCB = LORMETROServer.Instance.LORMETROWebService.GetPrintControlStripe(colorbar.Guid);
            if ((dbCB == null) || (dbCB.ID == null) || (dbCB.ID.Value == null))
                return false;

            // copy data of the color bar object
            CopyDBColorBarToColorBar(colorbar, dbCB);

            return true;
        }

        /// <summary>
        /// Only bars owned by this workstation can be updated; if no stored record is found, this
        /// falls through to CreateColorBar.
        /// </summary>
        public static bool UpdateColorBar(ColorBar colorbar)
        {
            if ((colorbar == null) || (colorbar.Guid == null))
                return false;

            // make sure the color bar belongs to the current workstation
            if (colorbar.WorkstationID != LORMETROServer.Instance.WorkStationID)
                return false;

            // read color bar from webservice
            clsDBRecPrintControlStripe dbCB = LORMETROServer.Instance.LORMETROWebService.GetPrintControlStripe(colorbar.Guid);
            if ((dbCB == null) || (dbCB.ID == null) || (dbCB.ID.Value == null))
                return CreateColorBar(colorbar);

            // update data of the color bar object
            CopyColorBarToDBColorBar(dbCB, colorbar);

            // save color bar
            LORMETROServer.Instance.LORMETROWebService.SavePrintControlStripe(dbCB);

            return true;
        }

        /// <summary>
        /// Unlike ReadColorBar, only a null record counts as missing here; a record whose ID is
        /// null would fail on dbCB.ID.Value.
        /// </summary>
        public static bool DeleteColorBar(ColorBar colorbar)
        {
            if ((colorbar == null) || (colorbar.Guid == null))
                return false;

            // make sure the color bar belongs to the current workstation
            if (colorbar.WorkstationID != LORMETROServer.Instance.WorkStationID)
                return false;

            // read color bar from webservice
            clsDBRecPrintControlStripe dbCB = LORMETROServer.Instance.LORMETROWebService.GetPrintControlStripe(colorbar.Guid);
            if (dbCB != null)
            {
                // delete object
                LORMETROServer.Instance.LORMETROWebService.DeletePrintControlStripe(dbCB.ID.Value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes strips of every workstation, not just this one. Returns false only when the
        /// service returns null; an empty array still returns true.
        /// </summary>
        public static bool DeleteAllColorBars()
        {
            clsDBRecPrintControlStripe[] dbCBs = LORMETROServer.Instance.LORMETROWebService.GetPrintControlStripes("", "");
            if (dbCBs == null)
                return false;

            if (dbCBs.Length > 0)
            {
                // remove each color bar;
                foreach (clsDBRecPrintControlStripe dbp in dbCBs)
                    LORMETROServer.Instance.LORMETROWebService.DeletePrintControlStripe(dbp.ID.Value);
            }

            return true;
        }

        public static bool DeleteAllColorBarsFromThisWorkstation()
        {
            // The filter is built by TSHelper.FilterWorkstationID here, while the list readers
            // above build their own quoted filter.
            clsDBRecPrintControlStripe[] dbColorBar = LORMETROServer.Instance.LORMETROWebService.GetPrintControlStripes(TSHelper.FilterWorkstationID(LORMETROServer.Instance.WorkStationID), "");
            if (dbColorBar == null)
                return false;

            if (dbColorBar.Length > 0)
            {
                // remove each color bar;
                foreach (clsDBRecPrintControlStripe dbp in dbColorBar)
                    LORMETROServer.Instance.LORMETROWebService.DeletePrintControlStripe(dbp.ID.Value);
            }

            return true;
        }
        
        private static void CopyColorBarToDBColorBar(clsDBRecPrintControlStripe dbColorBar, ColorBar colorbar)
        {
            ColorBarObject cbo = new ColorBarObject(colorbar);

            dbColorBar.ID.Value = colorbar.Guid;
            dbColorBar.WorkStationID.Value = colorbar.WorkstationID;
            dbColorBar.Name.Value = colorbar.Name;
            dbColorBar.Manufacturer.Value = colorbar.Manufacturer;
            dbColorBar.ColorCount.Value = colorbar.NumberOfColors;
            // FieldCount comes from the live patch list, while FieldData is serialised from
            // ColorBarObject built from the same bar.
            dbColorBar.FieldCount.Value = colorbar.Patches.List.Count;
            dbColorBar.FieldData.Value = TSHelper.StringListToXml( cbo.PatchStringArray);
            dbColorBar.FieldWidth.Value = colorbar.PatchWidth;
            dbColorBar.InkZoneWidth.Value = colorbar.ZoneWidth;
        }

        private static void CopyDBColorBarToColorBar(ColorBar colorbar, clsDBRecPrintControlStripe dbColorBar)
        {
            colorbar.Guid = dbColorBar.ID.Value;
            colorbar.WorkstationID = dbColorBar.WorkStationID.Value;
            colorbar.Name = dbColorBar.Name.Value;
            colorbar.Manufacturer = dbColorBar.Manufacturer.Value;
            colorbar.NumberOfColors = (int)dbColorBar.ColorCount.Value;
            colorbar.PatchWidth = (double)dbColorBar.FieldWidth.Value;
            // The height is read from FieldWidth, so after a round trip PatchHeight always equals
            // PatchWidth; no height is written in CopyColorBarToDBColorBar.
            colorbar.PatchHeight = (double)dbColorBar.FieldWidth.Value;
            colorbar.ZoneWidth = (double)dbColorBar.InkZoneWidth.Value;
            string[] flist = TSHelper.XmlToStringList(dbColorBar.FieldData.Value);
            // When the XML cannot be turned into a list, the existing Patches are kept unchanged.
            if( flist != null )
                colorbar.Patches = new StringList_p(flist);
        }
    }
}
