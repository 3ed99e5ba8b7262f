/*
 * Keeps an ordered, persisted list of scan measurements tagged with a tree id, and removes those
 * measurements either one at a time through the object scope or all at once with raw SQL. Single
 * removals remove the entry from the ObjectScopeProvider scope and from the in-memory list inside
 * one transaction. Bulk removal runs a fixed series of DELETE statements keyed on TreeID. Element
 * rows of list tables go before their owning list rows, and link rows go before zone and
 * measurement rows. deleteAllScanMeasurements can negate TreeID before that series runs, so the
 * statements then match the negated id. The PersistentValue setter merges another list's entries
 * into this one, and clone builds a new list stamped with a caller-supplied tree id.
 */
using PersistentData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Telerik.OpenAccess;
using Base;


namespace PersistentData
{
    [Persistent()]
    public class ScanMeasurementList_p : IPersistable_p
    {
        /// <summary>
        /// -1 marks a list with no tree yet; deleteAllScanMeasurements negates only values above
        /// zero, so an id it has flipped stays negative.
        /// </summary>
        private int m_TreeID = -1;
        [Depend()]
        private IList<ScanMeasurement_p> m_scanMeasurements = new List<ScanMeasurement_p>();

        /// <summary>
        /// The id in the database
        /// </summary>
        public int TreeID { get => m_TreeID; set => m_TreeID = value; }
        /// <summary>
        /// Only a getter, but the returned list is the live field, so callers such as clone can add
        /// to it directly without going through addMeasurement.
        /// </summary>
        public IList<ScanMeasurement_p> ScanMeasurements { get => m_scanMeasurements; }

        public ScanMeasurementList_p()
        {

        }

        /// <summary>
        /// Appends in memory only; no transaction is opened here.
        /// </summary>
        public void addMeasurement(ScanMeasurement_p measurement)
        {
            m_scanMeasurements.Add(measurement);
        }

        /// <summary>
        /// nrToDelete is one-based: passing 1 removes element 0. This overload always shows the
        /// progress indicator.
        /// </summary>
        public void removeMeasurement(int nrToDelete)
        {
            removeMeasurement(nrToDelete, false);
        }

        /// <summary>
        /// silent skips only starting the progress indicator; the finally block calls
        /// ProgressCtrl.stop in both cases. A nrToDelete outside 1..Count makes the indexer throw
        /// after BeginTransaction has run.
        /// </summary>
        public void removeMeasurement(int nrToDelete, bool silent)
        {
            if (!silent)
            {
                ProgressCtrl.start(ICSharpCode.Core.ExtStringParser.Parse("${res:ZalterixGUI.ProgressDelete}"));
            }
            try
            {
                ObjectScopeProvider.BeginTransaction();
                // Both lines read index nrToDelete - 1, so the scope removal must come before the
                // list removal, which shifts later elements down. For example, with 3 entries and
                // nrToDelete = 2, element 1 is removed from the scope and then from the list.
                ObjectScopeProvider.ObjectScope().Remove(m_scanMeasurements[nrToDelete - 1]);
                m_scanMeasurements.Remove(m_scanMeasurements[nrToDelete - 1]);
                ObjectScopeProvider.CommitTransaction();
            }
            finally
            {
                ProgressCtrl.stop();
            }
        }

