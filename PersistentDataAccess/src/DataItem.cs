using System.Collections.Generic;
using System.Linq;
using PersistentData;

namespace PersistentDataAccess
{
    /// <summary>
    /// An entry of a catalogue of the persistent data (an ink, colour bar, press or target): its
    /// container, whose named child nodes hold the entry's values. A new entry has a container of
    /// its own until a handler stores it in its catalogue.
    /// </summary>
    public abstract class DataItem
    {
        private readonly DataContainer_p m_container;

        protected DataItem(DataContainer_p container)
        {
            m_container = container;
        }

        internal DataContainer_p Container
        {
            get { return m_container; }
        }

        /// <summary>The value of the named node; null when the entry has no such node.</summary>
        public object this[string key]
        {
            get
            {
                DataContainer_p node = m_container.Children.FirstOrDefault(c => c.Name == key);
                return node == null || node.PersistentData == null ? null : node.PersistentData.PersistentValue;
            }
            set
            {
                DataContainer_p node = m_container.Children.FirstOrDefault(c => c.Name == key);
                if (node == null)
                {
                    node = new DataContainer_p(key);
                    node.TreeID = m_container.TreeID;
                    node.Parent = m_container;
                    m_container.addChild(node);
                }
                if (!(node.PersistentData is PersistentDataHolder_p))
                {
                    PersistentDataHolder_p holder = new PersistentDataHolder_p();
                    holder.TreeID = m_container.TreeID;
                    node.PersistentData = holder;
                }
                if (value is DoubleList_p)
                {
                    ((DoubleList_p)value).TreeID = m_container.TreeID;
                }
                else if (value is StringList_p)
                {
                    ((StringList_p)value).TreeID = m_container.TreeID;
                }
                node.PersistentData.PersistentValue = value;
            }
        }

        protected T Get<T>(string key, T otherwise)
        {
            object value = this[key];
            return value is T ? (T)value : otherwise;
        }

        /// <summary>
        /// Stores the entry: a changed entry of the catalogue is committed, a new one gets a tree id
        /// of its own, registered as kind, and is added to the catalogue.
        /// </summary>
        internal static void Store(DataItem item, IDictionary<int, DataContainer_p> catalogue, string kind, System.Func<int, DataContainer_p, bool> add)
        {
            if (catalogue.Values.Contains(item.m_container))
            {
                ObjectScopeProvider.BeginTransaction();
                ObjectScopeProvider.CommitTransaction();
                return;
            }
            int id = PersistentDataHandler.getNewDataContainerID();
            PersistentDataHandler.saveDataContainerID(id, kind);
            SetTreeID(item.m_container, id);
            add(id, item.m_container);
        }

        private static void SetTreeID(DataContainer_p container, int id)
        {
            container.TreeID = id;
            PersistentDataHolder_p holder = container.PersistentData as PersistentDataHolder_p;
            if (holder != null)
            {
                holder.TreeID = id;
                if (holder.PersistentValue is DoubleList_p)
                {
                    ((DoubleList_p)holder.PersistentValue).TreeID = id;
                }
                else if (holder.PersistentValue is StringList_p)
                {
                    ((StringList_p)holder.PersistentValue).TreeID = id;
                }
            }
            foreach (DataContainer_p child in container.Children)
            {
                SetTreeID(child, id);
            }
        }
    }
}
