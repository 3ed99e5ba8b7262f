using ICSharpCode.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using Telerik.OpenAccess;

namespace PersistentData
{
	/// <summary>
	/// Stores a collection of ink data containers, indexed by their ID
	/// </summary>
	[Persistent]
	public class InkList_p : IPersistable_p
	{
		[Depend]
		private IDictionary<int, DataContainer_p> m_Inks = new System.Collections.Generic.Dictionary<int, DataContainer_p>();
		
		public IDictionary<int, DataContainer_p> Inks
		{
			get { return this.m_Inks; }
		}
		
		public InkList_p()
		: base()
		{
		}
		
		
		/// <summary>
		/// adds an ink container to the collection
		/// </summary>
		/// <param name="InkID">ID of added ink</param>
		/// <param name="newInk">ink container to add</param>
		/// <returns>true, if adding was successfull</returns>
		public bool addInk(int InkID, DataContainer_p newInk)
		{
			// Checking first means a duplicate ID opens no transaction. Dictionary.Add would throw
			// on a duplicate key rather than return false.
			if (this.idExists(InkID))
			{
				LoggingService.Warn("Failed to add ink. InkID already exists");
				return false;
			}
			ObjectScopeProvider.BeginTransaction();
			// The dictionary is refreshed before the add, so the add works on its stored state and
			// the new entry is committed with it.
			ObjectScopeProvider.ObjectScope().Refresh(this.m_Inks);
			this.m_Inks.Add(InkID, newInk);
			ObjectScopeProvider.CommitTransaction();
			
			return true;
		}
		
		
		/// <summary>
		/// deletes an ink container from the collection
		/// </summary>
		/// <param name="InkID">ID of ink that will be removed</param>
		/// <returns>true, if the ID existed</returns>
		public bool deleteInk(int InkID)
		{
			if (!this.idExists(InkID))
			{
				LoggingService.Warn("Failed to remove ink. InkID doesn't exist");
				return false;
			}
			
			ObjectScopeProvider.BeginTransaction();
			
			DataContainer_p tmpContainer;
			// The container's own database data is removed in the same transaction that drops its
			// dictionary entry, so both are committed together.
			this.m_Inks.TryGetValue(InkID, out tmpContainer);
			if (tmpContainer != null)
			{
				tmpContainer.removeFromDataBase();
			}
			
			bool removalSucessful = this.m_Inks.Remove(InkID);
			ObjectScopeProvider.CommitTransaction();
			
			// The ID goes back to the handler only after the commit, and only when an entry was
			// actually removed.
			if (removalSucessful)
			{
				PersistentDataHandler.removeDataContainerID(InkID);
			}
			return true;
		}
		
		
		/// <summary>
		/// returns a list of names of the ink values
		/// </summary>
		/// <returns>list of names, e.g. (Ink_1; Ink_2; Cyan; ...)</returns>
		public List<string> getNames()
		{
			List<string> names = new List<string>();
			foreach (KeyValuePair<int, DataContainer_p> kvPair in this.m_Inks)
			{
				names.Add((string) PersistentDataHandler.getDataNodeByName("InkName", kvPair.Value).PersistentData.PersistentValue);
			}
			return names;
		}
		
		
		/// <summary>
		/// returns a list of GUIDs of the inks
		/// </summary>
		/// <returns>list of GUIDs</returns>
		public List<string> getGUIDs()
		{
			List<string> names = new List<string>();
			foreach (KeyValuePair<int, DataContainer_p> kvPair in this.m_Inks)
			{
				// Inks without an "InkGuid" node are skipped, so this list can be shorter than the
				// ink count and does not line up by position with getNames.
				DataContainer_p tmp = PersistentDataHandler.getDataNodeByName("InkGuid", kvPair.Value);
				if (tmp != null)
				{
					names.Add((string) tmp.PersistentData.PersistentValue);
				}
			}
			return names;
		}
		
		
		/// <summary>
		/// returns a list of Identifiers, e.g. c(yan) m(agenta) y(ellow)
		/// </summary>
		public ArrayList getIdentifiers()
		{
			ArrayList names = new ArrayList();
			foreach (KeyValuePair<int, DataContainer_p> kvPair in this.m_Inks)
			{
				// The order follows dictionary enumeration, not ink number. Callers needing a
				// stable order should use getInkIDList.
				names.Add((string) PersistentDataHandler.getDataNodeByName("InkIdentifier", kvPair.Value).PersistentData.PersistentValue);
			}
			return names;
		}
		
		
		/// <summary>
		/// returns ID from a certain identifier
		/// </summary>
		/// <returns>the ID, or -1 if the identifier is not found</returns>
		public int getIDOfIdentifier(string identifier)
		{
			foreach (KeyValuePair<Int32, DataContainer_p> kvPair in this.m_Inks)
			{
				string curIdentifier = (string) PersistentDataHandler.getDataNodeByName("InkIdentifier", kvPair.Value).PersistentData.PersistentValue;
				// This is an ordinal, case-sensitive comparison, and the first match wins. A
				// result of -1 means no match, so -1 should not be used as an ink ID.
				if (curIdentifier == identifier)
				{
					return kvPair.Key;
				}
			}
			return -1;
		}
		
		
		/// <summary>
		/// returns a list of IDs of the inks
		/// </summary>
		/// <returns>sorted list of IDs</returns>
		public ArrayList getInkIDList()
		{
			ArrayList ids = new ArrayList();
			foreach (KeyValuePair<int, DataContainer_p> kvPair in this.Inks)
			{
				ids.Add(kvPair.Key);
			}
			// This sorts the boxed ints in ascending order, e.g. keys {7, 2, 5} become {2, 5, 7}.
			ids.Sort();
			return ids;
		}
		
		
		/// <summary>
		/// checks whether a certain ID exists
		/// </summary>
		/// <returns>true, if the ink list contains this ID</returns>
		public bool idExists(int InkID)
		{
			foreach (int ID in this.m_Inks.Keys)
			{
				if (InkID == ID) return true;
			}
			return false;
		}
		
		
		/// <summary>
		/// returns the next free ID in the container node table
		/// the id is unique for data node and data container objects
		/// </summary>
		public int getNewID()
		{
			// The number comes from a counter shared by data nodes and data containers, so ink IDs
			// need not be consecutive.
			return PersistentDataHandler.getNewDataContainerID();
		}
		
		
		/// <summary>
		/// get the inkList value by ID
		/// </summary>
		public DataContainer_p getByID(int ID)
		{
			// The lookup returns null for an unknown ID, so callers must check before use.
			if (this.idExists(ID))
			{
				foreach (KeyValuePair<int, DataContainer_p> kvPair in Inks)
				{
					if (kvPair.Key == ID)
					{
						return kvPair.Value;
					}
				}
			}
			
			return null;
		}
		
		
		/// <summary>
		/// returns ID by name
		/// </summary>
		/// <returns>the ID, or -1 if the name is not found</returns>
		public int getIDOfName(string Name)
		{
			foreach (KeyValuePair<int, DataContainer_p> kvPair in this.Inks)
			{
				string name = (string) PersistentDataHandler.getDataNodeByName("InkName", kvPair.Value).PersistentData.PersistentValue;
				if (name == Name) return kvPair.Key;
			}
			return -1;
		}
		
		
		/// <summary>
		/// return a clone of this object
		/// </summary>
		/// <param name="cloneChildren">not used</param>
		/// <param name="treeID">not used</param>
		public IPersistable_p clone(bool cloneChildren, int treeID)
		{
			// just create a new InkList_p container, which holds its own dictionary
			InkList_p clone = new InkList_p();
			
			foreach (KeyValuePair<int, DataContainer_p> kvPair in this.Inks)
			{
				clone.addInk(kvPair.Key, kvPair.Value);
			}
			
			return clone;
		}
		
		
		/// <summary>
		/// generic handling for scenarios where the container just contains the dictionary of inks
		/// </summary>
		public object PersistentValue
		{
			get
			{
				return this.m_Inks;
			}
			set
			{
				// The value must be an actual Dictionary<int, DataContainer_p>. Any other
				// IDictionary implementation makes this cast throw InvalidCastException.
				this.m_Inks = (System.Collections.Generic.Dictionary<Int32,DataContainer_p>) value;
			}
		}
		
		
		/// <summary>
		/// no actions necessary
		/// </summary>
		public bool removeFromDataBase()
		{
			// The list holds nothing of its own to delete, so this always reports success.
			return true;
		}
	}
}
