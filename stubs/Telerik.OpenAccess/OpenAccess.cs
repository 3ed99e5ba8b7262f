// Stand-in for the Telerik OpenAccess ORM (Telerik.OpenAccess.dll), which cannot be had here: the
// attributes, scope and transaction interfaces, Database, context and exception types that
// PersistentData (004) uses. The objects are kept in a SQL Server database: Database.Get reads the
// connection and the fluent mapping of the assemblies it is given, and its object scopes load,
// insert, update and delete the objects' rows (see Runtime/).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Xml;
using Telerik.OpenAccess.Runtime;

namespace Telerik.OpenAccess
{
    /// <summary>Marks a class or interface whose instances are stored.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class PersistentAttribute : Attribute
    {
    }

    /// <summary>Marks a field whose referenced object is deleted with its owner.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DependAttribute : Attribute
    {
    }

    /// <summary>Marks a class, field or property that is not stored.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
    public class TransientAttribute : Attribute
    {
    }

    /// <summary>The type of the items of a stored collection field.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ItemTypeAttribute : Attribute
    {
        public ItemTypeAttribute(Type itemType)
        {
            ItemType = itemType;
        }

        public Type ItemType { get; private set; }
    }

    /// <summary>The stored field behind a member.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FieldAliasAttribute : Attribute
    {
        public FieldAliasAttribute(string nameOfField)
        {
            NameOfField = nameOfField;
        }

        public string NameOfField { get; private set; }
    }

    public interface IObjectId
    {
    }

    /// <summary>The key of a stored object: its type and the id of its row.</summary>
    public class ObjectKey
    {
        public ObjectKey(string typeName, object id)
        {
            TypeName = typeName;
            Id = id;
        }

        public string TypeName { get; private set; }

        public object Id { get; private set; }
    }

    public interface ITransaction
    {
        bool IsActive { get; }

        void Begin();

        void Commit();

        void Rollback();
    }

    public interface ITransactionProperties
    {
        bool RefreshReadObjectsInNewTransaction { set; }
    }

    public interface IObjectContext
    {
        ITransaction Transaction { get; }

        void Add(object entity);

        void Remove(object entity);
    }

    public interface IObjectScope : IObjectContext, IDisposable
    {
        ITransactionProperties TransactionProperties { get; }

        object GetObjectById(IObjectId id);

        IObjectId GetObjectId(object entity);

        IQuery GetOqlQuery(string oql);

        void Refresh(object entity);
    }

    public interface IQuery
    {
        IQueryResult Execute();
    }

    public interface IQueryResult
    {
        object this[int index] { get; }

        IMovableEnumerator GetEnumerator();
    }

    public interface IMovableEnumerator : IEnumerator, IDisposable
    {
    }

    /// <summary>
    /// A database named by a connection id of the configuration beside the given assemblies,
    /// holding the classes their fluent mapping describes.
    /// </summary>
    public class Database : IDisposable
    {
        private readonly Store m_store;

        private Database(Store store)
        {
            m_store = store;
        }

        /// <summary>Reads the connection's definition and the mapping; the server is reached when a scope is opened.</summary>
        public static Database Get(string connectionId, XmlElement backendConfiguration, Assembly[] assemblies)
        {
            return new Database(new Store(Model.From(assemblies), Store.Resolve(connectionId, assemblies)));
        }

        /// <summary>The connection as Server=...;Instance=...;Database=...;Integrated Security=....</summary>
        public string ConnectionURL
        {
            get
            {
                SqlConnectionStringBuilder settings = m_store.Settings;
                string[] source = settings.DataSource.Split('\\');
                return "Server=" + source[0] + ";Instance=" + (source.Length > 1 ? source[1] : "") + ";Database=" + settings.InitialCatalog + ";Integrated Security=" + settings.IntegratedSecurity;
            }
        }

        /// <summary>A new scope over the database; a database that cannot be opened throws DatabaseNotFoundException.</summary>
        public IObjectScope GetObjectScope()
        {
            m_store.Open().Dispose();
            return new ObjectScope(m_store);
        }

        public void Dispose()
        {
        }
    }

    public class OpenAccessException : Exception
    {
        public OpenAccessException(string message, Exception inner) : this(message, inner, null)
        {
        }

        public OpenAccessException(string message, Exception inner, Exceptions.IBackendError backendError) : base(message, inner)
        {
            BackendError = backendError;
            InnerExceptions = inner == null ? null : new List<Exception> { inner };
        }

        public Exceptions.IBackendError BackendError { get; protected set; }

        public IList<Exception> InnerExceptions { get; protected set; }
    }

    public enum DataAccessKind
    {
        ReadWrite,
        ReadOnly
    }

    public enum OptimisticConcurrencyControlStrategy
    {
        Changed
    }

    public enum InheritanceStrategy
    {
        Flat
    }

    public enum OpenAccessType
    {
        Boolean,
        Int32,
        Double,
        StringVariableLength
    }

    /// <summary>Backend, second-level cache and run-time settings of a context.</summary>
    public class BackendConfiguration
    {
        private readonly SecondLevelCacheConfiguration m_secondLevelCache = new SecondLevelCacheConfiguration();
        private readonly RuntimeConfiguration m_runtime = new RuntimeConfiguration();

