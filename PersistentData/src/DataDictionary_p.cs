/*
 * Keeps an int-to-string map as a persistent object: Dictionary and PersistentValue both return
 * the live map, PersistentValue can replace it, and clone copies its entries into a new instance.
 */
using Telerik.OpenAccess;
using System.Collections.Generic;

namespace PersistentData
{
	[PersistentAttribute()]
	public class DataDictionary_p : PersistentData.IPersistable_p
	{
		public IDictionary<int, string> Dictionary
		{
			get
			{
				return (global::System.Collections.Generic.IDictionary<int, string>)this.@m_dictionary;
			}
		}
		
		private System.Collections.Generic.IDictionary<int, string> m_dictionary = new Dictionary<int, string>();

		public DataDictionary_p()
		{
		}

		#region IPersistable_p Members

		public object PersistentValue
		{
			get
			{
				return this.m_dictionary;
			}
			set
			{
				// A value that is not an IDictionary<int, string> throws InvalidCastException
				// here, while null passes the cast and is stored.
				this.m_dictionary = ((global::System.Collections.Generic.IDictionary<int, string>)(value));
			}
		}
	
		public IPersistable_p clone(bool cloneChildren, int treeID)
		{
			DataDictionary_p retItem = new DataDictionary_p();
			// The pairs go into the new instance's own map, so later changes to either map leave
			// the other unchanged.
			foreach (KeyValuePair<int, string> pair in m_dictionary)
				retItem.m_dictionary.Add(pair);
			
			return retItem;
		}
		
		public bool removeFromDataBase()
		{
			return true;
		}
			#endregion
	}

}
