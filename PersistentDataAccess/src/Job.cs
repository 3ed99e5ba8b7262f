using PersistentData;

namespace PersistentDataAccess
{
    /// <summary>
    /// A job of the job catalogue (JobList_p): its name, the side being worked on, the OK sheet and
    /// colour bar of each side, its measurements and its printing units.
    /// </summary>
    public class Job : DataItem
    {
        public enum Side
        {
            Top = 0,
            Bottom = 1
        }

        private int m_activeSide;

        /// <summary>The job of the id in the job catalogue.</summary>
        public Job(int jobID) : base(((JobList_p)PersistentDataHandler.getDataNodeByName("JobList").PersistentData).Jobs[jobID])
        {
        }

        public string Name
        {
            get { return Get<string>("JobName", null); }
        }

        /// <summary>The side being worked on: 0 the top, 1 the bottom side.</summary>
        public int ActiveSide
        {
            get { return m_activeSide; }
            set { m_activeSide = value; }
        }

        /// <summary>The number of the measurement that is the side's OK sheet; 0 or less when the side has none.</summary>
        public int okSheetNumber(int side)
        {
            return Get(side == (int)Side.Top ? "OKSheetNoTop" : "OKSheetNoBottom", 0);
        }

        public int okSheetNumber(Side side)
        {
            return okSheetNumber((int)side);
        }

        /// <summary>The colour bar the active side is measured with.</summary>
        public ColorBar ColorbarOfActiveSide
        {
            get
            {
                string name = Get<string>(m_activeSide == (int)Side.Top ? "ColorBarTop" : "ColorBarBottom", null);
                ColorBar colorBar = ColorBarHandler.loadColorBarByName(name);
                if (colorBar == null)
                {
                    colorBar = new ColorBar();
                    colorBar.Name = name;
                }
                return colorBar;
            }
        }

        /// <summary>The measurements of a side.</summary>
        public ScanMeasurementList_p Measurements(Side side)
        {
            return (ScanMeasurementList_p)this[side == Side.Top ? "ScanMeasurementListTop" : "ScanMeasurementListBottom"];
        }

        /// <summary>The printing units, in the order of the press.</summary>
        public UnitValues_p Units
        {
            get { return (UnitValues_p)this["JobUnitValues"]; }
        }
    }
}
