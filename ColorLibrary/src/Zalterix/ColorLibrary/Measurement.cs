using System;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace Zalterix.ColorLibrary
{
	/// <summary>
	/// Basisklasse für die Messung
	/// </summary>
	public class Measurement
	{
		#region Member Variables
		private ListDictionary m_values = new ListDictionary();
		private DateTime m_measurementDateTime;
        private string m_name;
		#endregion

		#region Properties
		/// <summary>
		/// DateTime of measurement
		/// </summary>
		public DateTime DateTime
		{
			get { return m_measurementDateTime; }
			set { m_measurementDateTime = value; }
		}

        /// <summary>
        /// name of measurement
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

		public ListDictionary Values
		{
			get { return m_values; }
			set { m_values = value; }
		}
#pragma warning disable 1591
		#endregion

		// get List of Objects in m_values as List of strings
		public List<string> GetContentList()
		{
			if (m_values == null)
			{
				return null;
			}
			List<string> contentList = new List<string>();
			foreach (object obj in m_values.Keys)
			{
				if (obj is string)
				{
					contentList.Add(obj as string);
				}
				else
				{
					contentList.Add(obj.ToString());
				}
			}
			return contentList;
		}
	}
}
#pragma warning restore 1591
