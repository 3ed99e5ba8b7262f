/*
 * Keeps a persistable map from string keys to double scores, with lookup, insert-or-overwrite and
 * an all-keys-present check. Values and PersistentValue expose the same dictionary, so assigning
 * through either replaces the store every other member reads.
 */
using System.Collections.Generic;
using System;
namespace PersistentData
{
    [global::Telerik.OpenAccess.Persistent]
	public class ScoringSettings_p : PersistentData.IPersistable_p
	{
        public IDictionary<string, double> Values { get { return this.m_Values; } set { this.m_Values = value; } }

        public int noOfEntries() { return this.m_Values.Count; }

        /// <summary>
        /// A missing key yields -1, which matches a stored -1, so checkEntries is the way to
        /// confirm presence.
        /// </summary>
        public double getEntry(string entry)
        {
            if (this.m_Values.ContainsKey(entry))
            {
                return this.m_Values[entry];
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Repeated keys overwrite: setEntry("a", 1) then setEntry("a", 2) leaves one entry with
        /// value 2.
        /// </summary>
        public void setEntry(string entry, double val)
        {
            if (this.m_Values.ContainsKey(entry))
            {
                this.m_Values[entry] = val;
            }
            else
            {
                this.m_Values.Add(entry, val);
            }
        }

        /// <summary>
        /// Stops at the first absent key; an empty list returns true.
        /// </summary>
        public bool checkEntries(List<string> entries)
        {
            foreach (string s in entries)
            {
                if (!this.m_Values.ContainsKey(s))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The setter casts, so a value that is not an IDictionary&lt;string, double&gt; throws
        /// InvalidCastException.
        /// </summary>
        public object PersistentValue { get { return this.m_Values; } set { this.m_Values = (IDictionary<string, double>)value; } }

        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool removeFromDataBase() { return true; }

        /// <summary>
        /// Starts empty so lookups and counts work before any assignment.
        /// </summary>
        private IDictionary<string, double> m_Values = new Dictionary<string, double>();
    }
}
