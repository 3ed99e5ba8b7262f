/*
 * Holds the data of a single print job: names, dates, IDs, colour bar references, OK sheet numbers
 * and a turning position. Almost all properties just store their value. PressID is the exception:
 * setting it replaces SelectedPress with a new Press object. If the ID is non-empty, that object
 * gets the ID as its Guid and is passed to PressBL.ReadPress. Setting SelectedPress directly does
 * not change PressID, so the two stay matched only when PressID is set after SelectedPress.
 */
using System;

namespace ObdeDor
{
    public class LORMETROJob
    {
        private string m_Name;
        private string m_Comment;
        private string m_Customer;
        private string m_ColorValues;
        private DateTime m_Created;
        private DateTime m_Modified;
        private string m_ID;
        private string m_WorkstationID;
        private string m_PressID;
        private string m_ColorBarTop;
        private string m_ColorBarBottom;
        private int m_OKSheetNoTop;
        private int m_OKSheetNoBottom;
        private string m_PaperValues;
        private int m_TurningPos;
        /// <summary>
        /// Stays null until PressID or SelectedPress is first assigned.
        /// </summary>
        private PersistentDataAccess.Press m_SelectedPress = null;

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
   
        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }

        public string Customer
        {
            get { return m_Customer; }
            set { m_Customer = value; }
        }

        public string ColorValues
        {
            get { return m_ColorValues; }
            set { m_ColorValues = value; }
        }

        public DateTime Created
        {
            get { return m_Created; }
            set { m_Created = value; }
        }

        public DateTime Modified
        {
            get { return m_Modified; }
            set { m_Modified = value; }
        }

        public string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public string WorkstationID
        {
            get { return m_WorkstationID; }
            set { m_WorkstationID = value; }
        }

        public string PressID
        {
            get { return m_PressID; }
            set
            {
                // Each assignment drops the previous Press object, even when the same ID is set
                // again, and reads it from the service anew.
                m_PressID = value;
                // clear press object
                m_SelectedPress = new PersistentDataAccess.Press();
                // read press if ID was set
                if ((value != null) && (value != ""))
                {
                    // The ID is used as the Guid that PressBL.ReadPress receives; for a null or
                    // empty ID no read happens and SelectedPress stays an empty Press rather than
                    // null.
                    m_SelectedPress.Guid = value;
                    PressBL.ReadPress(m_SelectedPress);
                }
            }
        }

        public PersistentDataAccess.Press SelectedPress
        {
            get { return m_SelectedPress; }
            set { m_SelectedPress = value; }
        }

        public string ColorBarTop
        {
            get { return m_ColorBarTop; }
            set { m_ColorBarTop = value; }
        }

        public string ColorBarBottom
        {
            get { return m_ColorBarBottom; }
            set { m_ColorBarBottom = value; }
        }

        public int OKSheetNoTop
        {
            get { return m_OKSheetNoTop; }
            set { m_OKSheetNoTop = value; }
        }

        public int OKSheetNoBottom
        {
            get { return m_OKSheetNoBottom; }
            set { m_OKSheetNoBottom = value; }
        }

        public string PaperValues
        {
            get { return m_PaperValues; }
            set { m_PaperValues = value; }
        }

        public int TurningPos
        {
            get { return m_TurningPos; }
            set { m_TurningPos = value; }
        }
    }
}
