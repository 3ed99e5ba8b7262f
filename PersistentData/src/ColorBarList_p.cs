/*
 * Keeps a persistent map from integer colour-bar IDs to DataContainer_p trees, and remembers the
 * last selected top and bottom colour bars. Additions go through the object scope inside a
 * transaction. Deletions go around the scope: rows are removed with direct SQL, and then this
 * object is refreshed from the scope. Name and GUID lookups read child nodes that
 * PersistentDataHandler.getDataNodeByName finds under each container. New IDs come from
 * PersistentDataHandler, which is also told when an ID is freed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telerik.OpenAccess;
using System.Data.SqlClient;
using ICSharpCode.Core;


namespace PersistentData
{
	
	[PersistentAttribute ()]
	public class ColorBarList_p :  IPersistable_p
	{
		private  IDictionary<int, DataContainer_p> m_colorbars = new Dictionary<int, DataContainer_p>();
		public IDictionary<int, DataContainer_p> ColorBars {
			get { return this.m_colorbars; }
		}
		
		/// <summary>
		/// -1 means no colour bar has been selected yet.
		/// </summary>
		private int m_lastSelectedColorbarTop = -1;
		private int m_lastSelectedColorbarBottom = -1;
		public int LastSelectedColorbarTop {
		  get { return this.m_lastSelectedColorbarTop;  }
		  // Starts a transaction before the assignment; this setter does not commit it.
		  set { ObjectScopeProvider.BeginTransaction();  m_lastSelectedColorbarTop = value; }
		}
		public int LastSelectedColorbarBottom {
		  get { return this.m_lastSelectedColorbarBottom;  }
		  set { ObjectScopeProvider.BeginTransaction();  m_lastSelectedColorbarBottom = value; }
		}
		
		public ColorBarList_p()
		{
		}

		
		public bool addColorBar(int colorbarID, DataContainer_p newColorBar)
		{
			// Duplicate IDs are rejected before any transaction opens, so a failed add leaves the
			// scope untouched.
			if(idExists(colorbarID))
			{
				LoggingService.Warn("Failed to add color bar. ColorBarID already exists");

				return false;
			}
			ObjectScopeProvider.BeginTransaction();
			this.ColorBars.Add(colorbarID, newColorBar);
			ObjectScopeProvider.CommitTransaction();
			
			return true;
		} // end function

		public bool deleteColorBar(int colorbarID)
		{
			if(!idExists(colorbarID))
			{
				LoggingService.Warn("Failed to remove color bar. ColorBarID doesn't exist");
				return false;
			}
			
			// The dictionary is not edited here; the entry is dropped by refreshing this object
			// after its rows are deleted in SQL.
			deleteColorBarFromDB(colorbarID);
			ObjectScopeProvider.ObjectScope().Refresh(this);
			
			return true;
		} // end function
		
		private void deleteColorBarFromDB(int colorbarID)
		{
			String connectionString = ObjectScopeProvider.ConnectionString;
			try
			{
				using (SqlConnection dbConnection = new SqlConnection(connectionString))
				{
					dbConnection.Open();
					// The same ID is used as the map key and as the tree ID of the container and
					// holder rows, so one value clears all three tables.
					String deleteString = "DELETE FROM color_bar_list_p_m_colorbars WHERE mapkey = @id";
					SqlCommand deleteCommand = new SqlCommand(deleteString, dbConnection);
					deleteCommand.Parameters.AddWithValue("@id", colorbarID);
		    		int result = deleteCommand.ExecuteNonQuery();
		    		
					deleteString = "DELETE FROM data_container_p WHERE m__tree_i_d = @id";
					deleteCommand = new SqlCommand(deleteString, dbConnection);
					deleteCommand.Parameters.AddWithValue("@id", colorbarID);
		    		result = deleteCommand.ExecuteNonQuery();
		    		Console.WriteLine("Deleted containers : "+result);

					deleteString = "DELETE FROM persistent_data_holder_p WHERE m_tree_i_d = @id";
					deleteCommand = new SqlCommand(deleteString, dbConnection);
					deleteCommand.Parameters.AddWithValue("@id", colorbarID);
		    		result = deleteCommand.ExecuteNonQuery();		    		
		    		Console.WriteLine("Deleted dataholders : "+result);
				}
				// This runs only after all three deletes succeed; a SqlException skips it, is
				// logged, and is rethrown to the caller.
				PersistentDataHandler.removeDataContainerID(colorbarID);
			}
		    catch (SqlException ex)
		    {
		    	LoggingService.Error("Failed to delete colorbar!\n"+ex.StackTrace);
		    	throw ex;
		    }			
		} // end function
		
		public List<string> getNames ()
		{
			List<string> result = new List<string>();
			foreach(KeyValuePair<int, DataContainer_p> item in this.ColorBars)
			{
				try
				{
					// A container without a ColorBarName node throws NullReferenceException; that
					// bar is logged and skipped, so list positions may not line up with
					// getColorBarIDList.
					result.Add((string)PersistentDataHandler.getDataNodeByName("ColorBarName", item.Value).PersistentData.PersistentValue);
				}
				catch (NullReferenceException ex)
				{
					LoggingService.Warn("Failed to load Colorbar with ID: "+item.Key);
				}
			}
			return result;
		} // end function
		
		public List<string> getGUIDs ()
		{
			List<string> result = new List<string>();
			foreach(var item in this.ColorBars)
			{
				DataContainer_p node =  PersistentDataHandler.getDataNodeByName("ColorBarGuid", item.Value);
				// A missing GUID node is skipped silently, so the result can be shorter than
				// ColorBars.
				if(node!=null)
				{
					result.Add((string)node.PersistentData.PersistentValue);
				}
			}
			return result;
		} // end function
		
		public List<int> getColorBarIDList()
		{
			List<int> result = new List<int>();
			result.AddRange(this.ColorBars.Keys);
			return result;
		} // end function
		
		public bool idExists(int colorbarID)
		{
			// Linear scan over the keys; it returns at the first match.
			foreach(int id in m_colorbars.Keys)
			{
				if(colorbarID == id)
				{
					return true;
				}
			}
			return false;
		} // end function
		
		public int getNewID()
		{
			return PersistentDataHandler.getNewDataContainerID();
		} // end function
		
		public DataContainer_p getByID(int ID)
		{
			if(idExists(ID))
			{
				foreach(KeyValuePair<int, DataContainer_p> item in m_colorbars)
				{
					if(item.Key == ID)
					{
						return item.Value;
					}
				}
			}
			// Unknown IDs give null, not an exception.
			return null;
		} // end function
		
		public int getIDofName (string colorBarName)
		{
			foreach(var item in this.ColorBars)
			{
				try
				{
				// Bars with no name node are skipped, and the first matching key in enumeration
				// order wins. If nothing matches, the result is -1.
				string name = (string)PersistentDataHandler.getDataNodeByName("ColorBarName", item.Value).PersistentData.PersistentValue;
				if(name == colorBarName)
				{
				 	return item.Key;
				}
				}
				catch (NullReferenceException ex)
				{
					continue;
				}
			}	
			return -1;
		} // end function
		
		public IPersistable_p clone (bool cloneChildren, int treeID)
		{
			ColorBarList_p returnvalue = new ColorBarList_p();
			foreach(KeyValuePair<int, DataContainer_p> item in this.ColorBars)
			{
				// Each add commits its own transaction, and the copy shares the same
				// DataContainer_p objects under the same keys.
				returnvalue.addColorBar(item.Key,item.Value);
			}
			return returnvalue;
		} // end function
		
		public object PersistentValue {
			get { 
				return m_colorbars;
			}
			set {
				// Throws InvalidCastException unless the value is a Dictionary<int,
				// DataContainer_p>.
				m_colorbars = (Dictionary<int, DataContainer_p>)value;
			}
		} // end property
		
		public bool removeFromDataBase ()
		{
			// Reports success without touching the database; single bars are removed through
			// deleteColorBar.
			return true;
		} // end function

	} // end class
} // end namespace
