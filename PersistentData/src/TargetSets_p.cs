/*
 * Keeps a persisted collection of target sets keyed by integer ID, along with a "current" set that
 * is not stored. Lookups by name, identifier or ID scan the dictionary, while the list getters
 * copy it into a SortedDictionary so results come back in ascending ID order. Adding and removing
 * a set wrap the dictionary change in an ObjectScopeProvider transaction, then record or release
 * the ID through PersistentDataHandler. Assigning CurrentTargetSet through the property broadcasts
 * a message, but adding a set writes the field directly and sends none.
 */
using System.Collections;
using System.Collections.Generic;
using Telerik.OpenAccess;

namespace PersistentData
{
    [Persistent]
    public class TargetSets_p : IPersistable_p
    {
        /// <summary>
        /// Keyed by the same ID that the add methods write into each set's TargetSetID.
        /// </summary>
        [Depend]
        IDictionary<int, Targets_p> m_targetSets = new Dictionary<int, Targets_p>();

        /// <summary>
        /// Not persisted, so after loading this is null until a set is chosen.
        /// </summary>
        [Transient()]
        Targets_p m_currentTargetSet = null;
        public IDictionary<int, Targets_p> TargetSets
        {
            get
            {
                // Returns a sorted copy, so adding or removing keys on the result leaves the
                // stored dictionary alone, though the Targets_p objects are shared.
                IDictionary<int, Targets_p> targetSets = new SortedDictionary<int, Targets_p>(m_targetSets);
                return targetSets;
            }
        }
        public Targets_p CurrentTargetSet
        {
            get
            {
                return m_currentTargetSet;
            }
            set {
                m_currentTargetSet = value;
                // The message goes out on every assignment, even when the value is null or
                // unchanged.
                Base.Services.MessagingService.MessagingManager.SendMessage("/TargetTolerance/CurrentTargetSetChanged", m_currentTargetSet);
            }
        }
        public TargetSets_p()
        {
        }
        public bool setCurrentTargetSetByID(int ID)
        {
            Targets_p targetSet;
            // An unknown ID leaves the current set as it was and returns false.
            if (m_targetSets.TryGetValue(ID, out targetSet))
            {
                CurrentTargetSet = targetSet;
                return true;
            }
            else
                return false;
        }
        public bool setCurrentTargetSetByName(string name)
        {
            Targets_p targetSet;
            // getTargetSets yields ascending IDs, so if two sets share a name the one with the
            // lowest ID is chosen.
            foreach (var item in getTargetSets())
            {
                targetSet = (Targets_p)item;
                if (targetSet.TargetSetName == name)
                {
                    CurrentTargetSet = targetSet;
                    return true;
                }
            }
            return false;
        }
        public ArrayList getTargetSetNames()
        {
            ArrayList list = new ArrayList();
            IDictionary<int, Targets_p> sortedDic = new SortedDictionary<int, Targets_p>(m_targetSets);
            if (sortedDic.Count > 0)
            {
                foreach (var item in sortedDic)
                {
                    list.Add(item.Value.TargetSetName);
                }
            }
            return list;
        }
        public ArrayList getTargetSetShortNames()
        {
            ArrayList list = new ArrayList();
            IDictionary<int, Targets_p> sortedDic = new SortedDictionary<int, Targets_p>(m_targetSets);
            if (sortedDic.Count > 0)
            {
                foreach (var item in sortedDic)
                {
                    list.Add(item.Value.TargetSetShortName);
                }
            }
            return list;
        }
        /// <summary>
        /// Unlike setCurrentTargetSetByName, this walks the unsorted dictionary, so with duplicate
        /// names the match returned follows dictionary order.
        /// </summary>
        public Targets_p getTargetSetByName(string name)
        {
            foreach (var item in m_targetSets)
            {
                if (item.Value.TargetSetName == name)
                {
                    return item.Value;
                }
            }
            return null;
        }
        public Targets_p getTargetSetByIdentifier(string identifier)
        {
            foreach (var item in m_targetSets)
            {
                if (item.Value.TargetSetIdentifier == identifier)
                {
                    return item.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null when no key equals targetID.
        /// </summary>
        public Targets_p getTargetSetByID(int targetID)
        {
            foreach (var item in m_targetSets)
            {
                if (item.Key == targetID)
                {
                    return item.Value;
                }
            }
            return null;
        }
        public ArrayList getTargetSets()
        {
            ArrayList list = new ArrayList();
            IDictionary<int, Targets_p> sortedDic = new SortedDictionary<int, Targets_p>(m_targetSets);
            if (sortedDic.Count > 0)
            {
                foreach (var item in sortedDic)
                {
                    list.Add(item.Value);
                }
            }
            return list;
        }
        public void addTargetSet(Targets_p targetSet)
        {
            // The ID comes from PersistentDataHandler and is recorded there under the label
            // "Target set" only after the commit.
            int id = PersistentDataHandler.getNewDataContainerID();
            targetSet.TargetSetID = id;
            ObjectScopeProvider.BeginTransaction();
            // Dictionary.Add throws ArgumentException if the ID is already present.
            m_targetSets.Add(id, targetSet);
            m_currentTargetSet = targetSet;
            ObjectScopeProvider.CommitTransaction();
            PersistentDataHandler.saveDataContainerID(id, "Target set");
        }
        public void addTargetSet(Targets_p targetSet, int newTargetSetID)
        {
            targetSet.TargetSetID = newTargetSetID;
            // Joins a transaction that is already active instead of starting a new one, but
            // commits in either case.
            if (!((IObjectContext)ObjectScopeProvider.ObjectScope()).Transaction.IsActive)
            {
                ObjectScopeProvider.BeginTransaction();
            }
            m_targetSets.Add(newTargetSetID, targetSet);
            m_currentTargetSet = targetSet;
            ObjectScopeProvider.CommitTransaction();
            PersistentDataHandler.saveDataContainerID(newTargetSetID, "Target set");
        }
        public void removeTargetSet(int ID)
        {
            // Looping over the sorted copy from TargetSets lets m_targetSets.Remove run inside the
            // loop without breaking enumeration.
            foreach (var item in TargetSets)
            {
                if (item.Key == ID)
                {
                    // Each target is deleted and its ID released before the set itself is removed
                    // from the object scope and the dictionary.
                    ArrayList IDs = item.Value.getTargetIDList();
                    foreach (int iD in IDs)
                    {
                        item.Value.deleteTarget(iD);
                        PersistentDataHandler.removeDataContainerID(iD);
                    }
                    ObjectScopeProvider.BeginTransaction();
                    ((IObjectContext)ObjectScopeProvider.ObjectScope()).Remove(item.Value);
                    m_targetSets.Remove(ID);
                    ObjectScopeProvider.CommitTransaction();
                    PersistentDataHandler.removeDataContainerID(ID);
                }
            }
        }

        public object PersistentValue
        {
            get
            {
                // The container stands for itself as its persistent value, and assignments to it
                // are ignored.
                return this;
            }
            set
            {
            }
        }
        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            // The copy holds the same Targets_p references under the same keys, and its current
            // set starts out null.
            var newTargetSetOnePair = new TargetSets_p();
            foreach (var item in m_targetSets)
            {
                newTargetSetOnePair.m_targetSets.Add(item.Key, item.Value);
            }
            return newTargetSetOnePair;
        }
        public bool removeFromDataBase()
        {
            return true;
        }
    }
}
