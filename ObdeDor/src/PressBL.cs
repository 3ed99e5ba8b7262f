using System;
using System.Collections.Generic;
using System.Net;
using PersistentDataAccess;
using ObdeDor.TKExPressoServer;

namespace ObdeDor
{
    /// <summary>
    /// Business logic for presses stored by the database web service; it has the same workstation
    /// scoping and error reporting as ColorBarBL.
    /// </summary>
    public static class PressBL
    {
        /// <summary>
        /// Only the list reader sets this, and only on a WebException; it is never cleared.
        /// </summary>
        private static Exception m_lastException;
        public static Exception LastException
        {
            get { return m_lastException; }
        }

        public static List<Press> GetPressListFromThisWorkstation()
        {
            return GetPressList("WorkStationID = '" + (LORMETROServer.Instance.WorkStationID ?? "").Replace("'", "''") + "'", "");
        }

        /// <summary>
        /// Returns null, not an empty list, when the web service throws a WebException or gives no
        /// list.
        /// </summary>
        private static List<Press> GetPressList(string filter, string order)
        {
            List<Press> ret = new List<Press>();

            // Read list of presses from WebService
            try
            {
                clsDBRecPress[] dbPressList = LORMETROServer.Instance.LORMETROWebService.GetPresses(filter, order);
                if (dbPressList == null)
                    return null;
                foreach (clsDBRecPress dbPress in dbPressList)
                {
                    Press press = new Press();
                    CopyDBPressToPress(press, dbPress);
                    ret.Add(press);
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
        /// Returns false for a null press, a null Guid, or a press owned by another workstation; a
        /// press with an empty WorkstationID is taken over by this workstation before saving.
        /// </summary>
        public static bool CreatePress(Press press)
        {
            if ((press == null) || (press.Guid == null))
                return false;

            // check if the press belongs to another workstation
            if ((press.WorkstationID != "") &&
                (press.WorkstationID != LORMETROServer.Instance.WorkStationID))
                return false;

            // make sure the press refers to the current workstation
            if (press.WorkstationID == "")
                press.WorkstationID = LORMETROServer.Instance.WorkStationID;

            // create new database object and insert data of the press object
            clsDBRecPress dbPress = new clsDBRecPress();
            TSHelper.InitDBRec(dbPress);
            CopyPressToDBPress(dbPress, press);

            // save press
            LORMETROServer.Instance.LORMETROWebService.SavePress(dbPress);

            return true;
        }

        /// <summary>
        /// Fills the given object in place and returns false when the service has no record for
        /// that Guid.
        /// </summary>
        public static bool ReadPress(Press press)
        {
            if ((press == null) || (press.Guid == null))
                return false;

            // read press from webservice
            clsDBRecPress dbPress = LORMETROServer.Instance.LORMETROWebService.GetPress(press.Guid);
            if ((dbPress == null) || (dbPress.ID == null) || (dbPress.ID.Value == null))
                return false;

            // copy data of the press object
            CopyDBPressToPress(press, dbPress);

            return true;
        }

        /// <summary>
        /// Only presses owned by this workstation can be updated; if no stored record is found,
        /// this falls through to CreatePress.
        /// </summary>
        public static bool UpdatePress(Press press)
        {
            if ((press == null) || (press.Guid == null))
                return false;

            // make sure the press belongs to the current workstation
            if (press.WorkstationID != LORMETROServer.Instance.WorkStationID)
                return false;

            // read press from webservice
            clsDBRecPress dbPress = LORMETROServer.Instance.LORMETROWebService.GetPress(press.Guid);
            if ((dbPress == null) || (dbPress.ID == null) || (dbPress.ID.Value == null))
                return CreatePress(press);

            // update data of the press object
            CopyPressToDBPress(dbPress, press);

            // save press
            LORMETROServer.Instance.LORMETROWebService.SavePress(dbPress);

            return true;
        }

        public static bool DeletePress(Press press)
        {
            if ((press == null) || (press.Guid == null))
                return false;

            // make sure the press belongs to the current workstation
            if (press.WorkstationID != LORMETROServer.Instance.WorkStationID)
                return false;

            // read press from webservice
            clsDBRecPress dbPress = LORMETROServer.Instance.LORMETROWebService.GetPress(press.Guid);
            if (dbPress != null)
            {
                // delete object
                LORMETROServer.Instance.LORMETROWebService.DeletePress(dbPress.ID.Value);
                return true;
            }

            return false;
        }

        private static void CopyPressToDBPress(clsDBRecPress dbPress, Press press)
        {
            dbPress.ID.Value = press.Guid;
            dbPress.WorkStationID.Value = press.WorkstationID;
            dbPress.Name.Value = press.Name;
            dbPress.CreatedAt.Value = press.Created;
            dbPress.ModifiedAt.Value = press.Modified;
        }

        private static void CopyDBPressToPress(Press press, clsDBRecPress dbPress)
        {
            press.Guid = dbPress.ID.Value;
            press.WorkstationID = dbPress.WorkStationID.Value;
            press.Name = dbPress.Name.Value;
            if (dbPress.CreatedAt.Value.HasValue)
                press.Created = dbPress.CreatedAt.Value.Value;
            if (dbPress.ModifiedAt.Value.HasValue)
                press.Modified = dbPress.ModifiedAt.Value.Value;
        }
    }
}
