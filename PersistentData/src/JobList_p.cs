/*
 * Keeps a persistent map from job ID to data container, changed through an OpenAccess object scope
 * and also read and deleted directly with SQL on the same database. Adding goes through a scope
 * transaction. Removing starts a low-priority background thread that deletes sub-object entries,
 * removes the map entry in a transaction and then deletes the job's rows from several tables, all
 * under a lock on the scope provider instance. Checks for existing IDs reread the job keys from
 * the database table, not the in-memory map. getListOfHeadData drops IDs with no registered
 * container and returns head values for the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using ICSharpCode.Core;
using System.Diagnostics;
using Telerik.OpenAccess;

namespace PersistentData
{
	[Persistent]
	public class JobList_p : IPersistable_p
	{
		
		/// <summary>
		/// Keys are job IDs. The SQL in this class reads and deletes these keys in table
		/// job_list_p_m_jobs, column mapkey.
		/// </summary>
		IDictionary<int,DataContainer_p> m_jobs = new Dictionary<int, DataContainer_p>();
		public IDictionary<int,DataContainer_p> Jobs{
			get{return m_jobs;}
		}
		
		public JobList_p()
		{
		}
		/// <summary>
		/// Returns false and logs a warning when the ID is already in the database table. Refresh
		/// reloads the map from the store before Add, so the entry is added to the current stored
		/// state.
		/// </summary>
		public bool addJob(int JobID, DataContainer_p newJob){
			if (idExists(JobID)) {
				LoggingService.Warn("Failed to add job. JobID already exists");
				return false;
			}
			ObjectScopeProvider.ObjectScope().Transaction.Begin();
			
			ObjectScopeProvider.ObjectScope().Refresh(this.m_jobs);
			m_jobs.Add(JobID, newJob);
			ObjectScopeProvider.CommitTransaction();
			return true;
		}
		
		/// <summary>
		/// Returns true as soon as the thread is started. The deletion runs later, and a failure
		/// there is only logged. The container ID is unregistered at once, possibly before the
		/// thread has finished.
		/// </summary>
		public bool removeJob(int JobID)
		{
			if (!idExists(JobID)) {
				LoggingService.Warn("Failed to remove job. JobID doesn't exist");
				return false;
			}
			Thread deleteJobThread = new Thread(new ParameterizedThreadStart(deleteInThread));
			deleteJobThread.Name = "DeletingJobThread";
			deleteJobThread.Priority = ThreadPriority.Lowest;
			deleteJobThread.Start(JobID);
			
			PersistentDataHandler.removeDataContainerID(JobID);
			return true;
		}
		
		/// <summary>
		/// Anything other than a boxed int returns quietly. The deletion counter goes up before the
		/// thread waits on the lock, and notifyThreadEnds runs in finally, so it also runs when
		/// deletion fails.
		/// </summary>
		private void deleteInThread(object data){
			if (!(data is int)) {
				return;
				}
			int JobID = (int)data;
				ObjectScopeProvider.DeletionThreadCount++;
			lock(ObjectScopeProvider.Instance){
				try
				{
					// Delete entries in subobjectsdatabases
					PersistentDataHandler.deleteItemFromDB("PaperWhitePolTop", getContainerByID(JobID));
					// Each getContainerByID call reruns the key query against the database and
					// returns null once the ID is gone from job_list_p_m_jobs.
					PersistentDataHandler.deleteItemFromDB("PaperWhiteNoPolTop", getContainerByID(JobID));
					PersistentDataHandler.deleteItemFromDB("PaperWhitePolBottom", getContainerByID(JobID));
					PersistentDataHandler.deleteItemFromDB("PaperWhiteNoPolBottom", getContainerByID(JobID));
					PersistentDataHandler.deleteItemFromDB("ScanMeasurementListTop", getContainerByID(JobID));
					PersistentDataHandler.deleteItemFromDB("ScanMeasurementListBottom", getContainerByID(JobID));
					PersistentDataHandler.deleteItemFromDB("JobUnitValues", getContainerByID(JobID));
					
					// The map entry is removed only after the sub-object deletions, because
					// getContainerByID needs the ID to still exist in the table.
					ObjectScopeProvider.BeginTransaction();
					// The map is changed through the object that convertObject returns for this
					// list, inside the transaction, not through this instance.
					JobList_p jobList = (JobList_p)ObjectScopeProvider.convertObject(this);
					Console.WriteLine(jobList.Jobs.Count);
					jobList.Jobs.Remove(JobID);
					ObjectScopeProvider.CommitTransaction();
					// Runs after the commit. If it throws, the map entry is already removed and
					// the catch only logs the error.
					deleteJobFromDB(JobID);
					Console.WriteLine("Job '"+JobID+"' deleted in thread");
					
				}
				catch (Exception e)
				{
					LoggingService.Error("Error while deleting job with ID '"+JobID+"'"+Environment.NewLine+e.Message+Environment.NewLine+e.StackTrace);
				}
				finally{
				ObjectScopeProvider.notifyThreadEnds();
				}

			}// /lock
		}
		/// <summary>
		/// Deletes in order: the map row, the references to the job's parent containers, the job's
		/// containers by tree ID, then its data holders. The references go first because their
		/// subquery reads the data_container_p rows that the next statement deletes. A SqlException
		/// is logged and thrown again to deleteInThread.
		/// </summary>
		private void deleteJobFromDB(int JobID){
			try
			{						
				using(SqlConnection myConnection = new SqlConnection(ObjectScopeProvider.ConnectionString)){
					myConnection.Open();
					string sql = "DELETE FROM job_list_p_m_jobs WHERE mapkey = @JobID";
					SqlCommand myCommand = new SqlCommand(sql,myConnection);
					myCommand.Parameters.AddWithValue("@JobID", JobID);
					int c = myCommand.ExecuteNonQuery();
					Console.WriteLine("Deleted joblist entries : "+c.ToString());
					
					sql = @"DELETE FROM dt_cntainer_p_data_container_p WHERE data_container_p_id IN (SELECT m_parent_data_container_p_id FROM data_container_p WHERE m__tree_i_d = @JobID)";
					myCommand = new SqlCommand(sql,myConnection);
					myCommand.Parameters.AddWithValue("@JobID", JobID);
					c = myCommand.ExecuteNonQuery();
					Console.WriteLine("Deleted container references : "+c.ToString());
					
					sql = "DELETE FROM data_container_p WHERE m__tree_i_d = @JobID";
					myCommand = new SqlCommand(sql,myConnection);
					myCommand.Parameters.AddWithValue("@JobID", JobID);
					c = myCommand.ExecuteNonQuery();
					Console.WriteLine("Deleted containers : "+c.ToString());
					
					sql = "DELETE FROM persistent_data_holder_p WHERE m_tree_i_d = @JobID";
					myCommand = new SqlCommand(sql,myConnection);
					myCommand.Parameters.AddWithValue("@JobID", JobID);
					c = myCommand.ExecuteNonQuery();
					Console.WriteLine("Deleted dataholders : "+c.ToString());
				}
			}catch (SqlException e)
			{
				LoggingService.Error("Failed to delete job!\n"+e.StackTrace);
				throw e;
			}
		}
		public int getNewID()	//generate a new unused container ID
		{
			return PersistentDataHandler.getNewDataContainerID();
		}
		
		/// <summary>
		/// Opens a new connection on every call and reads the whole table. Returns the boxed mapkey
		/// values sorted in ascending order.
		/// </summary>
		private ArrayList getJobIDListFromDB(){
			ArrayList retList = new ArrayList();
			using(SqlConnection myConnection = new SqlConnection(ObjectScopeProvider.ConnectionString)){
					myConnection.Open();
					string sql = "SELECT * FROM job_list_p_m_jobs";
					SqlCommand myCommand = new SqlCommand(sql,myConnection);
					SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
					DataSet res = new DataSet();
					myAdapter.Fill(res);
					foreach (DataRow row in res.Tables[0].Rows) {
						retList.Add(row["mapkey"]);
					}
			}
			retList.Sort();
			return retList;
		}
		
		/// <summary>
		/// A null idList means every job ID in the database. The caller's list is changed in place:
		/// IDs missing from DataContainerIDList are taken out of it and out of m_jobs in one
		/// transaction.
		/// </summary>
		public ArrayList getListOfHeadData(ArrayList idList){ 
			ArrayList ret = new ArrayList();
			if (idList== null) {
				idList = getJobIDListFromDB();
			}
			List<int> existingContainerIDs= new List<int>(PersistentDataHandler.DataContainerIDList.Dictionary.Keys);
			List<int> invalidIDs = new List<int>();
			foreach (int ID in idList) {
				if (!existingContainerIDs.Contains(ID)) {
					invalidIDs.Add(ID);
				}
			}
			ObjectScopeProvider.BeginTransaction();
			foreach (int ID in invalidIDs) {
				idList.Remove(ID);
				m_jobs.Remove(ID);
			}
			ObjectScopeProvider.CommitTransaction();
			Dictionary<int,string> jobNameDict = new Dictionary<int,string>();
			Dictionary<int,string> customerNameDict = new Dictionary<int,string>();
			Dictionary<int,DateTime> dateDict = new Dictionary<int,DateTime>();
			using(SqlConnection myConnection = new SqlConnection(ObjectScopeProvider.ConnectionString)){
					myConnection.Open();
					
					// the container bulksql
					string SqlStr = @"SELECT  persistent_data_holder_p.m_string, persistent_data_holder_p.m_tree_i_d FROM data_container_p INNER JOIN";
					SqlStr+= " persistent_data_holder_p ON data_container_p.m_persistent_data_id = persistent_data_holder_p.persistent_data_holder_p_id";
					SqlStr+= " WHERE (data_container_p.m_name = N'JobName')";
					
					SqlCommand jobRequest = new SqlCommand(SqlStr,myConnection);
					SqlDataAdapter jobAdap = new SqlDataAdapter(jobRequest);
					DataSet result = new DataSet();
					jobAdap.Fill(result);
					foreach (DataRow row in result.Tables[0].Rows) {
						// Rows with a NULL value are skipped. For a tree ID with several rows, the
						// first row wins.
						if (!(row.ItemArray[0] is DBNull) && !(jobNameDict.ContainsKey((int)row.ItemArray[1])))
						{
							jobNameDict.Add((int)row.ItemArray[1], (string)row.ItemArray[0]);
						}
					}
					
					
					// the container bulksql
					SqlStr = @"SELECT  persistent_data_holder_p.m_string, persistent_data_holder_p.m_tree_i_d FROM data_container_p INNER JOIN";
					SqlStr+= " persistent_data_holder_p ON data_container_p.m_persistent_data_id = persistent_data_holder_p.persistent_data_holder_p_id";
					SqlStr+= " WHERE (data_container_p.m_name = N'CustomerName')";
					
					SqlCommand customerRequest = new SqlCommand(SqlStr,myConnection);
					SqlDataAdapter customerAdap = new SqlDataAdapter(customerRequest);
					result = new DataSet();
					customerAdap.Fill(result);
					foreach (DataRow row in result.Tables[0].Rows) {
						if (!(row.ItemArray[0] is DBNull) && !(customerNameDict.ContainsKey((int)row.ItemArray[1])))
						{
							customerNameDict.Add((int)row.ItemArray[1], (string)row.ItemArray[0]);
						}
					}
					
					// the container bulksql
					SqlStr = @"SELECT  persistent_data_holder_p.m_date_time, persistent_data_holder_p.m_tree_i_d FROM data_container_p INNER JOIN";
					SqlStr+= " persistent_data_holder_p ON data_container_p.m_persistent_data_id = persistent_data_holder_p.persistent_data_holder_p_id";
					SqlStr+= " WHERE (data_container_p.m_name = N'LastMeasuring')";
					
					SqlCommand dateRequest = new SqlCommand(SqlStr,myConnection);
					SqlDataAdapter dateAdap = new SqlDataAdapter(dateRequest);
					result = new DataSet();
					dateAdap.Fill(result);
					foreach (DataRow row in result.Tables[0].Rows) {
						if (!(row.ItemArray[0] is DBNull) && !(dateDict.ContainsKey((int)row.ItemArray[1])))
						{
							dateDict.Add((int)row.ItemArray[1], (DateTime)row.ItemArray[0]);
						}
					}
					
			}//end using
			
			// Each job adds four entries: name, customer, date and ID. Example: for IDs 5 and 7
			// where 7 has no CustomerName, ret is [name5, customer5, date5, 5].
			foreach (int containerID in idList) {
				if (jobNameDict.ContainsKey(containerID) && customerNameDict.ContainsKey(containerID) && dateDict.ContainsKey(containerID)) {
					ret.Add(jobNameDict[containerID]);
					ret.Add(customerNameDict[containerID]);
					ret.Add(dateDict[containerID]);
					ret.Add(containerID);
				}
			}
			
			return ret;
		}
		
		/// <summary>
		/// Walks the in-memory map. It skips null containers and containers without a JobID node. A
		/// name is added only when the container's JobID value is among the database keys.
		/// </summary>
		public List<string> getJobNames(){
			List<string> ret = new List<string>();
			ArrayList validJobIDs = getJobIDListFromDB();
			foreach (var item in this.Jobs) {
				if (item.Value==null) {
					LoggingService.Warn("Job with ID '"+item.Key+"' has no datacontainer");
					continue;
					}
				DataContainer_p container = PersistentDataHandler.getDataNodeByName("JobID",item.Value);
				if (container==null) {
					LoggingService.Warn("Job with ID '"+item.Key+"' has no Job ID datacontainer");
					continue;
				}
				int JobID = (int)container.PersistentData.PersistentValue;
				if (validJobIDs.Contains(JobID))
				{
					ret.Add((string)PersistentDataHandler.getDataNodeByName("JobName",item.Value).PersistentData.PersistentValue);
				}
			}
			return ret;
		}
		
		
		public bool idExists(int JobID){
			ArrayList idList = getJobIDListFromDB();
			return idList.Contains(JobID);
		}
		
		/// <summary>
		/// Returns null when the ID is not in the database table, even if the map holds it. It also
		/// returns null when the table has the ID but the map does not.
		/// </summary>
		public DataContainer_p getContainerByID(int idNr)
		{
			if (idExists(idNr))
			{
				foreach (KeyValuePair<int, DataContainer_p> item in Jobs) {
					if (item.Key == idNr) {
						return item.Value;
					}
				}
			}
			return null;		
		}
		
		/// <summary>
		/// The container objects themselves are not copied, so the clone and this list reference
		/// the same containers.
		/// </summary>
		public IPersistable_p clone(bool cloneChildren,int treeID){
			JobList_p clone = new JobList_p();
			foreach (KeyValuePair<int, DataContainer_p> item in Jobs) {
				
				// The entries go straight into the new list: addJob would check the ids against the
				// database, where every id of this list already exists.
				clone.m_jobs.Add(item.Key, item.Value);
			}
			return clone;
		}

		/// <summary>
		/// Gets and sets the map itself. The setter casts, so a value of another type throws
		/// InvalidCastException.
		/// </summary>
		public object PersistentValue {
			get { return m_jobs; }
			set {
				m_jobs = (IDictionary<int,DataContainer_p>)value;
			}
		}
		public bool removeFromDataBase() {
			return true;
		}

	}
}
