/*
 * Gives the application a Telerik OpenAccess context over an MS SQL backend, with one queryable
 * per persistent type and IUnitOfWork calls passed through to the base context. The backend
 * configuration, the metadata source and the connection-string name are static and shared by every
 * instance. The constructor that takes only a connection string also overwrites that shared name,
 * which later parameterless constructions and the file copy read. UpdateSchema prepares the
 * database: on an existing database it first rebuilds the voa_keygen primary key with raw SQL,
 * then generates and runs an update DDL script. If the update script can't be generated, it
 * creates the database instead, runs the full DDL, adds one extra table and copies reference files
 * beside the application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.OpenAccess;
using Telerik.OpenAccess.Metadata;
using Telerik.OpenAccess.Metadata.Fluent;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;

namespace PersistentData
{
    public class DBConnection : OpenAccessContext, ILocalConnectionUnitOfWork, IUnitOfWork
    {
        /// <summary>
        /// Shared by all instances: the one-string constructor overwrites it, so the parameterless
        /// and BackendConfiguration constructors and copyRequiredFiles use the last string passed
        /// there.
        /// </summary>
        private static string connectionStringName = @"";

        /// <summary>
        /// Static initializers run in textual order when the type is first used, so backend and
        /// metadataSource exist before any constructor hands them to the base class.
        /// </summary>
        private static BackendConfiguration backend = GetBackendConfiguration();
        private static MetadataSource metadataSource = new LocalConnectionFluentMetadataSource();

        public DBConnection()
            : base(connectionStringName, backend, metadataSource)
        {

        }
        /// <summary>
        /// The base constructor has already received the string; assigning the static afterwards
        /// only affects later instances and copyRequiredFiles.
        /// </summary>
        public DBConnection(string connection)
            : base(connection, backend, metadataSource)
        {
            connectionStringName = connection;
        }

        public DBConnection(BackendConfiguration backendConfiguration)
            : base(connectionStringName, backendConfiguration, metadataSource)
        {

        }

        /// <summary>
        /// The parameter hides the static metadataSource field, so the caller's source reaches the
        /// base constructor while the shared backend is kept.
        /// </summary>
        public DBConnection(string connection, MetadataSource metadataSource)
            : base(connection, backend, metadataSource)
        {

        }

        public DBConnection(string connection, BackendConfiguration backendConfiguration, MetadataSource metadataSource)
            : base(connection, backendConfiguration, metadataSource)
        {
        }

        /// <summary>
        /// Each property wraps GetAll for one persistent type, so callers can add further LINQ
        /// operators before the query is enumerated.
        /// </summary>
        public IQueryable<PersistentData.BoolList_p> BoolList_ps
        {
            get
            {
                return this.GetAll<PersistentData.BoolList_p>();
            }
        }

        public IQueryable<PersistentData.ColorBarList_p> ColorBarList_ps
        {
            get
            {
                return this.GetAll<PersistentData.ColorBarList_p>();
            }
        }

        public IQueryable<PersistentData.ColorBookList_p> ColorBookList_ps
        {
            get
            {
                return this.GetAll<PersistentData.ColorBookList_p>();
            }
        }

        public IQueryable<PersistentData.DataContainerList_p> DataContainerList_ps
        {
            get
            {
                return this.GetAll<PersistentData.DataContainerList_p>();
            }
        }

        public IQueryable<PersistentData.DataContainer_p> DataContainer_ps
        {
            get
            {
                return this.GetAll<PersistentData.DataContainer_p>();
            }
        }

        public IQueryable<PersistentData.DataDictionary_p> DataDictionary_ps
        {
            get
            {
                return this.GetAll<PersistentData.DataDictionary_p>();
            }
        }

        public IQueryable<PersistentData.DoubleList_p> DoubleList_ps
        {
            get
            {
                return this.GetAll<PersistentData.DoubleList_p>();
            }
        }

        public IQueryable<PersistentData.GRAColTargets_p> GRAColTargets_ps
        {
            get
            {
                return this.GetAll<PersistentData.GRAColTargets_p>();
            }
        }

        public IQueryable<PersistentData.InkList_p> InkList_ps
        {
            get
            {
                return this.GetAll<PersistentData.InkList_p>();
            }
        }

        public IQueryable<PersistentData.IntegerList_p> IntegerList_ps
        {
            get
            {
                return this.GetAll<PersistentData.IntegerList_p>();
            }
        }

        public IQueryable<PersistentData.JobList_p> JobList_ps
        {
            get
            {
                return this.GetAll<PersistentData.JobList_p>();
            }
        }

        public IQueryable<PersistentData.PersistentDataHolder_p> PersistentDataHolder_ps
        {
            get
            {
                return this.GetAll<PersistentData.PersistentDataHolder_p>();
            }
        }

        public IQueryable<PersistentData.PressList_p> PressList_ps
        {
            get
            {
                return this.GetAll<PersistentData.PressList_p>();
            }
        }

        public IQueryable<PersistentData.ScanMeasurementList_p> ScanMeasurementList_ps
        {
            get
            {
                return this.GetAll<PersistentData.ScanMeasurementList_p>();
            }
        }

        public IQueryable<PersistentData.ScanMeasurementZone_p> ScanMeasurementZone_ps
        {
            get
            {
                return this.GetAll<PersistentData.ScanMeasurementZone_p>();
            }
        }

        public IQueryable<PersistentData.ScanMeasurement_p> ScanMeasurement_ps
        {
            get
            {
                return this.GetAll<PersistentData.ScanMeasurement_p>();
            }
        }

        public IQueryable<PersistentData.ScoringSettings_p> ScoringSettings_ps
        {
            get
            {
                return this.GetAll<PersistentData.ScoringSettings_p>();
            }
        }

        public IQueryable<PersistentData.StringList_p> StringList_ps
        {
            get
            {
                return this.GetAll<PersistentData.StringList_p>();
            }
        }

        public IQueryable<PersistentData.TargetSets_p> TargetSets_ps
        {
            get
            {
                return this.GetAll<PersistentData.TargetSets_p>();
            }
        }

        public IQueryable<PersistentData.Targets_p> Targets_ps
        {
            get
            {
                return this.GetAll<PersistentData.Targets_p>();
            }
        }

        public IQueryable<PersistentData.UnitBoundValues_p> UnitBoundValues_ps
        {
            get
            {
                return this.GetAll<PersistentData.UnitBoundValues_p>();
            }
        }

        public IQueryable<PersistentData.UnitValues_p> UnitValues_ps
        {
            get
            {
                return this.GetAll<PersistentData.UnitValues_p>();
            }
        }

        public void UpdateSchema()
        {
            var schemaHandler = this.GetSchemaHandler() as ISchemaHandler;
            // The keygen rebuild runs only when a database already exists, and any exception it
            // returns aborts UpdateSchema before any DDL runs.
            if (schemaHandler.DatabaseExists())
            {
                var error = changeVOATable();
                if (error != null)
                    throw error;
            }

            string script = null;
            bool wasCreated = false;

            try
            {
                // Constraint and index checks are switched off for generating the update script.
                var schemaUpdate = new SchemaUpdateProperties();
                schemaUpdate.CheckConstraint = false;
                schemaUpdate.CheckIndex = false;
                script = schemaHandler.CreateUpdateDDLScript(schemaUpdate);
            }
            catch (Exception)
            {
                // Reaching this catch is taken to mean the database must be created, so this path
                // builds it, takes the full DDL script and sets wasCreated.
                bool schemaHandlerFailed = false;
                try
                {
                    schemaHandler.CreateDatabase();

                    script = schemaHandler.CreateDDLScript();
                    wasCreated = true;
                }
                catch
                {
                    schemaHandlerFailed = true;
                }
                if (schemaHandlerFailed)
                    throw;
            }

            // A null or empty script means nothing is executed, and the post-creation steps are
            // skipped as well.
            if (!string.IsNullOrEmpty(script))
            {
                schemaHandler.ExecuteDDLScript(script);

                if (wasCreated)
                {
                    // addMisingTables reports failure through its return value rather than by
                    // throwing.
                    addMisingTables();
                    copyRequiredFiles();
                }
            }
        }

        /// <summary>
        /// Copies every file from four RequiredData subfolders into the startup folder, flattening
        /// them into one directory and overwriting existing files.
        /// </summary>
        private void copyRequiredFiles()
        {
            // Demo mode is chosen by a substring test on the static connection-string name.
            bool IsDemoDB = connectionStringName.Contains("DemoDB");

            string appPath = Application.StartupPath;
            // The required data lie beside the last "bin" folder of the startup path, for example
            // "C:\app\bin\Debug" gives "C:\app\"; without a "bin" folder, beside the application.
            int binFolder = (appPath + Path.DirectorySeparatorChar).LastIndexOf(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar);
            // For "C:\app\bin\Debug", the search runs on "C:\app\bin\Debug\" and finds "\bin\" at
            // index 6; Remove(7) keeps the trailing separator and gives "C:\app\".
            string devPath = binFolder < 0 ? appPath + Path.DirectorySeparatorChar : appPath.Remove(binFolder + 1);
            List<string> root = new List<string>()
            {
                { devPath + "RequiredData\\TargetSets\\"},
                { devPath + "RequiredData\\ColorBars\\"},
                { devPath + "RequiredData\\ColorBooks\\"},
                { devPath + "RequiredData\\Inks\\"}
            };

            try
            {
                foreach (var dir in root)
                {
                    // Directory.GetFiles throws if a folder is missing, which stops the remaining
                    // copies after the DDL has already been executed.
                    foreach (var file in Directory.GetFiles(dir))
                    {
                        // Files from all four folders land in the same destination, so when two
                        // folders hold the same file name, the one copied later (folder order
                        // above) wins.
                        string dest = appPath + Path.DirectorySeparatorChar + Path.GetFileName(file);
                        if (IsDemoDB)
                        {
                            // For example, "name.ext" is saved as "name.ext.demo", so demo copies
                            // sit beside normal copies without replacing them.
                            dest += ".demo";
                        }
                        System.IO.File.Copy(file, dest, true);
                        // Resetting the attributes to Normal clears flags such as read-only
                        // carried over from the source, so a later run can overwrite the file.
                        File.SetAttributes(dest, FileAttributes.Normal);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///  Added because openAccess creates a PK for tables with no PK. When you try to insert into this table fails because more
        ///  than one user has the same ID.
        /// </summary>
        private Exception changeVOATable()
        {
            try
            {
                // The connection string comes from ObjectScopeProvider, not from this context's
                // constructor argument.
                SqlConnection con = new SqlConnection(ObjectScopeProvider.ConnectionString);
                con.Open();

                // The batch drops pk_voa_keygen, makes table_name a non-null varchar(64) and adds
                // the key back on table_name alone, so there is one key row per table name.
                string command = "alter table [voa_keygen]" + Environment.NewLine;
                command += "drop constraint pk_voa_keygen" + Environment.NewLine;
                command += "alter table [voa_keygen] alter column [table_name] varchar(64) NOT NULL" + Environment.NewLine;
                command += "alter table [voa_keygen]" + Environment.NewLine;
                command += "add constraint pk_voa_keygen primary key (table_name)";

                var myCom = new SqlCommand(command, con);
                // SqlCommand timeouts are in seconds: 1200 allows up to 20 minutes.
                myCom.CommandTimeout = 1200;
                myCom.ExecuteNonQuery();

                // Null signals success; UpdateSchema throws any non-null result, so a missing
                // constraint or table stops the schema update.
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Added because easier to add through SQL queries than through OpenAccess
        /// </summary>
        private Exception addMisingTables()
        {
            try
            {
                SqlConnection con = new SqlConnection(ObjectScopeProvider.ConnectionString);
                con.Open();

                // The composite key (data_container_p_id, seq) allows only one row for each
                // sequence position within a container.
                string command = "create table [dt_cntainer_p_data_container_p]";
                command += "(";
                command += "[data_container_p_id] int not null,";
                command += "[seq] int not null,";
                command += "[data_container_p_id2] int,";
                command += "constraint dt_cntainer_p_data_container_p_pk primary key(data_container_p_id, seq)";
                command += ");";

                var myCom = new SqlCommand(command, con);
                myCom.CommandTimeout = 1200;
                myCom.ExecuteNonQuery();

                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Builds a fresh configuration on each call; the static backend field keeps the one made
        /// at type initialization.
        /// </summary>
        public static BackendConfiguration GetBackendConfiguration()
        {
            BackendConfiguration backend = new BackendConfiguration();
            backend.Backend = "MsSql";
            backend.SecondLevelCache.Enabled = true;
            // The second-level cache holds up to 30000 objects and, with query caching on, up to
            // 10000 query results.
            backend.SecondLevelCache.NumberOfObjects = 30000;
            backend.SecondLevelCache.CacheQueryResults = true;
            backend.SecondLevelCache.NumberOfQueryResults = 10000;
            backend.SecondLevelCache.Strategy = CacheStrategy.Aggressive;
            // Lets several threads use one context, with lock waits limited to 15000 ms (15
            // seconds).
            backend.Runtime.SupportConcurrentThreadsInScope = true;
            backend.Runtime.LockTimeoutMSec = 15000;

            return backend;
        }

        /// <summary>
        /// These explicit implementations forward to the OpenAccessContext members of the same
        /// name, so code holding only IUnitOfWork gets the base context's behaviour.
        /// </summary>
        void IUnitOfWork.Delete(object objectToDelete)
        {
            this.Delete(objectToDelete);
        }

        void IUnitOfWork.SaveChanges()
        {
            this.SaveChanges();
        }

        void IUnitOfWork.ClearChanges()
        {
            this.ClearChanges();
        }

        void IUnitOfWork.Add(object objectToAdd)
        {
            this.Add(objectToAdd);
        }

        IQueryable<T> IUnitOfWork.GetAll<T>()
        {
            return this.GetAll<T>();
        }

        T IUnitOfWork.GetObjectByKey<T>(ObjectKey key)
        {
            return this.GetObjectByKey<T>(key);
        }

    }
}