        public string Backend { get; set; }

        public SecondLevelCacheConfiguration SecondLevelCache
        {
            get { return m_secondLevelCache; }
        }

        public RuntimeConfiguration Runtime
        {
            get { return m_runtime; }
        }

        public class SecondLevelCacheConfiguration
        {
            public bool Enabled { get; set; }

            public int NumberOfObjects { get; set; }

            public bool CacheQueryResults { get; set; }

            public int NumberOfQueryResults { get; set; }

            public Metadata.CacheStrategy Strategy { get; set; }
        }

        public class RuntimeConfiguration
        {
            public bool SupportConcurrentThreadsInScope { get; set; }

            public int LockTimeoutMSec { get; set; }
        }
    }

    public interface IUnitOfWork
    {
        void Delete(object entity);

        void SaveChanges();

        void ClearChanges();

        void Add(object entity);

        IQueryable<T> GetAll<T>();

        T GetObjectByKey<T>(ObjectKey key);
    }

    public interface ISchemaHandler
    {
        bool DatabaseExists();

        void CreateDatabase();

        string CreateUpdateDDLScript(SchemaUpdateProperties properties);

        string CreateDDLScript();

        void ExecuteDDLScript(string script);
    }

    public class SchemaUpdateProperties
    {
        public bool CheckConstraint { get; set; }

        public bool CheckIndex { get; set; }
    }

    /// <summary>
    /// A domain context over a connection (a name of the configuration beside the metadata
    /// source's assembly, or a connection string), a backend configuration and the mapping of a
    /// metadata source. Its objects live in one object scope; Add and Delete begin a transaction
    /// that SaveChanges commits and ClearChanges rolls back.
    /// </summary>
    public abstract class OpenAccessContext : IDisposable
    {
        private ObjectScope m_scope;

        protected OpenAccessContext(string connectionStringOrName, BackendConfiguration backendConfiguration, Metadata.MetadataSource metadataSource)
        {
            ConnectionString = connectionStringOrName;
            BackendConfiguration = backendConfiguration;
            MetadataSource = metadataSource;
        }

        public string ConnectionString { get; private set; }

        public BackendConfiguration BackendConfiguration { get; private set; }

        public Metadata.MetadataSource MetadataSource { get; private set; }

        private ObjectScope Scope
        {
            get
            {
                if (m_scope == null)
                {
                    Model model = Model.From(new[] { (Metadata.Fluent.FluentMetadataSource)MetadataSource });
                    m_scope = new ObjectScope(new Store(model, Store.Resolve(ConnectionString, new[] { MetadataSource.GetType().Assembly })));
                }
                return m_scope;
            }
        }

        private ClassMap Map(Type type)
        {
            ClassMap map = Scope.Store.Model.For(type);
            if (map == null)
            {
                throw new Exceptions.InvalidOperationException("The type " + type.FullName + " is not mapped.");
            }
            return map;
        }

        public IQueryable<T> GetAll<T>()
        {
            return Scope.Extent(Map(typeof(T)), null, null, false).Cast<T>().AsQueryable();
        }

        public T GetObjectByKey<T>(ObjectKey key)
        {
            ClassMap map = Scope.Store.Model.ForName(key.TypeName) ?? Map(typeof(T));
            return (T)Scope.GetObjectById(new ObjectIdentity(map, Convert.ToInt32(key.Id)));
        }

        public void Add(object entity)
        {
            Begin();
            Scope.Add(entity);
        }

        public void Delete(object entity)
        {
            Begin();
            Scope.Remove(entity);
        }

        public void SaveChanges()
        {
            if (Scope.Transaction.IsActive)
            {
                Scope.Transaction.Commit();
            }
        }

        public void ClearChanges()
        {
            Scope.Transaction.Rollback();
        }

        private void Begin()
        {
            if (!Scope.Transaction.IsActive)
            {
                Scope.Transaction.Begin();
            }
        }

        /// <summary>The schema handler of the context's database (an ISchemaHandler).</summary>
        public object GetSchemaHandler()
        {
            return new SchemaHandler(Scope.Store);
        }

        public void Dispose()
        {
        }
    }
}

namespace Telerik.OpenAccess.Exceptions
{
    public interface IBackendError
    {
        int Number { get; }
    }

    public class DataStoreException : OpenAccessException
    {
        public DataStoreException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>The database of a connection cannot be opened; BackendError carries the server's error.</summary>
    public class DatabaseNotFoundException : DataStoreException
    {
        public DatabaseNotFoundException(string message, Exception inner, IBackendError backendError) : base(message, inner)
        {
            BackendError = backendError;
        }
    }

    /// <summary>An operation the scope cannot carry out for the given object.</summary>
    public class InvalidOperationException : OpenAccessException
    {
        public InvalidOperationException(string message) : base(message, null)
        {
        }
    }
}

namespace Telerik.OpenAccess.Util
{
    public interface IObjectContextProvider
    {
    }

    public interface IObjectScopeProvider : IObjectContextProvider
    {
    }
}
