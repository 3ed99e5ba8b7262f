/*
 * Holds the stored values for one tree: an ordered list of per-unit values, a list of boolean
 * lists marking which measurements count for evaluation, two manual strip-number flags and two
 * first-measurement indices. Setting TreeID pushes the ID down to every unit in the list. The
 * PersistentValue setter copies another instance's state into this one and deletes the units it
 * replaces, and sometimes the old zone lists too. generateTransientMirror must run before
 * transientDataChanged or criticaltransientDataChanged, because both read the mirror it builds.
 * removeFromDataBase deletes through the object scope and falls back to SQL deletes keyed on the
 * tree ID.
 */
using PersistentData;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.OpenAccess;
using System.Diagnostics;
using System.Data.SqlClient;
using ICSharpCode.Core;

namespace PersistentData
{
    /// <summary>
    /// valuecontainer for the unitmeasurements
    /// </summary>
    [Persistent]
    public class UnitValues_p : IPersistable_p, ITransientMirror
    {
        /// <summary>
        /// transient mirror used for the datachange evaluation
        /// </summary>
        [Transient]
        private UnitValues_p m_transientValue = null;

        /// <summary>
        /// Stays -1 until a tree is assigned; clone sets it before adding any children.
        /// </summary>
        private int m_TreeID = -1;
        public int TreeID
        {
            get
            {
                return m_TreeID;
            }
            set
            {
                m_TreeID = value;
                // Only the units get the new ID here; the zone lists are realigned in the
                // ReportZonesArray setter, and only when a mirror exists.
                foreach (UnitBoundValues_p curUBV in UnitList)
                {
                    curUBV.TreeID = m_TreeID;
                }
            }
        }

        /// <summary>
        /// Order matters, because the mirror comparisons below pair units by list position.
        /// </summary>
        [Depend]
        private IList<UnitBoundValues_p> m_unitList = new List<UnitBoundValues_p>();
        public IList<UnitBoundValues_p> UnitList
        {
            get
            {
                return m_unitList;
            }
            set
            {
                m_unitList = value;
            }
        }

        private bool m_stripNrsTopManual = false;
        public bool StripNrsTopManual
        {
            get
            {
                return m_stripNrsTopManual;
            }
            set
            {
                m_stripNrsTopManual = value;
            }
        }

        private bool m_stripNrsBottomManual = false;
        public bool StripNrsBottomManual
        {
            get
            {
                return m_stripNrsBottomManual;
            }
            set
            {
                m_stripNrsBottomManual = value;
            }
        }

        /// <summary>
        /// Indicates the measurements that should be taken into account for evaluation.
        /// </summary>
        private IList<BoolList_p> m_reportZonesArray = null;
        public IList<BoolList_p> ReportZonesArray
        {
            // Returns a new list on every call, so adding to or removing from the result leaves
            // the stored list unchanged, though the BoolList_p elements are the same objects;
            // returns null while nothing has been assigned.
            get
            {
                if(m_reportZonesArray != null)
                {
                    List<BoolList_p> returnValue = new List<BoolList_p>();
                    foreach(BoolList_p curBL in m_reportZonesArray)
                    {
                        returnValue.Add(curBL);
                    }
                    return returnValue;
                }
                return null;
            }
            set
            {
                m_reportZonesArray = value;
                // Runs only when a mirror exists and the mirror's zones are set; it walks the
                // mirror's lists, not the value just assigned.
                if(m_reportZonesArray != null && this.TransientValue != null && ((UnitValues_p)TransientValue).m_reportZonesArray != null)
                {
                    foreach(BoolList_p curBL in ((UnitValues_p)TransientValue).m_reportZonesArray)
                    {
                        // The mirror built by generateTransientMirror shares these BoolList_p
                        // objects with this instance, so for example a list still carrying TreeID
                        // 5 under an instance with TreeID 7 is logged and moved to 7.
                        if(curBL != null && curBL.TreeID != m_TreeID)
                        {
                            Debug.WriteLine("ZoneArray ID: " + curBL.TreeID + "(" + m_TreeID + ")");
                            curBL.TreeID = m_TreeID;
                        }
                    }
                }
            }
        }

