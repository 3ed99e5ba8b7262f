using System;
using System.Collections.Generic;
using Telerik.OpenAccess;


namespace PersistentData
{
	/// <summary>
	/// Persistent list of strings.
	/// </summary>
	[Persistent()]
	public class StringList_p : IPersistable_p
	{
		[ItemType(typeof(String))]
		IList<String> m_list = new List<String>();
		int m_TreeID = -1;
		
		/// <summary>
		/// ID of the data tree this object belongs to
		/// </summary>
		public int TreeID
		{
			get
			{
				return m_TreeID;
			}
			set
			{
				m_TreeID = value;
			}
		}
		
		/// <summary>
		/// the underlying list
		/// </summary>
		public IList<String> List
		{
			get
			{
				return m_list;
			}
			set
			{
				m_list = value;
			}
		}
		
		/// <summary>
		/// init new empty StringList_p persistent-object
		/// </summary>
		public StringList_p()
		{
		}
		
		/// <summary>
		/// init new StringList_p persistent-object from C#-array
		/// </summary>
		public StringList_p(string[] valueArray)
		{
			foreach (String value in valueArray)
			{
				this.List.Add(value);
			}
		}
		
		/// <summary>
		/// add item to list
		/// </summary>
		public void add(String item)
		{
			this.List.Add(item);
		}
		
		/// <summary>
		/// remove all elements from the list.
		/// </summary>
		public void removeAll()
		{
			this.List.Clear();
		}
		
		/// <summary>
		/// List in String representation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Returns the text null when the list itself is null, so an empty list and a missing
			// list read differently.
			string result = "null";
			if (this.List != null)
			{
				result = "";
				foreach (String value in this.List)
				{
					// Each value gets a trailing semicolon, so a null element throws here; for a,
					// b the loop builds a;b; before trimming.
					result = result + value.ToString()+";";
				}
				// An empty list leaves result empty, and the guard keeps Substring from getting a
				// length of minus one.
				if(result.Length>0){
					result = result.Substring(0, result.Length-1);
				}
			}
			return result;
		}
		
		/// <summary>
		/// "deep" copy this StringList_p object
		/// </summary>
		/// <param name="cloneChildren"> (not used, as parent has no children)</param>
		/// <returns>cloned object</returns>
		public IPersistable_p clone(bool cloneChildren, Int32 treeID)
		{
			// The copy gets the given tree number, not this object's, and a fresh list, so changes
			// to one never reach the other.
			StringList_p clonedObject = new StringList_p();
			clonedObject.TreeID = treeID;
			foreach (String value in this.List)
			{
				clonedObject.add(value);
			}
			return clonedObject;
		}
		
		/// <summary>
		/// return the underlying list
		/// </summary>
		public object PersistentValue
		{
			
			get
			{
				return this.List;
			}
			set
			{
				this.List = (IList<String>)value;
			}
		}
		
		/// <summary>
		/// remove object from database
		/// </summary>
		public bool removeFromDataBase()
		{
			// The remove runs in its own transaction; on any failure it is rolled back, logged and
			// reported as false rather than thrown.
			ObjectScopeProvider.BeginTransaction();
			try
			{
				ObjectScopeProvider.ObjectScope().Remove(this);
				ObjectScopeProvider.CommitTransaction();
			}
			catch (Exception ex)
			{
				ICSharpCode.Core.LoggingService.Error("Error while removing StringList_p from database!\n"+ex.StackTrace);
				ObjectScopeProvider.ObjectScope().Transaction.Rollback();
				return false;
			}
			return true;
		}
		
	}
}