        /// <summary>
        /// When isTopSide is false and the id is positive, the id is negated and committed first,
        /// e.g. 7 becomes -7. The SQL cleanup below then uses -7. The list row itself is kept
        /// because false is passed as deleteList.
        /// </summary>
        public void deleteAllScanMeasurements(bool isTopSide)
        {
            if (!isTopSide && m_TreeID > 0)
            {
                ObjectScopeProvider.BeginTransaction();
                m_TreeID = -m_TreeID;
                ObjectScopeProvider.CommitTransaction();
            }
            this.removeMeasurementsFromDB(false);
            ObjectScopeProvider.BeginTransaction();
            // The in-memory list is cleared inside its own transaction, after the SQL deletes have
            // run on a separate connection.
            m_scanMeasurements.Clear();
            ObjectScopeProvider.CommitTransaction();
        }
        ///<summary>
        ///Getter is used to save attached objects
        ///Setter is used to fill the object from db
        ///</summary>
        public Object PersistentValue
        {
            get => this;
            // Merges rather than replaces: existing entries stay and the other list's entries are
            // appended. Null and values of other types fall through the is check and change
            // nothing.
            set
            {
                if (value is ScanMeasurementList_p)
                {
                    // Without this guard a self-assignment would duplicate every entry: a list of
                    // 3 would grow to 6, because the count is taken once before the loop appends.
                    if (object.ReferenceEquals(this, value))
                        return;
                    ScanMeasurementList_p LI = value as ScanMeasurementList_p;
                    int numOfScanElements = LI.ScanMeasurements.Count;
                    for (int i = 0; i < numOfScanElements; i++)
                    {
                        this.m_scanMeasurements.Add(LI.m_scanMeasurements[i]);
                    }
                }
            }
        }

        /**
         * @brief clone makes a copy of this object
         * @param cloneChildren
         * @param treeID
         */
        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            // The clone gets the given treeID, not this list's TreeID. With cloneChildren false it
            // starts empty instead of sharing entries. With true, each measurement is cloned
            // recursively under the same treeID.
            ScanMeasurementList_p clone = new ScanMeasurementList_p();
            clone.TreeID = treeID;
            if (cloneChildren)
            {
                foreach (ScanMeasurement_p measurement in ScanMeasurements)
                {
                    clone.ScanMeasurements.Add((ScanMeasurement_p)measurement.clone(cloneChildren, treeID));
                }
            }
            return clone;
        }

        public bool removeFromDataBase()
        {
            removeMeasurementsFromDB(true);
            // Always reports true. removeMeasurementsFromDB logs SqlExceptions instead of throwing
            // them.
            return true;
        }

