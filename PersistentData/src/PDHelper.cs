/*
 * Keeps a persistent data container in step with the stored copy of the same name, and checks tree
 * IDs across a container tree. UpdateDataContainer copies any stored children that the given
 * container lacks, all inside one transaction. CheckContainerTreeIDs walks every descendant
 * recursively and logs a warning for each node, or list value, whose TreeID differs from the
 * expected one.
 */
using System;
using ICSharpCode.Core;
using Telerik.OpenAccess;

namespace PersistentData
{
	/// <summary>
	/// Helper methods for persistent data containers.
	/// </summary>
	public static class PDHelper
	{
		public static bool UpdateDataContainer(DataContainer_p container)
		{
			DataContainer_p dbNode = PersistentDataHandler.getDataNodeByName(container.Name);
			// The merge runs only when the child counts differ. For example, 3 stored children
			// against 2 in memory triggers it, while equal counts with different names do not.
			if (dbNode.Children.Count != container.Children.Count)
			{
				try
				{
					ObjectScopeProvider.BeginTransaction();
					foreach (DataContainer_p c in dbNode.Children)
					{
						if (!container.containsNamedItem(c.Name))
						{
							DataContainer_p s = PersistentDataHandler.getDataNodeByName(c.Name);
							Int32 id = PersistentDataHandler.getNewDataContainerID();
							DataContainer_p clone = s.clone(true, id) as DataContainer_p;
							// The parent is set before the clone is added, so the clone links back
							// to this container.
							clone.Parent = container;
							container.Children.Add(clone);

						}
					}
				}
				catch (Exception ex)
				{
					// The transaction is rolled back and false is returned, so the commit below is
					// reached only when no exception occurs.
					ObjectScopeProvider.ObjectScope().Transaction.Rollback();
					LoggingService.Error("Error while updating data container object to database: \n"+ex.Message+"\n"+ex.StackTrace+"\n");
					return false;
				}
				ObjectScopeProvider.CommitTransaction();
			}
			return true;
		}
		
		public static bool CheckContainerTreeIDs(DataContainer_p container, int treeID)
		{
			foreach (DataContainer_p c in container.Children)
			{
				if (c.Children.Count > 0)
				{
					// Descendants are checked before the child's own values. The recursive result
					// is ignored.
					CheckContainerTreeIDs(c, treeID);
				}
				if (c.PersistentData != null && c.PersistentData.PersistentValue!=null)
				{
					if (c.PersistentData.PersistentValue is BoolList_p)
					{
						if (((BoolList_p)c.PersistentData.PersistentValue).TreeID != treeID)
						{
							LoggingService.Warn("TreeID inconsistency found");
						}
					}
					else if (c.PersistentData.PersistentValue is DoubleList_p)
					{
						if (((DoubleList_p)c.PersistentData.PersistentValue).TreeID != treeID)
						{
							LoggingService.Warn("TreeID inconsistency found");
						}
					}
					else if (c.PersistentData.PersistentValue is IntegerList_p)
					{
						if (((IntegerList_p)c.PersistentData.PersistentValue).TreeID != treeID)
						{
							LoggingService.Warn("TreeID inconsistency found");
						}
					}
					else if (c.PersistentData.PersistentValue is StringList_p)
					{
						if (((StringList_p)c.PersistentData.PersistentValue).TreeID != treeID)
						{
							LoggingService.Warn("TreeID inconsistency found");
						}
					}
				}
				if (c.TreeID != treeID)
				{
					LoggingService.Warn("TreeID inconsistency found");
				}
			}
			// Always true; mismatches are only logged.
			return true;
		}
	}
}
