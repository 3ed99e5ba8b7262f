/*
 * Keeps an ordered, persisted list of DataContainer_p items and removes them from the database as
 * they leave the list. clone builds a new list that shares the same container objects instead of
 * copying them. Reading PersistentValue returns the list itself. Setting it either adopts a given
 * IList or copies the entries of another list. removeFromDataBase deletes every container, then
 * empties the list.
 */
using Telerik.OpenAccess;
using Zalterix.ColorLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.Core;

namespace PersistentData
{
    [Persistent]
    public class DataContainerList_p : IPersistable_p
    {
        [Depend]
        [ItemType(typeof(DataContainer_p))]
        private IList<DataContainer_p> m_DataContainers = new List<DataContainer_p>();
        public IList<DataContainer_p> DataContainers { get { return m_DataContainers; } }



        #region DataContainer_p
        public bool addDataContainer(DataContainer_p newDataContainer)
        {
            m_DataContainers.Add(newDataContainer);
            return true;
        }

        public bool removeDataContainer(int index)
        {
            // Valid indexes are 0 to Count-1. An out-of-range index is logged and returns false,
            // leaving the list unchanged.
            if (!indexExists(index))
            {
                LoggingService.Info("Failed to remove DataContainer. DataContainer index does not exist");
                return false;
            }
            // The database record is removed while the index still points at this container,
            // before RemoveAt shifts later entries down.
            m_DataContainers[index].removeFromDataBase();
            m_DataContainers.RemoveAt(index);
            return true;
        }

        public bool indexExists(int DataContainerIndex)
        {
            if (DataContainerIndex >= 0 && DataContainerIndex < DataContainers.Count)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region implemented from IPersistable_p

        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            DataContainerList_p newPersistentDataContainerList = new DataContainerList_p();
            foreach (DataContainer_p dataContainer in DataContainers)
            {
                newPersistentDataContainerList.addDataContainer(dataContainer);
            }
            return newPersistentDataContainerList;
        }


        public object PersistentValue
        {
            get { return this; }
            set
            {
                // Any IList is cast to IList<DataContainer_p> and used as the backing list itself,
                // not copied. Values of any other type are ignored.
                if (value is System.Collections.IList)
                {
                    m_DataContainers = (IList<DataContainer_p>)value;
                }
                else if (value is DataContainerList_p)
                {
                    // Assigning this list to itself returns early, since Clear would otherwise
                    // empty the very list being copied from.
                    if (Equals(value))
                    {
                        return;
                    }
                    m_DataContainers.Clear();
                    foreach (DataContainer_p dataContainer in ((DataContainerList_p)value).DataContainers)
                    {
                        addDataContainer(dataContainer);
                    }
                }
            }
        }
        public bool removeFromDataBase()
        {
            // Each container removes its own database data first; the list is then cleared so no
            // deleted container stays referenced.
            foreach (DataContainer_p dataContainer in m_DataContainers)
                {
                    dataContainer.removeFromDataBase();
                }
            m_DataContainers.Clear();
            return true;
        }
        #endregion

    }
}