        /// <summary>
        /// Each statement formats TreeID with "G" into a quoted literal, e.g. 42 becomes '42'. The
        /// success values returned by execCommand are assigned but never read. deleteList decides
        /// whether the scan_measurement_list_p row is deleted too.
        /// </summary>
        private void removeMeasurementsFromDB(bool deleteList)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(ObjectScopeProvider.ConnectionString))
                {
                    connection.Open();
                    String commandstring;
                    String query;
                    SqlCommand command;
                    int success;

                    // Removes element rows of the double lists that zone rows of this tree
                    // reference through this column. It has to run while the zone rows still
                    // exist, because the subquery reads them.
                    commandstring = "DELETE FROM double_list_p_m_list WHERE double_list_p_id IN (SELECT m_dnsty_vlues_double_list_p_id FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    // Deletes this tree's double_list_p rows, except those that four columns of
                    // unit_bound_values_p for the same tree still reference, so those lists
                    // survive.
                    query = string.Format("DELETE FROM double_list_p WHERE m__tree_i_d = '{0:G}'", TreeID);
                    query += string.Format(" and double_list_p_id not IN(SELECT m_dnsty_trgts_double_list_p_id FROM unit_bound_values_p WHERE(m__tree_i_d = '{0:G}'))", TreeID);
                    query += string.Format(" and double_list_p_id not IN(SELECT m__l_vl_trgts_double_list_p_id FROM unit_bound_values_p WHERE(m__tree_i_d = '{0:G}'))", TreeID);
                    query += string.Format(" and double_list_p_id not IN(SELECT m__vl_targets_double_list_p_id FROM unit_bound_values_p WHERE(m__tree_i_d = '{0:G}'))", TreeID);
                    query += string.Format(" and double_list_p_id not IN(SELECT m_b_vl_trgets_double_list_p_id FROM unit_bound_values_p WHERE(m__tree_i_d = '{0:G}'))", TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    // Bool lists follow the same order: element rows first, found through zone
                    // rows.
                    commandstring = "DELETE FROM bool_list_p_m_list WHERE bool_list_p_id IN (SELECT bool_list_p_id FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    // Parent bool list rows of the tree are deleted unless
                    // unit_values_p_bool_list_p still links them for the same tree.
                    commandstring = "DELETE FROM bool_list_p WHERE (m__tree_i_d = '{0:G}' AND (bool_list_p_id NOT IN(";
                    commandstring += " SELECT bool_list_p_id FROM unit_values_p_bool_list_p WHERE m__tree_i_d = '{0:G}')))";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    commandstring = "DELETE FROM integer_list_p_m_list WHERE integer_list_p_id IN (SELECT integer_list_p_id FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    // Integer and string lists of the tree are deleted without any exclusion, each
                    // right after its element rows.
                    query = string.Format("DELETE FROM integer_list_p WHERE m__tree_i_d = '{0:G}'", TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    commandstring = "DELETE FROM string_list_p_m_list WHERE string_list_p_id IN (SELECT string_list_p_id FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    query = string.Format("DELETE FROM string_list_p WHERE m__tree_i_d = '{0:G}'", TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    // These later statements clear element rows for the zones' other double-list
                    // columns. Zone rows are deleted further down, so these subqueries can still
                    // resolve the ids.
                    commandstring = "DELETE FROM double_list_p_m_list WHERE double_list_p_id IN (SELECT m__x_values_double_list_p_id FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    commandstring = "DELETE FROM double_list_p_m_list WHERE double_list_p_id IN (SELECT m__y_values_double_list_p_id FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    commandstring = "DELETE FROM double_list_p_m_list WHERE double_list_p_id IN (SELECT m__z_values_double_list_p_id FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    commandstring = "DELETE FROM double_list_p_m_list WHERE double_list_p_id IN (SELECT m_clr_gd_bst_d_duble_list_p_id FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    commandstring = "DELETE FROM double_list_p_m_list WHERE double_list_p_id IN (SELECT m_clr_gd_dnsts_duble_list_p_id FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    commandstring = "DELETE FROM double_list_p_m_list WHERE double_list_p_id IN (SELECT m_spctrl_vles_double_list_p_id FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    // Link rows that join measurements to zones, and lists to measurements, are
                    // removed before the zone and measurement rows they point to.
                    commandstring = "DELETE FROM scn_msrmnt_p_scn_msrmnt_zone_p WHERE scan_measurement_p_id IN (SELECT scan_measurement_p_id FROM scan_measurement_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);


                    commandstring = "DELETE FROM scn_msrmnt_lst_p_scn_msrment_p WHERE scan_measurement_p_id IN (SELECT scan_measurement_p_id FROM scan_measurement_p WHERE m__tree_i_d = '{0:G}')";
                    query = string.Format(commandstring, TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    // Zones are deleted before measurements, after every statement whose subquery
                    // reads scan_measurement_zone_p.
                    query = string.Format("DELETE FROM scan_measurement_zone_p WHERE m__tree_i_d = '{0:G}'", TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);

                    query = string.Format("DELETE FROM scan_measurement_p WHERE m__tree_i_d = '{0:G}'", TreeID);
                    command = new SqlCommand(query, connection);
                    success = ObjectScopeProvider.execCommand(command);


                    // Only removeFromDataBase passes true, so only that path deletes the list row;
                    // deleteAllScanMeasurements keeps it.
                    if (deleteList)
                    {
                        query = string.Format("DELETE FROM scan_measurement_list_p WHERE m__tree_i_d = '{0:G}'", TreeID);
                        command = new SqlCommand(query, connection);
                        success = ObjectScopeProvider.execCommand(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is caught here; other exceptions propagate. Statements that
                // ran before the failing one are not undone in this method.
                ICSharpCode.Core.LoggingService.Error("Failed to delete measurement list from DB!" + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace);
            }

        }
    }
}
