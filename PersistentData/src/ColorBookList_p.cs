/*
 * Keeps a persisted map from integer IDs to color book containers and wraps each change in an
 * ObjectScopeProvider transaction. Adding rejects an ID already in the map. Removal goes either by
 * book name, found through each book's "ColorBookName" data node, or by ID. A successful removal
 * also passes the ID to PersistentDataHandler.removeDataContainerID, and new IDs come from
 * PersistentDataHandler.
 */
using System;
using System.Collections.Generic;
using Telerik.OpenAccess;
using ICSharpCode.Core;

namespace PersistentData
{
    [Persistent]
    public class ColorBookList_p : IPersistable_p
    {
        [FieldAlias("ColorBooks")]
        [Depend]
        IDictionary<Int32, DataContainer_p> m_ColorBooks = new Dictionary<int, DataContainer_p>();
        /// <summary>
        /// Returns the stored dictionary itself, so changes made through it skip the transactions
        /// the methods below open.
        /// </summary>
        public IDictionary<Int32, DataContainer_p> ColorBooks { get { return m_ColorBooks; } }

        public ColorBookList_p() { }

        //ADD
        public bool addColorBook(Int32 ColorBookID, DataContainer_p newBook)
        {
            // A duplicate ID is logged and rejected before any transaction is opened.
            if (idExists(ColorBookID))
            {
                LoggingService.Warn("Failed to add color book. ID already exists");
                return false;
            }
            ObjectScopeProvider.BeginTransaction();
            // Refreshed before the add, so the add works on the stored state and the new entry is
            // committed with it.
            ObjectScopeProvider.ObjectScope().Refresh(m_ColorBooks);
            m_ColorBooks.Add(ColorBookID, newBook);
            ObjectScopeProvider.CommitTransaction();
            return true;

        }

        //end ADD

        public bool removeColorBook(string bookName)
        {
            // Finds the first book whose name matches, then scans for its key by reference; -1
            // means no match, so an unknown name returns false.
            DataContainer_p node = getContainerByName(bookName);
            Int32 removeId = -1;

            if (node != null)
            {
                foreach (KeyValuePair<Int32, DataContainer_p> element in m_ColorBooks)
                {
                    if (element.Value == node)
                    {
                        removeId = element.Key;
                        break; // break out of for
                    }
                }
            }

            if (removeId >= 0)
            {
                // The ID is passed to removeDataContainerID only after the removal is committed.
                ObjectScopeProvider.BeginTransaction();
                m_ColorBooks.Remove(removeId);
                ((IObjectContext)ObjectScopeProvider.ObjectScope()).Transaction.Commit();
                PersistentDataHandler.removeDataContainerID(removeId);
                return true;
            }
            return false;
        }

        //DELETE
        public bool deleteColorBook(int BookID)
        {
            // An unknown ID is logged and returns false without a transaction.
            if (!idExists(BookID))
            {
                LoggingService.Warn("Failed to remove color book. ID doesn't exist");
                return false;
            }

            ObjectScopeProvider.BeginTransaction();
            bool result= m_ColorBooks.Remove(BookID);
            ObjectScopeProvider.CommitTransaction();

            // The ID is passed on only if Remove reported that the entry was there.
            if (result)
            {
                PersistentDataHandler.removeDataContainerID(BookID);
            }

            return true;
        }
        //end DELETE
        public DataContainer_p getContainerByName(string name)
        {
            // The first book whose name value equals the given name wins; if none matches, the
            // result is null.
            foreach (KeyValuePair<Int32, DataContainer_p> element in m_ColorBooks)
            {
                DataContainer_p node = PersistentDataHandler.getDataNodeByName("ColorBookName", element.Value);

                // Books without a name node, or whose name value is not a string, are skipped
                // rather than compared.
                if (node != null && node.PersistentData.PersistentValue is String)
                {
                    if ((String)node.PersistentData.PersistentValue == name)
                    {
                        return element.Value;
                    }
                }
            }
            return null;
        }

        public bool idExists(Int32 ID)
        {
            // A linear scan over the keys, giving the same answer as ContainsKey.
            foreach (Int32 element in m_ColorBooks.Keys)
            {
                if (ID == element)
                {
                    return true;
                }
            }
            return false;
        }

        public Int32 getNewID()
        {
            return PersistentDataHandler.getNewDataContainerID();
        }


        #region IPersistable_p Members

        public IPersistable_p clone(bool cloneChildren, Int32 treeID)
        {
            ColorBookList_p list = new ColorBookList_p();

            // Each entry is re-added through addColorBook, so every copy step runs its own
            // transaction, and the new list holds the same container objects.
            foreach (KeyValuePair<Int32, DataContainer_p> element in ColorBooks)
            {
                    list.addColorBook(element.Key, element.Value);
            }

            return list;
        }

        public Object PersistentValue
        {
            get
            {
                return ColorBooks;
            }
            set
            {
                // The cast needs a Dictionary; any other IDictionary type throws
                // InvalidCastException.
                m_ColorBooks = (Dictionary<Int32, DataContainer_p>)value;
            }
        }

        public bool removeFromDataBase()
        {
            // Reports success without doing any work.
            return true;
        }

        #endregion
    }
}
