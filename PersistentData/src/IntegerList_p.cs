/*
 * Holds a list of integers as a persistent object tagged with a tree ID, and can render it as
 * text, copy it into another tree, or delete it from the object scope inside its own transaction.
 * List and PersistentValue read and replace the same backing list.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.Core;
using Telerik.OpenAccess;

namespace PersistentData
{
    [Telerik.OpenAccess.Persistent]
    public class IntegerList_p : IPersistable_p
    {
		private IList<int> m_list = new List<int>();
		public IList<int> List
		{
			get { return m_list; }
			set { m_list = value; }
		}

		private int m_TreeID = -1;
		public int TreeID
		{
			get { return m_TreeID; }
			set { m_TreeID = value; }
		}

		public IntegerList_p() : base()
		{ }

		public IntegerList_p(int[] valueArray)
		{
			foreach (int value in valueArray)
			{
				this.m_list.Add(value);
			}
		}

		public void add(int item)
		{
			this.m_list.Add(item);
		}

		public void removeAll()
		{
			this.m_list.Clear();
		}

		public override string ToString()
		{
			// A null list renders as "null", an empty one as "", and 4, 7 as "4;7".
			string ret = "null";

			if (m_list != null)
			{
				ret = "";
				foreach (int value in m_list)
				{
					ret += value.ToString() + ";";
				}
				if (ret.Length > 0)
				{
					// Drops the trailing separator left by the loop.
					ret = ret.Substring(0, ret.Length - 1);
				}
			}

			return ret;
		}

		/// <summary>
		/// Copies the values only, so cloneChildren has no effect, and the copy takes the given
		/// tree ID.
		/// </summary>
		public IPersistable_p clone(bool cloneChildren, int treeID)
		{
			IntegerList_p ret = new IntegerList_p();
			ret.TreeID = treeID;

			foreach (int listObj in this.List)
			{
				ret.List.Add(listObj);
			}

			return ret;
		}

		public object PersistentValue
		{
			get { return m_list; }
			// A value that is not an IList<int> throws InvalidCastException here.
			set { m_list = ((IList<int>)value); }
		}

		public bool removeFromDataBase()
		{
			ObjectScopeProvider.BeginTransaction();
			try
			{
				ObjectScopeProvider.ObjectScope().Remove(this);
				ObjectScopeProvider.CommitTransaction();
			}
			catch (Exception ex)
			{
				ICSharpCode.Core.LoggingService.Error("Error while removing IntegerList_p from database!\n" + ex.StackTrace);
				// On failure, the open transaction is rolled back and false is returned.
				ObjectScopeProvider.ObjectScope().Transaction.Rollback();
				return false;
			}
			return true;
		}
	}
}