        private int m_firstMeasurementToEvaluateTop = 1;
        /// <summary>
        /// (OPTIONAL - default is 1) use this value if the first (3-top)measurementsshouldnottobeevaluated.
        /// </summary>
        public int FirstMeasurementToEvaluateTop
        {
            get
            {
                // A stored value of zero or below reads as 1; clone and the PersistentValue setter
                // copy the raw field, so a stored 0 is carried over unchanged and still reads as
                // 1.
                if(m_firstMeasurementToEvaluateTop <= 0)
                {
                    return 1;
                }
                else
                {
                    return m_firstMeasurementToEvaluateTop;
                }
            }
            set
            {
                // Only these two setters wrap the assignment in a transaction; the copy paths in
                // this class write the field directly and skip it.
                ObjectScopeProvider.BeginTransaction();
                m_firstMeasurementToEvaluateTop = value;
                ObjectScopeProvider.CommitTransaction();
            }
        }

        private int m_firstMeasurementToEvaluateBot = 1;
        /// <summary>
        /// (OPTIONAL - default is 1) use this value if the first(3-bot)measurementsshouldnottobeevaluated.
        /// </summary>
        public int FirstMeasurementToEvaluateBot
        {
            get
            {
                if(m_firstMeasurementToEvaluateBot <= 0)
                {
                    return 1;
                }
                else
                {
                    return m_firstMeasurementToEvaluateBot;
                }
            }
            set
            {
                ObjectScopeProvider.BeginTransaction();
                m_firstMeasurementToEvaluateBot = value;
                ObjectScopeProvider.CommitTransaction();
            }
        }

        /// <summary>
        /// empty ctor is needed for openaccess
        /// </summary>
        public UnitValues_p()
        {}

        #region IPersistable_p Member

