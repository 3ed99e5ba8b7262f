// Part of the OpenAccess stand-in (see OpenAccess.cs): the object scope of the classic API. A scope
// loads the stored objects it is asked for together with everything they reach, keeps one instance
// of each stored row, and at Commit writes what changed: objects reached from stored or added ones
// are inserted, changed fields updated, changed collections rewritten, removed objects (and what
// their [Depend] fields hold) deleted, all in one transaction of the database. Rollback brings
// every object back to its stored state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Telerik.OpenAccess.Runtime
{
    /// <summary>The id of a stored object: its class and the key of its row.</summary>
    internal class ObjectIdentity : IObjectId
    {
        public ObjectIdentity(ClassMap map, int id)
        {
            Class = map;
            Id = id;
        }

        public ClassMap Class { get; private set; }

        public int Id { get; private set; }

        public override bool Equals(object obj)
        {
            ObjectIdentity other = obj as ObjectIdentity;
            return other != null && other.Id == Id && other.Class.Type == Class.Type;
        }

        public override int GetHashCode()
        {
            return Class.Type.GetHashCode() ^ Id;
        }

        public override string ToString()
        {
            return Class.Type.Name + "-" + Id;
        }
    }

    /// <summary>What a scope knows of one of its objects: its row and what the database holds for each field.</summary>
    internal class ObjectState
    {
        public ObjectScope Scope;
        public ClassMap Class;
        public int Id;
        public bool Deleted;
        /// <summary>Per field: the stored value, the id of a referenced object, or the entries of a collection.</summary>
        public object[] Stored;
        /// <summary>Per field: the collection instance the object held when it was loaded or stored.</summary>
        public object[] Collections;

        public ObjectIdentity Identity
        {
            get { return new ObjectIdentity(Class, Id); }
        }
    }

    internal class ReferenceComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();

        public new bool Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(object obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }

    /// <summary>
    /// The rows objects are loaded from: read from the database as they are asked for, or, for
    /// loading many objects at once, each table read whole the first time it is needed.
    /// </summary>
    internal class Rows : IDisposable
    {
        private readonly Store m_store;
        private readonly bool m_whole;
        private readonly Dictionary<string, Dictionary<int, Dictionary<string, object>>> m_tables = new Dictionary<string, Dictionary<int, Dictionary<string, object>>>();
        private readonly Dictionary<string, ILookup<int, Dictionary<string, object>>> m_groups = new Dictionary<string, ILookup<int, Dictionary<string, object>>>();
        private SqlConnection m_connection;

        public Rows(Store store, bool whole)
        {
            m_store = store;
            m_whole = whole;
        }

        private SqlConnection Connection
        {
            get { return m_connection ?? (m_connection = m_store.Open()); }
        }

        /// <summary>The row of an object, null when there is none.</summary>
        public Dictionary<string, object> Row(ClassMap map, int id)
        {
            if (!m_whole)
            {
                return Store.Query(Connection, "SELECT * FROM [" + map.Table + "] WHERE [" + map.IdColumn + "] = @p0", id).FirstOrDefault();
            }
            Dictionary<int, Dictionary<string, object>> table;
            if (!m_tables.TryGetValue(map.Table, out table))
            {
                table = Store.Query(Connection, "SELECT * FROM [" + map.Table + "]").ToDictionary(r => Convert.ToInt32(r[map.IdColumn]));
                m_tables.Add(map.Table, table);
            }
            Dictionary<string, object> row;
            return table.TryGetValue(id, out row) ? row : null;
        }

        /// <summary>The rows of a table whose column holds the owner's id, in the given order.</summary>
        public IEnumerable<Dictionary<string, object>> Group(string table, string column, int owner, string order)
        {
            string select = "SELECT * FROM [" + table + "]";
            if (!m_whole)
            {
                return Store.Query(Connection, select + " WHERE [" + column + "] = @p0 ORDER BY [" + order + "]", owner);
            }
            ILookup<int, Dictionary<string, object>> groups;
            string key = table + "|" + column;
            if (!m_groups.TryGetValue(key, out groups))
            {
                groups = Store.Query(Connection, select + " WHERE [" + column + "] IS NOT NULL ORDER BY [" + order + "]").ToLookup(r => Convert.ToInt32(r[column]));
                m_groups.Add(key, groups);
            }
            return groups[owner];
        }

        public void Dispose()
        {
            if (m_connection != null)
            {
                m_connection.Dispose();
            }
        }
    }

    internal class ObjectScope : IObjectScope
    {
        /// <summary>Every object any scope has stored or loaded, with its state in that scope.</summary>
        private static readonly ConditionalWeakTable<object, ObjectState> s_stored = new ConditionalWeakTable<object, ObjectState>();

        private readonly Store m_store;
        private readonly Dictionary<object, ObjectState> m_states = new Dictionary<object, ObjectState>(ReferenceComparer.Instance);
        private readonly Dictionary<ObjectIdentity, object> m_objects = new Dictionary<ObjectIdentity, object>();
        private readonly List<object> m_added = new List<object>();
        private readonly HashSet<object> m_dropped = new HashSet<object>(ReferenceComparer.Instance);
        private readonly ScopeTransaction m_transaction;
        private readonly ScopeTransactionProperties m_properties = new ScopeTransactionProperties();
        private bool m_active;

        public ObjectScope(Store store)
        {
            m_store = store;
            m_transaction = new ScopeTransaction(this);
        }

        public Store Store
        {
            get { return m_store; }
        }

        public ITransaction Transaction
        {
            get { return m_transaction; }
        }

        public ITransactionProperties TransactionProperties
        {
            get { return m_properties; }
        }

        #region Objects

        public void Add(object entity)
        {
            lock (m_states)
            {
                ObjectState state = Owner(entity, Map(entity));
                if (state != null)
                {
                    state.Deleted = false;
                    return;
                }
                s_stored.Remove(entity);
                m_dropped.Remove(entity);
                if (!m_added.Contains(entity, ReferenceComparer.Instance))
                {
                    m_added.Add(entity);
                }
            }
        }

        /// <summary>Removes the object, and what its [Depend] fields hold, at the next Commit.</summary>
        public void Remove(object entity)
        {
            if (entity == null)
            {
                return;
            }
            lock (m_states)
            {
                ClassMap map = Map(entity);
                ObjectState state = Owner(entity, map);
                if (state != null)
                {
                    if (state.Deleted)
                    {
                        return;
                    }
                    state.Deleted = true;
                }
                else
                {
                    if (!m_dropped.Add(entity))
                    {
                        return;
                    }
                    m_added.RemoveAll(o => ReferenceEquals(o, entity));
                }
                foreach (FieldMap field in map.Fields.Where(f => f.Depend))
                {
                    foreach (object dependent in Objects(field, entity).ToList())
                    {
                        ObjectState other;
                        if (!s_stored.TryGetValue(dependent, out other) || other.Scope == this)
                        {
                            Remove(dependent);
                        }
                    }
                }
            }
        }

        /// <summary>The id of a stored object; null for one that was never stored.</summary>
        public IObjectId GetObjectId(object entity)
        {
            lock (m_states)
            {
                if (entity == null)
                {
                    throw new Exceptions.InvalidOperationException("null has no object id.");
                }
                ObjectState state = Owner(entity, Map(entity));
                return state == null ? null : state.Identity;
            }
        }

        /// <summary>The object of the id in this scope, loaded when the scope does not hold it yet.</summary>
        public object GetObjectById(IObjectId id)
        {
            lock (m_states)
            {
                ObjectIdentity identity = id as ObjectIdentity;
                ClassMap map = identity == null ? null : m_store.Model.For(identity.Class.Type);
                if (map == null)
                {
                    throw new Exceptions.InvalidOperationException("'" + id + "' is not the id of an object of this database.");
                }
                object entity;
                using (Rows rows = new Rows(m_store, true))
                {
                    entity = Load(new ObjectIdentity(map, identity.Id), rows);
                }
                if (entity == null)
                {
                    throw new Exceptions.InvalidOperationException("No object " + identity + " is stored.");
                }
                return entity;
            }
        }

        /// <summary>
        /// Reads the object again, with its collections; given one of the collections an object
        /// holds, reads that collection again. Changes not yet committed to it are lost.
        /// </summary>
        public void Refresh(object entity)
        {
            lock (m_states)
            {
                ObjectState state;
                if (entity == null)
                {
                    return;
                }
                using (Rows rows = new Rows(m_store, false))
                {
                    if (m_states.TryGetValue(entity, out state))
                    {
                        Dictionary<string, object> row = rows.Row(state.Class, state.Id);
                        if (row == null)
                        {
                            Forget(entity, state);
                            return;
                        }
                        for (int i = 0; i < state.Class.Fields.Count; i++)
                        {
                            state.Collections[i] = state.Class.Fields[i].IsCollection ? state.Class.Fields[i].Field.GetValue(entity) : null;
                            state.Stored[i] = Read(state.Class.Fields[i], row, rows, state.Id);
                        }
                        Restore(entity, state, rows);
                        return;
                    }
                    foreach (KeyValuePair<object, ObjectState> owner in m_states.ToList())
                    {
                        for (int i = 0; i < owner.Value.Class.Fields.Count; i++)
                        {
                            FieldMap field = owner.Value.Class.Fields[i];
                            if (field.IsCollection && ReferenceEquals(field.Field.GetValue(owner.Key), entity))
                            {
                                owner.Value.Collections[i] = entity;
                                owner.Value.Stored[i] = Read(field, null, rows, owner.Value.Id);
                                RestoreField(owner.Key, owner.Value, i, rows);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>The stored objects of a class (whose field has the value, given one), or their number.</summary>
        public List<object> Extent(ClassMap map, FieldMap where, object value, bool count)
        {
            lock (m_states)
            {
                string sql = "SELECT " + (count ? "COUNT(*) AS [n]" : "[" + map.IdColumn + "]") + " FROM [" + map.Table + "]" + (where == null ? "" : " WHERE [" + where.Column + "] = @p0");
                List<Dictionary<string, object>> ids;
                using (SqlConnection connection = m_store.Open())
                {
                    ids = Store.Query(connection, sql + (count ? "" : " ORDER BY [" + map.IdColumn + "]"), value);
                }
                if (count)
                {
                    return new List<object> { Convert.ToInt32(ids[0]["n"]) };
                }
                using (Rows rows = new Rows(m_store, true))
                {
                    return ids.Select(r => Load(new ObjectIdentity(map, Convert.ToInt32(r[map.IdColumn])), rows)).Where(o => o != null).ToList();
                }
            }
        }

        public IQuery GetOqlQuery(string oql)
        {
            return new OqlQuery(this, oql);
        }

        /// <summary>The class map of a stored object; any other object is refused.</summary>
        private ClassMap Map(object entity)
        {
            ClassMap map = entity == null ? null : m_store.Model.For(entity.GetType());
            if (map == null)
            {
                throw new Exceptions.InvalidOperationException("An object of type " + (entity == null ? "null" : entity.GetType().FullName) + " is not stored by this database.");
            }
            return map;
        }

        /// <summary>The object's state in this scope; null for an object no scope holds; another scope's object is refused.</summary>
        private ObjectState Owner(object entity, ClassMap map)
        {
            ObjectState state;
            if (m_states.TryGetValue(entity, out state))
            {
                return state;
            }
            if (s_stored.TryGetValue(entity, out state) && state.Scope != this && !state.Deleted)
            {
                throw new Exceptions.InvalidOperationException("The " + map.Type.Name + " object " + state.Identity + " belongs to another object scope.");
            }
            return null;
        }

        private void Register(object entity, ObjectState state)
        {
            m_states[entity] = state;
            m_objects[state.Identity] = entity;
            s_stored.Remove(entity);
            s_stored.Add(entity, state);
        }

        /// <summary>Drops a deleted object; it stays known as deleted, so that a reference left to it is not stored again.</summary>
        private void Forget(object entity, ObjectState state)
        {
            m_states.Remove(entity);
            m_objects.Remove(state.Identity);
            state.Deleted = true;
        }

        /// <summary>The stored objects a field of the object holds.</summary>
        private static IEnumerable<object> Objects(FieldMap field, object entity)
        {
            object value = field.Field.GetValue(entity);
            if (value == null || !field.HoldsObjects)
            {
                yield break;
            }
            if (field.Kind == FieldKind.Reference)
            {
                yield return value;
                yield break;
            }
            IEnumerable items = field.Kind == FieldKind.ReferenceDictionary ? Entries(value).Select(e => e.Value) : (IEnumerable)value;
            foreach (object item in items)
            {
                if (item != null)
                {
                    yield return item;
                }
            }
        }

        /// <summary>The entries of a dictionary, sorted by key.</summary>
        private static List<KeyValuePair<object, object>> Entries(object dictionary)
        {
            List<KeyValuePair<object, object>> entries = new List<KeyValuePair<object, object>>();
            foreach (DictionaryEntry entry in (IDictionary)dictionary)
            {
                entries.Add(new KeyValuePair<object, object>(entry.Key, entry.Value));
            }
            entries.Sort((x, y) => KeyOrder(x.Key, y.Key));
            return entries;
        }

        /// <summary>Dictionary keys in order: strings by their characters, numbers by value.</summary>
        private static int KeyOrder(object x, object y)
        {
            return x is string ? string.CompareOrdinal((string)x, (string)y) : Comparer.DefaultInvariant.Compare(x, y);
        }

        #endregion

        #region Loading

        /// <summary>The object of a row, with what it reaches; null when the row is gone.</summary>
        private object Load(ObjectIdentity identity, Rows rows)
        {
            object entity;
            if (identity == null)
            {
                return null;
            }
            if (m_objects.TryGetValue(identity, out entity))
            {
                return entity;
            }
            Dictionary<string, object> row = rows.Row(identity.Class, identity.Id);
            if (row == null)
            {
                return null;
            }
            entity = Activator.CreateInstance(identity.Class.Type, true);
            ObjectState state = new ObjectState
            {
                Scope = this,
                Class = identity.Class,
                Id = identity.Id,
                Stored = new object[identity.Class.Fields.Count],
                Collections = new object[identity.Class.Fields.Count]
            };
            Register(entity, state);
            for (int i = 0; i < state.Stored.Length; i++)
            {
                state.Stored[i] = Read(identity.Class.Fields[i], row, rows, identity.Id);
            }
            Restore(entity, state, rows);
            return entity;
        }

        /// <summary>What the database holds for a field of the object with the row.</summary>
        private object Read(FieldMap field, Dictionary<string, object> row, Rows rows, int id)
        {
            switch (field.Kind)
            {
                case FieldKind.Value:
                    return Value(row[field.Column], field.ItemType);
                case FieldKind.Reference:
                    return Identity(row[field.Column], field.Target ?? m_store.Model.ForName((string)row[field.ClassColumn]));
                case FieldKind.Inverse:
                    ClassMap target = field.Target;
                    string column = target.FieldNamed(field.Opposite).Column;
                    return rows.Group(target.Table, column, id, target.IdColumn).Select(r => Identity(r[target.IdColumn], target)).ToArray();
                case FieldKind.ValueList:
                case FieldKind.ReferenceList:
                    return rows.Group(field.Table, field.OwnerColumn, id, field.KeyColumn).Select(r => Item(field, r[field.ValueColumn])).ToArray();
                default:
                    List<KeyValuePair<object, object>> entries = rows.Group(field.Table, field.OwnerColumn, id, field.KeyColumn)
                        .Select(r => new KeyValuePair<object, object>(Value(r[field.KeyColumn], field.KeyType), Item(field, r[field.ValueColumn]))).ToList();
                    entries.Sort((x, y) => KeyOrder(x.Key, y.Key));
                    return entries.ToArray();
            }
        }

        private object Item(FieldMap field, object value)
        {
            return field.Kind == FieldKind.ValueList || field.Kind == FieldKind.ValueDictionary ? Value(value, field.ItemType) : Identity(value, field.Target);
        }

        private static object Value(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return Store.Column(Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        private static ObjectIdentity Identity(object id, ClassMap map)
        {
            return id == null || map == null ? null : new ObjectIdentity(map, Convert.ToInt32(id));
        }

        /// <summary>Sets every field of the object to what the database holds.</summary>
        private void Restore(object entity, ObjectState state, Rows rows)
        {
            for (int i = 0; i < state.Stored.Length; i++)
            {
                RestoreField(entity, state, i, rows);
            }
        }

        private void RestoreField(object entity, ObjectState state, int i, Rows rows)
        {
            FieldMap field = state.Class.Fields[i];
            object stored = state.Stored[i];
            switch (field.Kind)
            {
                case FieldKind.Value:
                    field.Field.SetValue(entity, stored);
                    return;
                case FieldKind.Reference:
                    field.Field.SetValue(entity, Load((ObjectIdentity)stored, rows));
                    return;
                case FieldKind.ValueList:
                case FieldKind.ReferenceList:
                case FieldKind.Inverse:
                    IList list = state.Collections[i] as IList ?? (IList)NewCollection(field);
                    state.Collections[i] = list;
                    field.Field.SetValue(entity, list);
                    list.Clear();
                    foreach (object item in (object[])stored)
                    {
                        list.Add(field.Kind == FieldKind.ValueList ? item : Load((ObjectIdentity)item, rows));
                    }
                    return;
                default:
                    IDictionary dictionary = state.Collections[i] as IDictionary ?? (IDictionary)NewCollection(field);
                    state.Collections[i] = dictionary;
                    field.Field.SetValue(entity, dictionary);
                    dictionary.Clear();
                    foreach (KeyValuePair<object, object> entry in (KeyValuePair<object, object>[])stored)
                    {
                        dictionary[entry.Key] = field.Kind == FieldKind.ValueDictionary ? entry.Value : Load((ObjectIdentity)entry.Value, rows);
                    }
                    return;
            }
        }

        private static object NewCollection(FieldMap field)
        {
            Type type = field.Field.FieldType;
            if (type.IsInterface)
            {
                type = field.Kind == FieldKind.ValueDictionary || field.Kind == FieldKind.ReferenceDictionary
                    ? typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ItemType)
                    : typeof(List<>).MakeGenericType(field.ItemType);
            }
            return Activator.CreateInstance(type);
        }

        #endregion

        #region Transactions

        private void Begin()
        {
            lock (m_states)
            {
                m_active = true;
            }
        }

        private void Commit()
        {
            lock (m_states)
            {
                if (!m_active)
                {
                    throw new Exceptions.InvalidOperationException("No transaction is active.");
                }
                Flush();
                m_active = false;
            }
        }

        /// <summary>Brings every object back to its stored state; objects not yet stored stay unstored.</summary>
        private void Rollback()
        {
            lock (m_states)
            {
                using (Rows rows = new Rows(m_store, false))
                {
                    foreach (KeyValuePair<object, ObjectState> entry in m_states.ToList())
                    {
                        entry.Value.Deleted = false;
                        Restore(entry.Key, entry.Value, rows);
                    }
                }
                m_added.Clear();
                m_dropped.Clear();
                m_active = false;
            }
        }

        /// <summary>The objects to insert: those added or reached from stored objects that no scope holds yet, in the order they are reached.</summary>
        private List<KeyValuePair<object, ObjectState>> Reach()
        {
            List<KeyValuePair<object, ObjectState>> fresh = new List<KeyValuePair<object, ObjectState>>();
            Dictionary<object, ObjectState> found = new Dictionary<object, ObjectState>(ReferenceComparer.Instance);
            HashSet<object> visited = new HashSet<object>(ReferenceComparer.Instance);
            Queue<object> queue = new Queue<object>(m_states.Where(s => !s.Value.Deleted).Select(s => s.Key).Concat(m_added));
            while (queue.Count > 0)
            {
                object entity = queue.Dequeue();
                if (!visited.Add(entity))
                {
                    continue;
                }
                ObjectState state;
                if (!m_states.TryGetValue(entity, out state))
                {
                    ObjectState other;
                    ClassMap map = m_store.Model.For(entity.GetType());
                    if (m_dropped.Contains(entity) || map == null || (s_stored.TryGetValue(entity, out other) && (other.Scope != this || other.Deleted)))
                    {
                        continue;
                    }
                    state = new ObjectState { Scope = this, Class = map };
                    found.Add(entity, state);
                    fresh.Add(new KeyValuePair<object, ObjectState>(entity, state));
                }
                if (state.Deleted)
                {
                    continue;
                }
                foreach (FieldMap field in state.Class.Fields)
                {
                    foreach (object item in Objects(field, entity))
                    {
                        queue.Enqueue(item);
                    }
                }
            }
            return fresh;
        }

        /// <summary>The id a reference to the object is stored with: null for none, a removed or an unstored object.</summary>
        private ObjectIdentity Reference(object entity, Dictionary<object, ObjectState> fresh)
        {
            ObjectState state;
            if (entity == null)
            {
                return null;
            }
            if (m_states.TryGetValue(entity, out state) || fresh.TryGetValue(entity, out state) || s_stored.TryGetValue(entity, out state))
            {
                return state.Deleted ? null : state.Identity;
            }
            return null;
        }

        /// <summary>What the database is to hold for a field of the object now.</summary>
        private object Current(FieldMap field, object entity, Dictionary<object, ObjectState> fresh)
        {
            object value = field.Field.GetValue(entity);
            switch (field.Kind)
            {
                case FieldKind.Value:
                    return Store.Column(value);
                case FieldKind.Reference:
                    return Reference(value, fresh);
                case FieldKind.ValueList:
                    return value == null ? new object[0] : ((IEnumerable)value).Cast<object>().Select(Store.Column).ToArray();
                case FieldKind.ReferenceList:
                case FieldKind.Inverse:
                    return value == null ? new object[0] : ((IEnumerable)value).Cast<object>().Select(o => (object)Reference(o, fresh)).ToArray();
                default:
                    return value == null ? new KeyValuePair<object, object>[0] : Entries(value)
                        .Select(e => new KeyValuePair<object, object>(e.Key, field.Kind == FieldKind.ValueDictionary ? Store.Column(e.Value) : Reference(e.Value, fresh))).ToArray();
            }
        }

        private static bool Same(object stored, object current)
        {
            if (stored is object[])
            {
                object[] x = (object[])stored;
                object[] y = (object[])current;
                return x.Length == y.Length && Enumerable.Range(0, x.Length).All(i => Equals(x[i], y[i]));
            }
            if (stored is KeyValuePair<object, object>[])
            {
                KeyValuePair<object, object>[] x = (KeyValuePair<object, object>[])stored;
                KeyValuePair<object, object>[] y = (KeyValuePair<object, object>[])current;
                return x.Length == y.Length && Enumerable.Range(0, x.Length).All(i => Equals(x[i].Key, y[i].Key) && Equals(x[i].Value, y[i].Value));
            }
            return Equals(stored, current);
        }

        /// <summary>The rows of a collection as the database is to hold them.</summary>
        private static List<object[]> CollectionRows(FieldMap field, int owner, object current)
        {
            if (current is object[])
            {
                object[] items = (object[])current;
                List<object[]> rows = new List<object[]>();
                for (int i = 0; i < items.Length; i++)
                {
                    rows.Add(new object[] { owner, i, items[i] });
                }
                return rows;
            }
            return ((KeyValuePair<object, object>[])current).Select(e => new object[] { owner, e.Key, e.Value }).ToList();
        }

        /// <summary>Writes what changed since the objects were loaded or last stored, in one transaction of the database.</summary>
        private void Flush()
        {
            List<KeyValuePair<object, ObjectState>> fresh = Reach();
            Dictionary<object, ObjectState> freshStates = fresh.ToDictionary(f => f.Key, f => f.Value, ReferenceComparer.Instance);
            List<KeyValuePair<object, ObjectState>> deleted = m_states.Where(s => s.Value.Deleted).ToList();
            List<KeyValuePair<object, ObjectState>> kept = m_states.Where(s => !s.Value.Deleted).ToList();
            Dictionary<object, object[]> current = new Dictionary<object, object[]>(ReferenceComparer.Instance);
            using (SqlConnection connection = m_store.Open())
            {
                Store.Execute(connection, "BEGIN TRANSACTION");
                try
                {
                    foreach (IGrouping<ClassMap, ObjectState> group in fresh.Select(f => f.Value).GroupBy(s => s.Class))
                    {
                        int next = KeyGenerator.Next(connection, group.Key, group.Count());
                        foreach (ObjectState state in group)
                        {
                            state.Id = next++;
                        }
                    }
                    foreach (KeyValuePair<object, ObjectState> entry in kept.Concat(fresh))
                    {
                        current[entry.Key] = entry.Value.Class.Fields.Select(f => Current(f, entry.Key, freshStates)).ToArray();
                    }
                    foreach (KeyValuePair<object, ObjectState> entry in deleted)
                    {
                        foreach (FieldMap field in entry.Value.Class.Fields.Where(f => f.HasTable))
                        {
                            Store.Execute(connection, "DELETE FROM [" + field.Table + "] WHERE [" + field.OwnerColumn + "] = @p0", entry.Value.Id);
                        }
                        Store.Execute(connection, "DELETE FROM [" + entry.Value.Class.Table + "] WHERE [" + entry.Value.Class.IdColumn + "] = @p0", entry.Value.Id);
                    }
                    foreach (KeyValuePair<object, ObjectState> entry in kept)
                    {
                        Update(connection, entry.Value, current[entry.Key]);
                    }
                    foreach (IGrouping<ClassMap, KeyValuePair<object, ObjectState>> group in fresh.GroupBy(f => f.Value.Class))
                    {
                        List<string> columns = Model.Columns(group.Key).Select(c => c.Key).ToList();
                        List<object[]> rows = group.Select(f => Row(f.Value, current[f.Key])).ToList();
                        Store.Insert(connection, group.Key.Table, columns, rows);
                    }
                    foreach (KeyValuePair<object, ObjectState> entry in fresh)
                    {
                        for (int i = 0; i < entry.Value.Class.Fields.Count; i++)
                        {
                            FieldMap field = entry.Value.Class.Fields[i];
                            if (field.HasTable)
                            {
                                Store.Insert(connection, field.Table, Model.Columns(field).Select(c => c.Key).ToList(), CollectionRows(field, entry.Value.Id, current[entry.Key][i]));
                            }
                        }
                    }
                    Store.Execute(connection, "COMMIT TRANSACTION");
                }
                catch
                {
                    try
                    {
                        Store.Execute(connection, "ROLLBACK TRANSACTION");
                    }
                    catch (OpenAccessException)
                    {
                    }
                    foreach (KeyValuePair<object, ObjectState> entry in fresh)
                    {
                        entry.Value.Id = 0;
                    }
                    throw;
                }
            }
            foreach (KeyValuePair<object, ObjectState> entry in deleted)
            {
                Forget(entry.Key, entry.Value);
            }
            foreach (KeyValuePair<object, ObjectState> entry in kept.Concat(fresh))
            {
                ObjectState state = entry.Value;
                state.Stored = current[entry.Key];
                state.Collections = state.Class.Fields.Select(f => f.IsCollection ? f.Field.GetValue(entry.Key) : null).ToArray();
                Register(entry.Key, state);
            }
            m_added.Clear();
            m_dropped.Clear();
        }

        /// <summary>The row of a new object: its id, then its columns.</summary>
        private static object[] Row(ObjectState state, object[] current)
        {
            List<object> row = new List<object> { state.Id };
            for (int i = 0; i < state.Class.Fields.Count; i++)
            {
                FieldMap field = state.Class.Fields[i];
                if (field.Kind == FieldKind.Value)
                {
                    row.Add(current[i]);
                }
                else if (field.Kind == FieldKind.Reference)
                {
                    ObjectIdentity target = (ObjectIdentity)current[i];
                    row.Add(target);
                    if (field.ClassColumn != null)
                    {
                        row.Add(target == null ? null : target.Class.Type.FullName);
                    }
                }
            }
            return row.ToArray();
        }

        /// <summary>Writes the columns and collections of a stored object that changed.</summary>
        private static void Update(SqlConnection connection, ObjectState state, object[] current)
        {
            List<string> assignments = new List<string>();
            List<object> values = new List<object>();
            for (int i = 0; i < state.Class.Fields.Count; i++)
            {
                FieldMap field = state.Class.Fields[i];
                if (field.Kind == FieldKind.Inverse || Same(state.Stored[i], current[i]))
                {
                    continue;
                }
                if (field.HasTable)
                {
                    Store.Execute(connection, "DELETE FROM [" + field.Table + "] WHERE [" + field.OwnerColumn + "] = @p0", state.Id);
                    Store.Insert(connection, field.Table, Model.Columns(field).Select(c => c.Key).ToList(), CollectionRows(field, state.Id, current[i]));
                    continue;
                }
                assignments.Add("[" + field.Column + "] = @p" + values.Count);
                values.Add(current[i]);
                if (field.ClassColumn != null)
                {
                    ObjectIdentity target = (ObjectIdentity)current[i];
                    assignments.Add("[" + field.ClassColumn + "] = @p" + values.Count);
                    values.Add(target == null ? null : target.Class.Type.FullName);
                }
            }
            if (assignments.Count > 0)
            {
                values.Add(state.Id);
                Store.Execute(connection, "UPDATE [" + state.Class.Table + "] SET " + string.Join(", ", assignments) + " WHERE [" + state.Class.IdColumn + "] = @p" + (values.Count - 1), values.ToArray());
            }
        }

        #endregion

        /// <summary>
        /// Dispose has an empty body in this stub, so the scope stays usable after it, unlike
        /// OpenAccess, where disposing a scope ends it.
        /// </summary>
        public void Dispose()
        {
        }

        private class ScopeTransaction : ITransaction
        {
            private readonly ObjectScope m_scope;

            public ScopeTransaction(ObjectScope scope)
            {
                m_scope = scope;
            }

            public bool IsActive
            {
                get { return m_scope.m_active; }
            }

            /// <summary>
            /// Begin only marks the scope active. Nothing in this stub reads
            /// RefreshReadObjectsInNewTransaction, so objects already loaded are never read again
            /// when a transaction begins, unlike OpenAccess, which refreshes them when that
            /// property is true.
            /// </summary>
            public void Begin()
            {
                m_scope.Begin();
            }

            public void Commit()
            {
                m_scope.Commit();
            }

            public void Rollback()
            {
                m_scope.Rollback();
            }
        }

        private class ScopeTransactionProperties : ITransactionProperties
        {
            /// <summary>Whether objects read are read again when a new transaction begins.</summary>
            public bool RefreshReadObjectsInNewTransaction { get; set; }
        }
    }

    /// <summary>
    /// An OQL query of the forms SELECT * FROM ClassExtent [WHERE field = literal] and
    /// count (SELECT ...); the objects come in the order they were stored.
    /// </summary>
    internal class OqlQuery : IQuery
    {
        private static readonly Regex s_count = new Regex(@"^\s*count\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex s_select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)Extent(?:\s+(?:AS\s+)?\w+)?(?:\s+WHERE\s+(?:\w+\.)?(\w+)\s*=\s*(-?\d+|'(?:[^']|'')*'))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly ObjectScope m_scope;
        private readonly string m_oql;

        public OqlQuery(ObjectScope scope, string oql)
        {
            m_scope = scope;
            m_oql = oql;
        }

        public IQueryResult Execute()
        {
            Match count = s_count.Match(m_oql);
            Match select = s_select.Match(count.Success ? count.Groups[1].Value : m_oql);
            ClassMap map = select.Success ? m_scope.Store.Model.ForName(select.Groups[1].Value) : null;
            FieldMap where = map != null && select.Groups[2].Success ? map.FieldNamed(select.Groups[2].Value) : null;
            // Only the two query forms named on the class are accepted here, with one equality
            // test on a value field and an integer or quoted string literal. Any other query
            // throws in this stub, unlike OpenAccess, whose OQL accepts fuller queries such as
            // ordered ones or ones with parameters.
            if (map == null || (select.Groups[2].Success && (where == null || where.Kind != FieldKind.Value)))
            {
                throw new OpenAccessException("The OQL query '" + m_oql + "' cannot be run.", null);
            }
            object value = null;
            if (where != null)
            {
                string literal = select.Groups[3].Value;
                value = literal.StartsWith("'") ? (object)literal.Substring(1, literal.Length - 2).Replace("''", "'") : int.Parse(literal, CultureInfo.InvariantCulture);
            }
            return new QueryResult(m_scope.Extent(map, where, value, count.Success));
        }
    }

    internal class QueryResult : IQueryResult
    {
        private readonly List<object> m_items;

        public QueryResult(List<object> items)
        {
            m_items = items;
        }

        public object this[int index]
        {
            get { return m_items[index]; }
        }

        public IMovableEnumerator GetEnumerator()
        {
            return new Enumerator(m_items.GetEnumerator());
        }

        private class Enumerator : IMovableEnumerator
        {
            private IEnumerator m_inner;

            public Enumerator(IEnumerator inner)
            {
                m_inner = inner;
            }

            public object Current
            {
                get { return m_inner.Current; }
            }

            public bool MoveNext()
            {
                return m_inner.MoveNext();
            }

            public void Reset()
            {
                m_inner.Reset();
            }

            public void Dispose()
            {
            }
        }
    }
}
