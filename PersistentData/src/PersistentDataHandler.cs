/*
 * Connects the application to an OpenAccess object database and keeps a tree of persistent
 * containers that mirrors the data nodes of the add-in tree under "/Workspace/Data". attachToDB
 * must run first, through initialize. It creates a "Root" container on an empty database, caches
 * the containers whose m_TreeID is -1 and picks the root from them. The tree walk then adds a
 * container for each node name not in that cache, and every later lookup finds containers by name,
 * starting at the static root. A dictionary in the "UsedIDs" container maps container IDs to
 * names. All state is static and shared by every instance.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

using Telerik.OpenAccess;

using Base;
using Base.Services;

using ICSharpCode.Core;


namespace PersistentData
{
	public class PersistentDataHandler : Base.Services.PersistentDataService.IPersistentDataHandler
	{
		/// <summary>
		/// Stays -1 until attachToDB counts the containers in the database; initialize later reads
		/// it to spot a database that started empty.
		/// </summary>
		private static int m_containerCount = -1;
		/// <summary>
		/// Holds only the containers whose m_TreeID is -1; isNewItem checks names against this list
		/// alone.
		/// </summary>
		private static ArrayList m_ListOfContainersInDB = new ArrayList();

		public static DataContainer_p PersistentDataRoot
		{
			get { return m_persistentDataRoot; }
			set { m_persistentDataRoot = value; }
		}
		private static DataContainer_p m_persistentDataRoot = null;

		public static DataDictionary_p DataContainerIDList
		{
			get
			{
				if (m_DataContainerIDList == null)
				{
					// Loaded lazily from the "UsedIDs" container, so the root must already be
					// attached.
					m_DataContainerIDList = getDataNodeByName("UsedIDs").PersistentData.PersistentValue as DataDictionary_p;
				}
				return m_DataContainerIDList;
			}
			set
			{
				m_DataContainerIDList = value;
			}
		}
		private static DataDictionary_p m_DataContainerIDList = null;

		public static string ConnectionID
		{
			get
			{
				return ObjectScopeProvider.ConnectionID;
			}

			set
			{
				ObjectScopeProvider.ConnectionID = value;
			}

		}

		#region Implementation

		private void attachToDB()
		{
			m_ListOfContainersInDB.Clear();
			IObjectScope obs = ObjectScopeProvider.ObjectScope(DBConnectionID);

			IQueryResult countRes = obs.GetOqlQuery("count (SELECT * FROM DataContainer_pExtent)").Execute();
			m_containerCount = (int)countRes[0];

			// An empty database gets a "Root" container first, so the query below has at least one
			// result to take as the root.
			if (m_containerCount == 0)
			{
				if (! ((IObjectContext)obs).Transaction.IsActive)
				{
					((IObjectContext)obs).Transaction.Begin();
				}

				m_persistentDataRoot = new DataContainer_p("Root");
				m_persistentDataRoot.makePersistent();
				ObjectScopeProvider.CommitTransaction();
			}

			IQueryResult res = obs.GetOqlQuery("SELECT * FROM DataContainer_pExtent WHERE m_TreeID = -1").Execute();
			using (IMovableEnumerator enumerator = res.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DataContainer_p c = enumerator.Current as DataContainer_p;
					m_ListOfContainersInDB.Add(c);
				}
			}
			// The first container returned by the query becomes the root used by all name lookups.
			m_persistentDataRoot = (DataContainer_p)m_ListOfContainersInDB[0];

		}

		private bool checkTreeForNewData(string nodePath, string parentNodePath)
		{
			AddInTreeNode node = AddInTree.GetTreeNode(nodePath);

			if (node.ChildNodes.Count > 0)
			{
				bool newData = false;
				foreach (KeyValuePair<string, AddInTreeNode> c in node.ChildNodes)
				{
					// A node's parent name is the last segment of its path, except for the top
					// path, which maps to "Root". For example, "/Workspace/Data/Settings" gives
					// "Settings".
					string parentItem = "";
					if (nodePath == "/Workspace/Data")
					{
						parentItem = "Root";
					}
					else
					{
						string[] name = nodePath.Split('/');
						parentItem = name[name.Length - 1];
					}
					checkNode(c.Key, c.Value, parentItem);

					string childNodePath = nodePath + "/" + c.Key;
					// Every child is walked recursively, whether or not checkNode added it.
					checkTreeForNewData(childNodePath, nodePath);
				}

				if (newData)
				{
					return true;
				}
			}
			return false;
		}

		private bool checkNode(string itemToCheck, AddInTreeNode nodeToCheck, string itemParent)
		{
			Console.WriteLine("-------Current item: " + itemToCheck + "; Parent: " + itemParent);
			if (isNewItem(itemToCheck) == true)
			{
				DataContainer_p container = new DataContainer_p();
				container.Name = itemToCheck;
				Object obj = null;

				// An item is built only when the node has exactly one codon; otherwise the
				// container is stored with no data.
				if (nodeToCheck.Codons.Count == 1)
				{
					obj = nodeToCheck.Codons[0].BuildItem(null, null);
				}

				if (obj != null)
				{
					PersistentDataHolder_p holder = new PersistentDataHolder_p(obj);
					// Common-type values go in a holder and a ready holder is stored itself; other
					// IPersistable_p objects are stored directly; anything else gets no data.
					if ((obj is PersistentDataHolder_p) || holder.DataIsCommonType)
					{
						container.PersistentData = obj is PersistentDataHolder_p ? (PersistentDataHolder_p)obj : holder;
					}
					else if (obj is IPersistable_p)
					{
						container.PersistentData = (IPersistable_p)obj;
					}
					else
					{
						container.PersistentData = null;
					}
				}
				// The parent is found by name, so a node must come after its parent and names must
				// be unique across the tree.
				container.Parent = getDataNodeByName(itemParent);
				container.Parent.addChild(container);
				Console.WriteLine("+++++++New object : '" + itemToCheck + "  added to object tree");

				return true;
			}
			return false;
		}

		bool isNewItem(string nameToCheck)
		{
			foreach (DataContainer_p c in m_ListOfContainersInDB)
			{
				if (c.Name == nameToCheck)
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Returns one above the highest used ID without reserving it; an empty dictionary gives 1,
		/// and keys {3, 7} give 8. Call saveDataContainerID to record the ID.
		/// </summary>
		public static int getNewDataContainerID()
		{
			if (m_DataContainerIDList == null)
			{
				m_DataContainerIDList = getDataNodeByName("UsedIDs").PersistentData.PersistentValue as DataDictionary_p;
			}

			int highestItemValue = 0;
			foreach (int i in m_DataContainerIDList.Dictionary.Keys)
			{
				if (i > highestItemValue)
				{
					highestItemValue = i;
				}
			}

			return highestItemValue + 1;

		}
		public static void saveDataContainerID(int idValue, string itemName)
		{
			ObjectScopeProvider.BeginTransaction();
			DataContainerIDList.Dictionary.Add(idValue, itemName);
			ObjectScopeProvider.CommitTransaction();
		}

		public static void removeDataContainerID(int ID)
		{
			if (m_DataContainerIDList == null)
			{
				m_DataContainerIDList = getDataNodeByName("UsedIDs").PersistentData.PersistentValue as DataDictionary_p;
			}
			ObjectScopeProvider.BeginTransaction();
			m_DataContainerIDList.Dictionary.Remove(ID);
			ObjectScopeProvider.CommitTransaction();
		}

		public static string ObjectIsTypeOf(int ID)
		{
			if (DataContainerIDList.Dictionary.ContainsKey(ID))
			{
				return DataContainerIDList.Dictionary[ID];
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Depth-first search below searchStartNode that returns the first container with a
		/// matching name, or null if none matches. A match on the root's name returns the root
		/// whatever the start node is.
		/// </summary>
		public static DataContainer_p getDataNodeByName(string NameToFind, DataContainer_p searchStartNode)
		{
			searchStartNode = (DataContainer_p)ObjectScopeProvider.convertObject(searchStartNode);
			if (NameToFind == m_persistentDataRoot.Name)
			{
				return m_persistentDataRoot;
			}

			DataContainer_p parentContainer = null;
			foreach (DataContainer_p c in searchStartNode.Children)
			{
				if (parentContainer != null)
				{
					break;
				}

				if (c == null)
				{
					continue;
				}

				// A match found deeper in the tree is kept, and the loop stops at the next pass.
				// If c itself also matches, c replaces it.
				if (c.Children.Count > 0)
				{
					parentContainer = getDataNodeByName(NameToFind, c);
				}

				if (c.Name == NameToFind)
				{
					parentContainer = c;
					break;
				}
			}

			return parentContainer;
		}
		public static DataContainer_p getDataNodeByName(string NameToFind)
		{
			return getDataNodeByName(NameToFind, m_persistentDataRoot);
		}

		/// <summary>
		/// Returns false when the start node is null or when any step throws, including a name that
		/// is not found. It removes the container's PersistentData, not the container itself.
		/// </summary>
		public static bool deleteItemFromDB(string itemContainerName, DataContainer_p rootContainer)
		{
			if (rootContainer == null)
			{
				return false;
			}

			try
			{
				ObjectScopeProvider.BeginTransaction();

				DataContainer_p itemContainer = getDataNodeByName(itemContainerName, rootContainer);

				itemContainer.PersistentData.removeFromDataBase();
				ObjectScopeProvider.CommitTransaction();
			}
			catch (Exception e)
			{
				// The error is logged and swallowed, so callers see only the false result.
				LoggingService.Error(string.Format("Failed to remove item '{0:G}' from database", itemContainerName) + Environment.NewLine + e.Message);
				return false;
			}
			return true;
		}

		#endregion //Implementation

		#region IPersistentDataHandler Members

		public string Description
		{
			get { return "The persistent data handler"; }
		}

		public string DBConnectionID
		{
			get
			{
				return PersistentDataHandler.ConnectionID;
			}
			set
			{
				PersistentDataHandler.ConnectionID = value;
			}
		}

		/// <summary>
		/// attachToDB runs before the walk because both isNewItem and the parent lookups depend on
		/// its cache and root.
		/// </summary>
		public void initialize(bool testTree)
		{
			attachToDB();
			if (testTree)
			{
				ObjectScopeProvider.BeginTransaction();
				checkTreeForNewData("/Workspace/Data", "/Workspace/Data");
				ObjectScopeProvider.CommitTransaction();

				// The pass code is written only for a database that was empty at attach time,
				// after the walk has created "PermissionData".
				if (m_containerCount == 0)
				{
					addPassCode();
				}
			}
		}

		public static void checkPassCode()
		{
			DataContainer_p container = getDataNodeByName("PermissionData");
			int passCode = (int)container.PersistentData.PersistentValue;

			// The stored value must equal the one addPassCode writes for the current license mode;
			// otherwise the application shows a message and exits.
			if ((LicenseService.LicenseManager.DemoMode && passCode != 1024)
				|| !LicenseService.LicenseManager.DemoMode && passCode != 2048)
			{
				Notifier.ShowMessage("Failed to get database access permission", false);
				Application.Exit();
			}

		}

		/// <summary>
		/// Writes the mode-specific value that checkPassCode later expects; it needs
		/// "PermissionData" to exist and to have a data holder.
		/// </summary>
		private void addPassCode()
		{
			ObjectScopeProvider.BeginTransaction();
			DataContainer_p container = getDataNodeByName("PermissionData");

			if (LicenseService.LicenseManager.DemoMode)
			{
				container.PersistentData.PersistentValue = 1024;
			}
			else
			{
				container.PersistentData.PersistentValue = 2048;
			}

			ObjectScopeProvider.CommitTransaction();
		}

		#endregion
	}

}