        public object PersistentValue
        {
            get
            {
                // The persistent form is the instance itself, with no copy made.
                return this;
            }
            set
            {
                if(value is UnitValues_p)
                {
                    UnitValues_p persistentVersionOfMe = (UnitValues_p)value;
                    // When both instances share one list object, nothing is copied at all,
                    // including the zones, flags and first-measurement values.
                    if(!Object.ReferenceEquals(UnitList, persistentVersionOfMe.UnitList))
                    {
                        int index = 0;
                        foreach(UnitBoundValues_p curUBV in UnitList)
                        {
                            // A unit that is the same object at its position in the incoming list
                            // ends the update here, so a shared unit is never cleared or deleted.
                            if(index < persistentVersionOfMe.UnitList.Count && Object.ReferenceEquals(persistentVersionOfMe.UnitList[index], curUBV))
                            {
                                return;
                            }
                            index++;
                            // Each old unit is cleared and deleted before the list is refilled, so
                            // a unit that also appears at another position in the incoming list is
                            // still removed from the database.
                            curUBV.clearAll();
                            curUBV.removeFromDataBase();
                        }
                        UnitList.Clear();
                        // The incoming units are added as the same objects, not clones, so both
                        // instances then hold them.
                        foreach(UnitBoundValues_p curUBV in persistentVersionOfMe.UnitList)
                        {
                            UnitList.Add(curUBV);
                        }
                        // The old zone lists are deleted only if this instance has zones and
                        // either the incoming zones are null, or both are non-empty and they
                        // differ in count or in the length of their first list. For example, 4
                        // lists against 3 deletes the old ones, while 4 against 4 with first lists
                        // of 10 entries each only reassigns them.
                        if( ReportZonesArray != null && (persistentVersionOfMe.ReportZonesArray == null || 
                            (ReportZonesArray.Count > 0 && persistentVersionOfMe.ReportZonesArray.Count>0 && (ReportZonesArray.Count != persistentVersionOfMe.ReportZonesArray.Count ||
                            (persistentVersionOfMe.ReportZonesArray[0] != null && ReportZonesArray[0] != null && ReportZonesArray[0].List.Count != persistentVersionOfMe.ReportZonesArray[0].List.Count))) )){
                            // The getter returns a copy taken before the assignment, so the old
                            // lists can still be reached for deletion after the field is replaced.
                            IList<BoolList_p> localPersistentVersion = ReportZonesArray;
                            
                            // Going through the property runs the setter's TreeID alignment on the
                            // mirror's lists.
                            ReportZonesArray = persistentVersionOfMe.ReportZonesArray;
                           
                            foreach (BoolList_p curBoolList in localPersistentVersion)
                            {
                                if (curBoolList != null)
                                {
                                    curBoolList.removeFromDataBase();
                                }
                            }
                        }
                        else
                        {
                            ReportZonesArray = persistentVersionOfMe.ReportZonesArray;
                        }
                        // The four scalar values are copied after a transaction is begun here; the
                        // first-measurement fields are copied raw, without the getters' clamp to
                        // 1.
                        ObjectScopeProvider.BeginTransaction();
                        StripNrsTopManual = persistentVersionOfMe.StripNrsTopManual;
                        StripNrsBottomManual = persistentVersionOfMe.StripNrsBottomManual;
                        m_firstMeasurementToEvaluateTop = persistentVersionOfMe.m_firstMeasurementToEvaluateTop;
                        m_firstMeasurementToEvaluateBot = persistentVersionOfMe.m_firstMeasurementToEvaluateBot;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new instance under treeID. Units are copied only when cloneChildren is true,
        /// each with clone(false, treeID). Zone lists are always cloned with their children, and
        /// null entries are kept at their positions. The strip flags are not copied here;
        /// generateTransientMirror sets them on its clone afterwards.
        /// </summary>
        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            UnitValues_p clonedLongTermNumbers = new UnitValues_p();
            // Assigned while the clone's unit list is still empty, so the setter's loop has
            // nothing to update yet.
            clonedLongTermNumbers.TreeID = treeID;
            if(cloneChildren)
            {
                foreach(UnitBoundValues_p curUBV in this.UnitList)
                {
                    UnitBoundValues_p clonedCurUBV = (UnitBoundValues_p)curUBV.clone(false, treeID);
                    clonedLongTermNumbers.UnitList.Add(clonedCurUBV);
                }
            }
            if (this.ReportZonesArray != null)
            {
                // An empty zone list gives the clone a null ReportZonesArray rather than an empty
                // one.
                if (this.ReportZonesArray.Count > 0)
                {
                    List<BoolList_p> clonedReportZones = new List<BoolList_p>();
                    foreach (BoolList_p curBL in ReportZonesArray)
                    {
                        if (curBL != null)
                        {
                            clonedReportZones.Add((BoolList_p)curBL.clone(true, treeID));
                        }
                        else
                        {
                            clonedReportZones.Add(null);
                        }
                    }
                    clonedLongTermNumbers.ReportZonesArray = clonedReportZones;
                }
            }
            clonedLongTermNumbers.m_firstMeasurementToEvaluateTop = m_firstMeasurementToEvaluateTop;
            clonedLongTermNumbers.m_firstMeasurementToEvaluateBot = m_firstMeasurementToEvaluateBot;
            return clonedLongTermNumbers;
        }

        public bool removeFromDataBase()
        {
            bool deleteError = false;
            foreach (UnitBoundValues_p curUBV in UnitList)
            {
                // Extra data belonging to each unit is removed before this object is removed.
                curUBV.removeAdditionalDataFromDataBase();
            }
            
            try
            {
                // On an OpenAccessException the manual SQL path below runs instead; either way the
                // method returns true, and a failure in the SQL path throws rather than returning
                // false.
                ObjectScopeProvider.ObjectScope().Remove(this);
            }
            catch (OpenAccessException)
            {
                deleteError = true;
            }
            if (deleteError)
            {
                // OpenAccess may fail to delete a large number of objects in one go.
                // Thus, deletion must happen here manually.
                removeFromDataBaseManually();
            }
            return true;
        }

        private void removeFromDataBaseManually()
        {
            // Every statement below matches rows by this tree ID, so all rows stored under the
            // tree are removed, not only this instance's.
            int myTreeID = TreeID;

            try
            {
                // The statements run one after another on a connection opened here, with no
                // explicit transaction, so rows deleted before a failing statement stay deleted.
                using (SqlConnection sqlCon = new SqlConnection(ObjectScopeProvider.ConnectionString))
                {
                    sqlCon.Open();
                    // Removes the entries of zone lists linked to this tree's unit values; this
                    // has to run while the link table it selects through still exists.
                    string sqlTxt = "DELETE FROM dbo.bool_list_p_m_list Where bool_list_p_id IN (select bool_list_p_id from dbo.unit_values_p_bool_list_p ";
                    sqlTxt += "where unit_values_p_id in (select unit_values_p_id from dbo.unit_values_p where m__tree_i_d = @treeID))";
                    SqlCommand deleteCmd = new SqlCommand(sqlTxt, sqlCon);
                    deleteCmd.Parameters.AddWithValue("@treeID", myTreeID);
                    int rowsAffected = deleteCmd.ExecuteNonQuery();

                    // Removes the entries of the four double lists referenced by this tree's
                    // units; it reads unit_bound_values_p, so it has to come before the units are
                    // deleted.
                    sqlTxt = "DELETE FROM dbo.double_list_p_m_list Where double_list_p_id IN (";
                    sqlTxt += "select m__l_vl_trgts_double_list_p_id from dbo.unit_bound_values_p where m__tree_i_d = @treeID union ";
                    sqlTxt += "select m__vl_targets_double_list_p_id from dbo.unit_bound_values_p where m__tree_i_d = @treeID union ";
                    sqlTxt += "select m_b_vl_trgets_double_list_p_id from dbo.unit_bound_values_p where m__tree_i_d = @treeID union ";
                    sqlTxt += "select m_dnsty_trgts_double_list_p_id from dbo.unit_bound_values_p where m__tree_i_d = @treeID)";
                    deleteCmd = new SqlCommand(sqlTxt, sqlCon);
                    deleteCmd.Parameters.AddWithValue("@treeID", myTreeID);
                    rowsAffected = deleteCmd.ExecuteNonQuery();
                    
                    // Link rows between unit values and units go before either side, since they
                    // select through unit_values_p.
                    sqlTxt = "DELETE from dbo.unt_vles_p_unit_bound_values_p where unit_values_p_id in ";
                    sqlTxt += "(select unit_values_p_id from dbo.unit_values_p where m__tree_i_d = @treeID)";
                    deleteCmd = new SqlCommand(sqlTxt, sqlCon);
                    deleteCmd.Parameters.AddWithValue("@treeID", myTreeID);
                    rowsAffected = deleteCmd.ExecuteNonQuery();
                    
                    sqlTxt = "DELETE from dbo.unit_bound_values_p where m__tree_i_d = @treeID";
                    deleteCmd = new SqlCommand(sqlTxt, sqlCon);
                    deleteCmd.Parameters.AddWithValue("@treeID", myTreeID);
                    rowsAffected = deleteCmd.ExecuteNonQuery();
                    
                    // Link rows to zone lists go next, while unit_values_p can still be used to
                    // find them.
                    sqlTxt = "DELETE from dbo.unit_values_p_bool_list_p where unit_values_p_id in ";
                    sqlTxt += "(select unit_values_p_id from dbo.unit_values_p where m__tree_i_d = @treeID)";
                    deleteCmd = new SqlCommand(sqlTxt, sqlCon);
                    deleteCmd.Parameters.AddWithValue("@treeID", myTreeID);
                    rowsAffected = deleteCmd.ExecuteNonQuery();
                    
                    // The unit values rows are deleted only after every statement that selects
                    // from them.
                    sqlTxt = "DELETE from dbo.unit_values_p where m__tree_i_d = @treeID";
                    deleteCmd = new SqlCommand(sqlTxt, sqlCon);
                    deleteCmd.Parameters.AddWithValue("@treeID", myTreeID);
                    rowsAffected = deleteCmd.ExecuteNonQuery();
                 
                    // A second pass takes the entries of any zone list stored under this tree ID,
                    // including lists the first statement did not reach through the link table.
                    sqlTxt = "DELETE from dbo.bool_list_p_m_list where bool_list_p_id in (select bool_list_p_id from dbo.bool_list_p where m__tree_i_d = @treeID)";
                    deleteCmd = new SqlCommand(sqlTxt, sqlCon);
                    deleteCmd.Parameters.AddWithValue("@treeID", myTreeID);
                    rowsAffected = deleteCmd.ExecuteNonQuery();
                    
                    sqlTxt = "DELETE from dbo.unit_values_p_bool_list_p where bool_list_p_id in (select bool_list_p_id from dbo.bool_list_p where m__tree_i_d = @treeID)";
                    deleteCmd = new SqlCommand(sqlTxt, sqlCon);
                    deleteCmd.Parameters.AddWithValue("@treeID", myTreeID);
                    rowsAffected = deleteCmd.ExecuteNonQuery();
                    
                    sqlTxt = "DELETE from dbo.bool_list_p where m__tree_i_d = @treeID";
                    deleteCmd = new SqlCommand(sqlTxt, sqlCon);
                    deleteCmd.Parameters.AddWithValue("@treeID", myTreeID);
                    rowsAffected = deleteCmd.ExecuteNonQuery();
                }
            }
            catch (SqlException e)
            {
                // The stack trace is logged, then the exception is thrown on to the caller.
                LoggingService.Error("Failed to delete UnitValues_p from database!\n" + e.StackTrace);
                throw e;
            }
        }

        #endregion

        #region dataChanged

        public IPersistable_p TransientValue
        {
            get
            {
                // Null until generateTransientMirror has run.
                return this.m_transientValue;
            }
        }

        /// <summary>
        /// goes with dataChange.. generates a transientmirror for datachangeevaluation
        /// </summary>
        public void generateTransientMirror()
        {
            // The clone copies the units with clone(false), and each live unit is then bound to
            // its copy at the same index.
            m_transientValue = (UnitValues_p)this.clone(true, m_TreeID);
            int curUnitIndex = 0;
            foreach (UnitBoundValues_p curUnitValue in UnitList)
            {
                curUnitValue.TransientValue = m_transientValue.UnitList[curUnitIndex];
                curUnitIndex++;
            }
            // Replaces the clone's deep-copied zones with a list holding this instance's own
            // BoolList_p objects, so zone edits show up in both and the setter later realigns
            // their TreeID. The mirror has no mirror of its own, so this assignment skips the
            // setter's realignment.
            m_transientValue.ReportZonesArray = this.ReportZonesArray;
            m_transientValue.StripNrsTopManual = this.StripNrsTopManual;
            m_transientValue.StripNrsBottomManual = this.StripNrsBottomManual;
            m_transientValue.m_firstMeasurementToEvaluateTop = m_firstMeasurementToEvaluateTop;
            m_transientValue.m_firstMeasurementToEvaluateBot = m_firstMeasurementToEvaluateBot;
        }
        
        /// <summary>
        /// datachange (between transientmirror and us)
        /// </summary>
        /// <returns>has the data been changed?</returns>
        public bool transientDataChanged()
        {
            // Needs generateTransientMirror to have run first. A change in unit count is reported
            // at once; otherwise each unit is checked against its mirror at the same position.
            // Zones, flags and first-measurement values are not compared.
            if(UnitList.Count != m_transientValue.UnitList.Count)
            {
                return true;
            }
            int curIndex = 0;
            foreach (UnitBoundValues_p curUnitValue in UnitList)
            {
                // Each unit is bound to its counterpart again before being asked, so the pairing
                // follows the current positions.
                curUnitValue.TransientValue = m_transientValue.UnitList[curIndex];
                if (curUnitValue.transientDataChanged())
                {
                    return true;
                }
                curIndex++;
            }
            return false;
        }

        /// <summary>
        /// datachange (between transientmirror and us) considering only critical prints
        /// </summary>
        /// <returns>has the data been changed?</returns>
        public bool criticaltransientDataChanged(bool topside, int reversingpos)
        {
            // Compares only InkID by position. With reversingpos 3 and topside true, indices 0 to
            // 2 are checked; with topside false, index 3 onward. With reversingpos 0 and topside
            // false the result is always false. Any other reversingpos of zero or below checks
            // every position.
            if(reversingpos == 0 && !topside)
            {
                return false;
            }
            if(UnitList.Count != m_transientValue.UnitList.Count)
            {
                return true;
            }
            for(int curIndex = 0; curIndex < UnitList.Count; curIndex++)
            {
                if(reversingpos > 0)
                {
                    //Reverse case
                    if(topside)
                    {
                        // Indices from reversingpos onward belong to the other side, so the loop
                        // ends here.
                        if(curIndex >= reversingpos)
                            break;
                        if(UnitList[curIndex].InkID != m_transientValue.UnitList[curIndex].InkID)
                            return true;
                    }
                    else
                    {
                        // The top-side indices are skipped when the bottom side is checked.
                        if(curIndex < reversingpos)
                            continue;
                        if(UnitList[curIndex].InkID != m_transientValue.UnitList[curIndex].InkID)
                            return true;
                    }
                }
                else
                {
                    if(UnitList[curIndex].InkID != m_transientValue.UnitList[curIndex].InkID)
                        return true;
                }
            }

            return false;
        }

        #endregion
    }
}
