using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using ICSharpCode.Core;

using System.Collections;
using Base;
using Telerik.OpenAccess;

namespace PersistentData
{
    /// <summary>
    /// Class to save double lists in data base
    /// </summary>
    [Persistent]
    public class DoubleList_p:IPersistable_p
    {
        // Properties
        #region Properties

        /// <summary>
        /// ID for identification in tree (initial = -1)
        /// </summary>
        public int TreeID
        {
            // Starts at -1 until clone or setAllValues assigns an ID.
            get { return m_TreeID; }
            set { m_TreeID = value; }
        }

        /// <summary>
        /// Actual persistent value
        /// </summary>
        public IList<double> List
        {
            get { return m_list; }
            set { m_list = value; }
        }

        /// <summary>
        /// Conversion of double list in array
        /// </summary>
        public double[] ListToArray
        {
            // Builds a new array on every read, so changes to the returned array never reach List.
            get
            {
                double[] arrays = new double[List.Count];
                for (int i = 0; i < List.Count; i++)
                {
                    arrays[i] = List[i];
                }
                return arrays;
            }
        }

        #endregion



        private int m_TreeID = -1;
        private IList<double> m_list = new List<double>();

        public DoubleList_p()
        { }

        /// <summary>
        /// Values are appended in array order to the default empty list; a null array throws before
        /// anything is added.
        /// </summary>
        public DoubleList_p(double[] valueArray)
        {
            foreach (double value in valueArray)
            {
                List.Add(value);
            }
        }

        /// <summary>
        /// Overwrites only the existing entries, so Count never changes; an empty list stays empty.
        /// A differing tree ID is logged and then taken over.
        /// </summary>
        public void setAllValues(double valToSet, int treeID)
        {
            if (TreeID != treeID)
            {
                Debug.WriteLine("DoubleList ID: " + TreeID + "(" + treeID + ")");
                TreeID = treeID;
            }
            for (int i = 0; i < List.Count; i++)
            {
                List[i] = valToSet;
            }
        }


        #region functions

        /// <summary>
        /// Returns the mean of the list
        /// </summary>
        /// <returns></returns>
        public double mean()
        {
            double mean = 0;
            foreach (double value in List)
            {
                mean += value;
            }
            // An empty list gives 0 / 0, which is NaN rather than an exception.
            return mean / List.Count;
        }

        /// <summary>
        /// Returns the result of function mean() with accuracy 'decimalplaces'
        /// </summary>
        /// <returns></returns>
        public double mean(int decimalplaces)
        {
            double mean = this.mean();
            // Math.Round rounds halves to even by default, e.g. a mean of 2.5 with 0 places gives
            // 2. decimalplaces must be 0 to 15.
            return Math.Round(mean, decimalplaces);
        }

        /// <summary>
        /// Addes a double value to the series
        /// </summary>
        /// <param name="item"></param>
        public void add(double item)
        {
            List.Add(item);
        }

        /// <summary>
        /// Removes all elements in series
        /// </summary>
        public void removeAll()
        {
            List.Clear();
        }


        /// <summary>
        /// Returns true, if all values are equal to the mean in the accuracy of Numerics.AreEqual
        /// </summary>
        /// <returns></returns>
        public bool allValuesAreEqual()
        {
            // For an empty list the mean is NaN, but the loop never runs, so the result is true.
            double mean = this.mean();
            foreach (double item in List)
            {
                // Compares against the mean with a tolerance, unlike Equals, which compares
                // exactly.
                if (!Numerics.AreEqual(mean, item)) { return false; }
            }
            return true;
        }
        #endregion functions



        public override bool Equals(object obj)
        {
            if (obj is DoubleList_p)
            {
                DoubleList_p series = (DoubleList_p)obj;
                // Equal only with the same count and the same values in the same order.
                if ((List == null) || (series.List == null) || (series.List.Count != List.Count)) { return false; }
                else
                {
                    int counter = 0;
                    foreach (double item in List)
                    {
                        // Exact comparison with !=, so values that differ by rounding are unequal.
                        // A NaN entry never equals itself.
                        if (item != series.List[counter])
                        {
                            return false;
                        }
                        counter++;
                    }
                    return true;
                }
            }
            else { return false; }
        }

        
        /// <summary>
        /// Returns an entire string as representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null List is written as "null", an empty one as "".
            string listString = "null";
            if (List != null)
            {
                listString = "";
                foreach (double value in List)
                {
                    listString += value.ToString() + ";";
                }
                if (listString.Length > 0)
                {
                    // Drops the trailing ";", e.g. [1.5, 2] gives "1.5;2". Numbers use the current
                    // culture's format.
                    listString = listString.Substring(0, listString.Length - 1);
                }
            }
            return listString;
        }

        public string ToString(string separator)
        {
            string listString = "null";
            if (List != null)
            {
                listString = "";
                foreach (double value in List)
                {
                    listString += value.ToString() + separator;
                }
                // An empty list leaves "", which is shorter than a non-empty separator, so nothing
                // is cut.
                if (listString.Length >= separator.Length)
                {
                    listString = listString.Substring(0, listString.Length - separator.Length);
                }
            }
            return listString;
        }

        #region IPersistable_p Members

        /// <summary>
        /// Returns an exact copy of this instance. If cloneChildren are true, all clones of subtree will also be
        /// cloned, otherwise they will keep their instances 
        /// (so no cloning in a deep sense). For PersistentData an id is needed, so that the TreeView may be built
        /// right in recursion.
        /// </summary>
        /// <param name="cloneChildren"></param>
        /// <returns></returns>
        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            // Values are copied into a new list, so later changes to either list do not affect the
            // other. A null List gives an empty copy.
            DoubleList_p clone = new DoubleList_p();
            clone.TreeID = treeID;
            if (List != null) {
                foreach (double value in List) {
                    clone.add(value);
                }
            }
            return clone;
        }

        /// <summary>
        /// Returns the class, that is stored in the PersistentValue- Property
        /// </summary>
        public object PersistentValue {
            get {
                return this.List;
            }
            set {
                // Throws InvalidCastException unless the value is an IList<double>; null is
                // accepted.
                this.List = (IList<double>)value;
            }
        }

        /// <summary>
        /// Removes this instance from data base
        /// </summary>
        /// <returns></returns>
        public bool removeFromDataBase()
        {
            ObjectScopeProvider.BeginTransaction();
            // An object without an ID was never stored, so the open transaction is rolled back and
            // removal counts as done.
            if (ObjectScopeProvider.ObjectScope().GetObjectId(this) == null) 
            { 
                ObjectScopeProvider.ObjectScope().Transaction.Rollback();
                return true;
            } 
            try {
                ObjectScopeProvider.ObjectScope().Remove(this);
                ObjectScopeProvider.CommitTransaction();
            } catch(Exception ex) {
                LoggingService.Error("Error while removing DoubleList_p from database!\n" + ex.StackTrace); 
                // The transaction begun above is rolled back on failure too, and false tells the
                // caller nothing was removed.
                ObjectScopeProvider.ObjectScope().Transaction.Rollback();
                return false;
            }
            return true;
        }

        #endregion
    }
}
