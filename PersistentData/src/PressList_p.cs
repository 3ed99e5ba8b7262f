/*
 * Keeps a persistent map from press IDs to each press's root data container, stored through
 * Telerik OpenAccess. Adding or removing an entry runs inside a transaction that is begun and
 * committed on ObjectScopeProvider. A removal then deletes the press's rows directly with SQL,
 * using ObjectScopeProvider's connection string, and passes the ID to
 * PersistentDataHandler.removeDataContainerID. New IDs come from PersistentDataHandler, names are
 * read from each press's "PressName" node, and a separate query lists IDs straight from the map
 * table rather than from the in-memory dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using PersistentData;

namespace PersistentData
{
    [Telerik.OpenAccess.Persistent()]
    public class PressList_p : IPersistable_p
    {
        /// <summary>
        /// The key is the press ID; deletePressFromDB treats the same number as the tree ID of that
        /// press's containers and data holders.
        /// </summary>
        private IDictionary<int, DataContainer_p> m_presses = new Dictionary
                                                      <int, DataContainer_p>();

        public IDictionary<int, DataContainer_p> Presses
        {
            get { return m_presses; }
        }

        public PressList_p()
        {
        }

        /// <summary>
        /// A duplicate ID is logged and reported as false instead of throwing; otherwise the insert
        /// is committed at once in its own transaction.
        /// </summary>
        public bool addPress(int pressID, DataContainer_p newPress)
        {
            if(idExists(pressID))
            {
                ICSharpCode.Core.LoggingService.Warn("Failed to add press. PressID already exists");
                return false;
            }
            ObjectScopeProvider.BeginTransaction();            
            m_presses.Add(pressID, newPress);
            ObjectScopeProvider.CommitTransaction();
            return true;
        }

        /// <summary>
        /// The dictionary entry is committed as removed before the SQL cleanup runs, so an
        /// SqlException from the cleanup reaches the caller after the press is already gone from
        /// the list.
        /// </summary>
        public bool deletePress(int pressID)
        {
            if(!idExists(pressID))
            {
                ICSharpCode.Core.LoggingService.Warn("Failed to remove press. PressID doesn't exist");
                return false;
            }
            ObjectScopeProvider.BeginTransaction();
            m_presses.Remove(pressID);
            ObjectScopeProvider.CommitTransaction();

            deletePressFromDB(pressID);        
            
            return true;
        }

        private void deletePressFromDB(int pressID)
        {
            try
            {
                using(SqlConnection connection = new SqlConnection(ObjectScopeProvider.ConnectionString))
                {
                    connection.Open();
                    // Format "G" gives plain decimal digits, e.g. 42 becomes "42".
                    string pressIDValue = pressID.ToString("G");
                    //Delete containers
                    string deleteCommand = "DELETE FROM dt_cntainer_p_data_container_p WHERE data_container_p_id IN (SELECT m_parent_data_container_p_id FROM data_container_p WHERE m__tree_i_d = @pressID)";
                    // The link rows are deleted first because their subquery finds containers
                    // through data_container_p, which is emptied two statements later.
                    string stringToExecute = deleteCommand;
                    SqlCommand cmd = new SqlCommand(stringToExecute, connection);                    
                    cmd.Parameters.AddWithValue("@pressID", pressIDValue);
                    int tmp = cmd.ExecuteNonQuery(); 
                    Console.WriteLine("Deleted containers : " + tmp);

                    stringToExecute = "DELETE FROM press_list_p_m_presses WHERE mapkey = @pressID";                    
                    cmd = new SqlCommand(stringToExecute, connection);
                    cmd.Parameters.AddWithValue("@pressID", pressIDValue);
                    tmp = cmd.ExecuteNonQuery(); 

                    stringToExecute = "DELETE FROM data_container_p WHERE m__tree_i_d = @pressID";
                    cmd = new SqlCommand(stringToExecute, connection);                    
                    cmd.Parameters.AddWithValue("@pressID", pressIDValue);
                    tmp = cmd.ExecuteNonQuery(); 
                    Console.WriteLine("Deleted containers : " + tmp);

                    stringToExecute = "DELETE FROM persistent_data_holder_p WHERE m_tree_i_d = @pressID";
                    cmd = new SqlCommand(stringToExecute, connection);
                    cmd.Parameters.AddWithValue("@pressID", pressIDValue);
                    tmp = cmd.ExecuteNonQuery();                    
                    Console.WriteLine("Deleted dataholders : " + tmp);
                }
                // Reached only when all four deletes succeed; an SqlException skips it.
                PersistentDataHandler.removeDataContainerID(pressID);
            }
            catch (SqlException e)
            {
                // The exception is logged and rethrown to the caller.
                ICSharpCode.Core.LoggingService.Error("Failed to delete press!\n" + e.StackTrace);
                throw e;
            }            
        }

        /// <summary>
        /// When the lookup chain hits a null, that press is logged and skipped, so the result can
        /// be shorter than Presses and its positions need not match the dictionary's order.
        /// </summary>
        public ArrayList getNames()
        {
            ArrayList retval = new ArrayList();
            foreach (var item in Presses)
            {
                try
                {
                    retval.Add((string)PersistentDataHandler.getDataNodeByName("PressName", item.Value).PersistentData.PersistentValue);
                }
                catch(NullReferenceException)
                {
                    ICSharpCode.Core.LoggingService.Warn("Failed to load Press with ID: " + item.Key);
                }
                
            }            
            return retval;
        }

        /// <summary>
        /// Reads committed database rows, not m_presses, so the result can differ from Presses;
        /// mapkey values come back sorted ascending, e.g. 7, 3, 12 gives 3, 7, 12.
        /// </summary>
        public ArrayList getPressIDListFromDB()
        {
            ArrayList retval = new ArrayList();
            using (SqlConnection connection = new SqlConnection(ObjectScopeProvider.ConnectionString))
            {
                connection.Open();                              
                String stringtoexecute = "SELECT * FROM press_list_p_m_presses";
                SqlCommand cmd = new SqlCommand(stringtoexecute, connection);
                SqlDataAdapter MyAdapter = new SqlDataAdapter(cmd);
                DataSet TempDataset = new DataSet();
                MyAdapter.Fill(TempDataset);
                foreach (DataRow Row in TempDataset.Tables[0].Rows)
                {
                    retval.Add(Row["mapkey"]);
                }
            }            
            retval.Sort();
            return retval;
        }

        public bool idExists(int pressID)
         {
             // A linear scan over the keys.
             foreach(int key in m_presses.Keys)
             {
                 if(pressID == key)
                 {
                     return true;
                 }
             }
          return false;
         }

        /// <summary>
        /// The ID is not checked against this dictionary here; addPress rejects it if it is already
        /// present.
        /// </summary>
        public int getNewID()
        {
            return PersistentDataHandler.getNewDataContainerID();
        }

        /// <summary>
        /// Returns null when the ID is absent.
        /// </summary>
        public DataContainer_p getByID(int ID)
        {            
            if (idExists(ID))
            {
                foreach (var item in m_presses)
                {
                    if (item.Key == ID)
                    {
                        return item.Value;
                    }
                }
            }
            return null;
        }

        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            // The new list holds the same container instances under the same keys, and each
            // addPress call opens and commits its own transaction.
            PressList_p newPressList = new PressList_p();                    
            foreach(var item in Presses)
            {
                newPressList.addPress(item.Key, item.Value);
            }                        
            return newPressList;
        }

        public object PersistentValue
        {
            get
            {
                return m_presses;
            }
            set
            {
                // The cast requires a concrete Dictionary<int, DataContainer_p>; any other
                // IDictionary implementation throws InvalidCastException.
                m_presses = (Dictionary<int, DataContainer_p>) value;
            }
        }
        
        /// <summary>
        /// Returns true without touching the database; press rows are deleted through deletePress.
        /// </summary>
        public bool removeFromDataBase()
        {
            return true;
        }
    }
}
