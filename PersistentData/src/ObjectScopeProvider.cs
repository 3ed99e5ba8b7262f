/*
 * Supplies Telerik OpenAccess object scopes and transactions for the program, and runs SQL Server
 * maintenance directly through ADO.NET. One static provider instance holds the OpenAccess
 * Database, which Database() builds once from the current connection ID, plus a shared scope.
 * Threads not named "main" that call registerThread or BeginTransaction get their own scope,
 * stored in a lock-guarded dictionary keyed by managed thread id and disposed by notifyThreadEnds.
 * Setting ConnectionID clears that dictionary and drops the provider, so the next call builds a
 * new Database and scope. The connection string derived from the OpenAccess connection URL feeds
 * the backup, shrink, size check, archive attach and constraint-aware command helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Xml;
using System.Resources;
using Base;
using ICSharpCode.Core;
using Telerik.OpenAccess;
using System.Diagnostics;
using System.Data.SqlClient;
using Telerik.OpenAccess.Util;
using System.Data;
using System.IO;
using Telerik.OpenAccess.Exceptions;
using System.Windows.Forms;
using System.Security.AccessControl;

namespace PersistentData
{
    /// <summary>
    /// Nearly all state is static; the single instance kept in m_objectScopeProvider carries the
    /// Database, the shared scope and the derived connection string, and it is replaced rather than
    /// reset whenever a fresh connection is needed.
    /// </summary>
    public class ObjectScopeProvider : IObjectScopeProvider, IObjectContextProvider
    {
        #region Properties

        /// <summary>
        /// The setter first stores the new ID, then drops every per-thread scope, then drops the
        /// provider, so that Database and ObjectScope build the next provider with the new ID.
        /// </summary>
        public static String ConnectionID
        {
            set
            {
                m_connectionID = value;
                lock (m_threadScopes)
                {
                    m_threadScopes.Clear(); // we need to clear these on connection change as we have to use a new database 
                }
                m_objectScopeProvider = null; // dispose connection 

            }
            get { return m_connectionID; }
        }


        /// <summary>
        /// Precondition: a provider must exist, meaning Database or ObjectScope has run since the
        /// last ConnectionID change; otherwise this access throws NullReferenceException. The value
        /// stays empty until generateConnectionString has run for that provider.
        /// </summary>
        public static string ConnectionString
        {
            get { return m_objectScopeProvider.m_connectionString; }
        }

        /// <summary>
        /// Null until Database or ObjectScope first runs, and null again right after ConnectionID
        /// is set.
        /// </summary>
        public static ObjectScopeProvider Instance
        {
            get { return m_objectScopeProvider; }
        }

        //counter for deletion threads
        public static int DeletionThreadCount
        {
            get { return m_deletionThreadCount; }
            // Negative values are ignored, so decrementing from 0 leaves the counter at 0 instead
            // of -1.
            set
            {
                if (value >= 0)
                    m_deletionThreadCount = value;
            }
        }

        #endregion

        private Database m_Database = null;
        private IObjectScope m_Scope = null;

        private static String m_connectionID = "LocalConnection"; // default connection name 
        /// <summary>
        /// Built by appending in generateConnectionString, so it must start empty and be filled
        /// only once per provider instance.
        /// </summary>
        private String m_connectionString = "";

        // each thread has its own object scope to avoid threading complications; the dictionary is
        // read and changed only under its own lock, as every thread uses it
        private static Dictionary<int, IObjectScope> m_threadScopes = new Dictionary<int, IObjectScope>();

        public ObjectScopeProvider()
        {
        }

        /// <summary>
        /// Replaced by a new instance after a ConnectionID change and after each failed attempt in
        /// GetNewObjectScope, which also discards the shared scope and connection string held by
        /// the old instance.
        /// </summary>
        private static ObjectScopeProvider m_objectScopeProvider = null;

        //counter for deletion threads
        private static int m_deletionThreadCount = 0;

        #region Public Methods

        public static Database Database(String connectionID)
        {
            // The Database is created once per provider instance. A later connectionID argument is
            // ignored until the provider is replaced. A worker thread may come here first, so the
            // provider is made here too.
            if (m_objectScopeProvider == null)
            {
                m_objectScopeProvider = new ObjectScopeProvider();
            }
            if (m_objectScopeProvider.m_Database == null)
            {
                // Defines the construction string.
                string metadata = "<openaccess>" +
                    "<references>" +
                        "<reference " +
                        "assemblyname= 'PersistentData' />" +
                    "</references>" +
                "</openaccess>";

                // Create UserSettings for the Database
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(metadata);

                // the getObjectScope function is placed in another DLL
                Assembly[] assemblies = { Assembly.GetExecutingAssembly() };

                // An empty argument keeps the current m_connectionID; registerThread and
                // BeginTransaction pass "" and so connect with whatever ID is current.
                if (connectionID != "")
                    m_connectionID = connectionID;

                m_objectScopeProvider.m_Database = Telerik.OpenAccess.Database.Get
                    (m_connectionID,
                    xmlDoc.DocumentElement,
                    assemblies);

                // Must follow the assignment above, because it reads ConnectionURL from
                // m_Database.
                generateConnectionString();
            }

            return m_objectScopeProvider.m_Database;
        }


        /// <summary>
        /// Idempotent: a thread that already owns a scope, or whose transaction is already active,
        /// is left as it is, so repeated calls start no nested transaction.
        /// </summary>
        public static void BeginTransaction()
        {
            // Thread.Name is null for unnamed threads, and null differs from "main", so unnamed
            // threads are treated as worker threads and receive their own scope.
            if (Thread.CurrentThread.Name != "main")
            {
                lock (m_threadScopes)
                {
                    if ( !m_threadScopes.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                    {
                        // every thread gets its own scope
                        m_threadScopes.Add(Thread.CurrentThread.ManagedThreadId, GetNewObjectScope(""));
                    }
                }
            }

            // For the main thread, and for any thread without an entry, ObjectScope() returns the
            // shared scope.
            if (!ObjectScope().Transaction.IsActive)
                ObjectScope().Transaction.Begin();
        }


        /// <summary>
        /// Does nothing when no transaction is active, so it is safe to call without a matching
        /// BeginTransaction.
        /// </summary>
        public static void CommitTransaction()
        {
            if (ObjectScope().Transaction.IsActive)
                ObjectScope().Transaction.Commit();
        }


        public static void notifyThreadEnds()
        {
            // Only threads that registered a scope decrement the deletion counter, one at a time
            // under the lock. The counter setter ignores values below zero, so the counter can
            // never go negative. The thread's scope is disposed with it.
            lock (m_threadScopes)
            {
                if (m_threadScopes.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                {
                    m_threadScopes[Thread.CurrentThread.ManagedThreadId].Dispose();
                    m_threadScopes.Remove(Thread.CurrentThread.ManagedThreadId);
                    DeletionThreadCount--;
                }
            }
        }


        /// <summary>
        /// Dictionary.Add throws ArgumentException if this thread already has a scope, for example
        /// one created earlier by BeginTransaction. Scope creation runs inside the lock and can
        /// sleep through retries, so other threads that use the dictionary wait meanwhile.
        /// </summary>
        public static void registerThread()
        {
            lock (m_threadScopes)
            {
                m_threadScopes.Add(Thread.CurrentThread.ManagedThreadId, GetNewObjectScope(""));
            }
        }


        /// <summary>
        /// The flag is applied only while no transaction is active and takes effect from the next
        /// transaction; a call made inside an active transaction is silently ignored.
        /// </summary>
        public static void setObjectRefresh(bool flag)
        {
            if (!ObjectScope().Transaction.IsActive)
                ObjectScope().TransactionProperties.RefreshReadObjectsInNewTransaction = flag;
        }

        private static void generateDBBackup(string filepath, string dbName)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    // Single quotes are doubled for the N'...' path literal and ']' is doubled for
                    // the bracketed database name; a null argument becomes an empty string.
                    string safePath = (filepath ?? "").Replace("'", "''");
                    string safeName = (dbName ?? "").Replace("]", "]]");
                    // Placeholder {1} is the database name and {0} is the disk path; FORMAT and
                    // INIT overwrite any existing backup set in that file.
                    string cmd = string.Format("BACKUP DATABASE [{1:G}] TO  DISK = N'{0:G}' WITH FORMAT, INIT,  NAME = N'ExpressoDB-Full Database Backup', SKIP, NOREWIND, NOUNLOAD,  STATS = 10", safePath, safeName);

                    SqlCommand command = new SqlCommand(cmd, conn);
                    // CommandTimeout is in seconds, so 1200 allows twenty minutes for large
                    // databases; the same value is used by every command in this class.
                    command.CommandTimeout = 1200;
                    command.ExecuteNonQuery();
                }
            }
            catch (SqlException sqlEx)
            {
                ICSharpCode.Core.LoggingService.Error("Failed to create database backup!\n" + sqlEx.Message + "\nSQL Error Nr.: " + sqlEx.Number);
                throw sqlEx;  // critical problem 
            }
        }

        public static void backupDatabase(string filepath, string dbName)
        {
            generateDBBackup(filepath, dbName);
        }
        
        /// <summary>
        /// Only use for older parts of DB as this suppresses the transaction log.
        /// </summary>
        /// <param name="dbName">Database name to reduce the size. Must not be the name of the db currently used by the Expresso application.</param>
        /// <returns>Returns true if operation was successful, false otherwise.</returns>
        public static bool minimizeDBSize(string dbName)
        {
            // Returns true without doing anything when the name is not among the server's
            // databases; false means only that the shrink itself failed.
            bool ret = true;
            // getDatabaseNames lists databases through its own fixed local connection, not through
            // ConnectionString.
            if (getDatabaseNames().Contains(dbName))
            {
                string backupLoc = Path.Combine(Application.StartupPath, @"Database\");
                // The backup runs outside the try block, so a failed backup throws and the shrink
                // is never attempted. For dbName "Archive1" the file becomes
                // Database\Archive1Optimizing.bck under the application folder.
                backupDatabase(backupLoc + dbName + "Optimizing.bck", dbName);    // just for safety reasons
                try
                {
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        conn.Open();
                        string cmd = string.Format("DBCC SHRINKDATABASE(N'{0:G}')", dbName.Replace("'", "''"));

                        SqlCommand command = new SqlCommand(cmd, conn);
                        command.CommandTimeout = 1200;
                        command.ExecuteNonQuery();
                    }
                }
                catch (SqlException sqlEx)
                {
                    ret = false;
                    ICSharpCode.Core.LoggingService.Error("Failed to minimize database size!\n" + sqlEx.Message + "\nSQL Error Nr.: " + sqlEx.Number);
                    Notifier.ShowMessage("Failed to minimize size of database '" + dbName, false, true);
                }
            }

            return ret;
        }

        /// <summary>
        /// Checks size of DB and minimizes it if necessary to avoid that the DB grows above the maximum size supported by SQL Express.
        /// </summary>
        public static void checkDBSize()
        {
            // Shows a warning and a progress display, then shrinks the fixed main database by
            // name, whatever the current connection ID points to.
            if (dbAlmostFull())
            {
                string msg = ICSharpCode.Core.ExtStringParser.Parse("${res:ZalterixGUI.DatabaseSizeWarning}");
                Notifier.ShowMessage(msg, 1);
                string msg2 = ICSharpCode.Core.ExtStringParser.Parse("${res:ZalterixGUI.MinimizeDBSize}");
                ProgressCtrl.start(msg2, false, "", true);
                minimizeDBSize("ExpressoDB");
                ProgressCtrl.stop();
            }
        }

        /// <summary>
        /// Database must not exceed the max. size supported by SQL Server Express. 
        /// </summary>
        public static bool dbAlmostFull()
        {
            // getDBSize returns 0 when it cannot parse the size, and 0 never exceeds either limit,
            // so a parse failure reports the database as not full.
            double dbSize = getDBSize();
            string sqlVersion = "";
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                String sql = "Select @@version";
                SqlCommand cmd = new SqlCommand(sql, conn);
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                // @@version returns a single text value, read from the first column of the first
                // row.
                sqlVersion = (string)ds.Tables[0].Rows[0].ItemArray[0];
            }

            // Limits are in MB, to match getDBSize. Example: 4000 MB on a server whose version
            // text lacks "2014" exceeds 3600 and returns true, while the same size on a server
            // whose text contains it stays below 9000 and returns false.
            double maxDBSize = 3600;
            if (sqlVersion.Contains("2014"))
                maxDBSize = 9000;
            return dbSize > maxDBSize;
        }

        /// <summary>
        /// Gets current size of database in MB. 
        /// Serialized database objects need about 6MB for every 1000 snapshot objects. 
        /// Manually exported data takes about 100-200 KB per 1000 snapshot objects.
        /// </summary>
        private static double getDBSize()
        {   //based on https://stackoverflow.com/questions/109575/how-to-find-the-size-of-columns-in-sql-server-table
            double retSize = 0;

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                // Always asks about the fixed main database name, regardless of the current
                // connection.
                String sql = "EXECUTE sp_helpdb ExpressoDB";
                SqlCommand cmd = new SqlCommand(sql, conn);
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                // The size is read by column name from the first result table of sp_helpdb, as
                // text such as "25.50 MB".
                int dbSizeIdx = ds.Tables[0].Columns.IndexOf("db_size");
                string dbSize = (string)ds.Tables[0].Rows[0].ItemArray[dbSizeIdx];
                string decSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                if (dbSize.Contains("MB"))
                {
                    dbSize = dbSize.Replace("MB","");
                    dbSize = dbSize.Trim();
                    // The separator is normalized only when the current culture's separator is
                    // absent. Example: under a culture using ',' the text "25.50" becomes "25,50"
                    // and parses as 25.5, while under en-US the text already contains '.' and is
                    // left unchanged.
                    if (!dbSize.Contains(decSep))
                    {
                        dbSize = dbSize.Replace(".", decSep);
                        dbSize = dbSize.Replace(",", decSep);
                    }

                    // A null format provider means the current culture, which is why the separator
                    // was rewritten above. Text without "MB" skips parsing entirely and the method
                    // returns 0.
                    if (!double.TryParse(dbSize, System.Globalization.NumberStyles.Number, null, out retSize))
                    {
                        LoggingService.Error("Failed to determine database size. Sizestring is (MB): " + dbSize);
                    }
                }
            }
            return retSize;
        }

        /// <summary>
        /// Gets list of all database names. For SQL Server Express
        /// </summary>
        public static List<string> getDatabaseNames()
        {
            List<string> ret = new List<string>();
            // Uses a fixed connection to the local sqlexpress instance with Windows
            // authentication, whatever the current connection ID is.
            string connectionString = "Data Source=localhost\\sqlexpress; Integrated Security=true";
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                DataTable databases = conn.GetSchema(SqlClientMetaDataCollectionNames.Databases);

                foreach (DataRow database in databases.Rows)
                {
                    // Column 0 of the Databases schema table holds the database name; system
                    // databases are included in the list.
                    ret.Add((string)database[0]);
                }
                conn.Close();
            }
            return ret;
        }
        #endregion

        #region Private Methods

        private static void generateConnectionString()
        {
            // Example: a URL "Server=localhost;Instance=sqlexpress;Database=Db1;Integrated
            // Security=True" yields "Data Source=localhost\sqlexpress; Initial Catalog=Db1;
            // Integrated Security=True".
            string metadata = m_objectScopeProvider.m_Database.ConnectionURL;
            char[] delimiters = new char[] { ';' };
            string[] tokens = metadata.Split(delimiters);
            Dictionary<string, string> tokenDict = new Dictionary<string, string>();

            // read connectionInfo into a dictionary
            foreach (string substr in tokens)
            {
                // Tokens are matched by substring in this order, so a token containing both
                // "Server" and "Database" is stored only as Server, and a later token with the
                // same key overwrites an earlier one.
                if (substr.Contains("Server"))
                {
                    tokenDict["Server"] = getTokenValue(substr);
                }
                else if (substr.Contains("Instance"))
                {
                    tokenDict["Instance"] = getTokenValue(substr);
                }
                else if (substr.Contains("Database"))
                {
                    tokenDict["Database"] = getTokenValue(substr);
                }
                else if (substr.Contains("Integrated Security"))
                {
                    tokenDict["Integrated Security"] = getTokenValue(substr);
                }
            }

            // Each of the four keys must have been found; a missing one makes the dictionary
            // lookup throw KeyNotFoundException. The += appends rely on this running once per
            // provider, which the m_Database null check in Database() ensures.
            m_objectScopeProvider.m_connectionString += "Data Source=" + tokenDict["Server"] + "\\" + tokenDict["Instance"] + "; ";
            m_objectScopeProvider.m_connectionString += "Initial Catalog=" + tokenDict["Database"] + "; ";
            m_objectScopeProvider.m_connectionString += "Integrated Security=" + tokenDict["Integrated Security"]; // I want a simple Bool to parse here -.-
        }

        /// <summary>
        /// Returns "" unless the token has exactly one '='; surrounding spaces are kept as they
        /// are.
        /// </summary>
        private static string getTokenValue(string substr)
        {
            char[] delimiters = new char[] { '=' };
            string[] tokens = substr.Split(delimiters);
            if (tokens.Length == 2)
                return tokens[1];
            else
                return "";
        }

        /// <summary>
        /// Returns the thread specific object scope of this thread with specified connection ID. If it does not exist, it will be created.
        /// </summary>   
        /// <returns>Thread specific object scope.</returns>
        public static IObjectScope ObjectScope(String connectionID)
        {
            IObjectScope newObjectScope;

            // Only a non-main thread that owns a registered scope gets it back here; every other
            // caller falls through to the shared scope.
            if (Thread.CurrentThread.Name != "main")
            {
                lock (m_threadScopes)
                {
                    if (m_threadScopes.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                        return m_threadScopes[Thread.CurrentThread.ManagedThreadId];
                }
            }

            // only called once at declaration to avoid deadlock 
            if (m_objectScopeProvider == null)
            {
                m_objectScopeProvider = new ObjectScopeProvider();
            }

            // connectionID matters only when the shared scope is first created; afterwards the
            // existing scope is returned whatever ID is passed.
            if (m_objectScopeProvider.m_Scope == null)
            {
                newObjectScope = GetNewObjectScope(connectionID);
                m_objectScopeProvider.m_Scope = newObjectScope;
            }

            return m_objectScopeProvider.m_Scope;
        }

        /// <summary>
        /// Returns the thread specific object scope of this thread. If it does not exist, it will be created.
        /// </summary>   
        /// <returns>Thread specific object scope.</returns>
        public static IObjectScope ObjectScope()
        {
            return ObjectScope(m_connectionID);
        }

        /// <summary>
        /// Returns the same persistent object loaded in the calling worker thread's scope, so it
        /// can be used there; on the main thread the object is returned unchanged.
        /// </summary>
        internal static object convertObject(object objToConvert)
        {
            if (Thread.CurrentThread.Name == "main")
            {
                return objToConvert;
            }

            try
            {
                IObjectScope currentScope;
                lock (m_threadScopes)
                {
                    // Precondition: a non-main caller must have a registered scope; otherwise the
                    // indexer throws KeyNotFoundException, which the catch below does not handle.
                    currentScope = m_threadScopes[Thread.CurrentThread.ManagedThreadId];
                }
                // The object's id is looked up in the shared scope and then loaded through the
                // thread's own scope.
                object retObj = currentScope.GetObjectById(m_objectScopeProvider.m_Scope.GetObjectId(objToConvert));
                return retObj;
            }
            catch (Telerik.OpenAccess.Exceptions.InvalidOperationException)
            {
                // Objects the shared scope cannot resolve are returned unchanged instead of
                // failing.
                return objToConvert;
            }
        }

        private static IObjectScope GetNewObjectScope(String connectionID)
        {
            // decimals need always to be defined English
            System.Globalization.CultureInfo originalLocale = Thread.CurrentThread.CurrentCulture;
            // The en-US culture applies only while the scope is being created; the finally block
            // restores the caller's culture even when an exception leaves this method.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            int count = 1;
            int max = 3;
            try
            {
                IObjectScope scope = null;
                // Attempt trace without a debugger: failures on attempts 1 and 2 raise count to 2
                // and then 3 and sleep 10 s each, and a failure on attempt 3 finds count at 3 and
                // throws, so at most three attempts are made. Debugger branches continue without
                // raising count or sleeping.
                for (int i = 0; i < max; ++i)
                {
                    try
                    {
                        Database db = Database(connectionID);
                        scope = db.GetObjectScope();
                    }
                    catch (DatabaseNotFoundException e)
                    {
                        if (Debugger.IsAttached)
                        {
                            Debug.WriteLine("Updating database schema...");
                            updateDatabaseSchema(connectionID);   // automatic schema updates for development purposes
                            continue;
                        }

                        // Because count > 2 is required, this login-failure message can be raised
                        // only on the third attempt; earlier login failures take the ordinary
                        // retry path.
                        if (count > 2 && e.BackendError.Number == 4060 && e.Message.Contains("The login failed"))  // no access to this database??
                        {
                            // user has not been created yet or does not have correct permissions
                            String msg = ICSharpCode.Core.ExtStringParser.Parse("${res:ZalterixGUI.SQLAccessError}");
                            Notifier.ShowMessage(msg, false, true);
                            ExPressoException ex = new ExPressoException("SQL login for current user failed", e, false);
                            throw ex;
                        }

                        if (count++ >= max)
                        {
                            String msg = ICSharpCode.Core.ExtStringParser.Parse("${res:ZalterixGUI.DatabaseConnectError}");
                            Notifier.ShowMessage(msg, false, true);
                            throw new ExPressoException("Error connecting to database", e, true);
                        }

                        Thread.Sleep(10000);  // wait till SQL-Server is available    
                    }
                    catch (OpenAccessException oae)
                    {
                        if (Debugger.IsAttached)
                        {
                            Debug.WriteLine("Updating database schema...");
                            updateDatabaseSchema(connectionID);   // automatic schema updates for development purposes
                            continue;
                        }

                        ICSharpCode.Core.LoggingService.Warn("Connecting to database failed in " + count.ToString() + ". attempt");
                        ICSharpCode.Core.LoggingService.Warn(oae.Message + "\n" + oae.BackendError + "\n");
                        if (oae.InnerExceptions != null)
                        {
                            foreach (Exception ex in oae.InnerExceptions)
                                ICSharpCode.Core.LoggingService.Warn(ex.Message);
                        }
                        if (count++ >= max)
                        {
                            String msg = ICSharpCode.Core.ExtStringParser.Parse("${res:ZalterixGUI.DatabaseConnectError}");
                            Notifier.ShowMessage(msg, false, true);
                            throw new ExPressoException("Error connecting to database", oae, true);
                        }

                        Thread.Sleep(10000);  // wait till SQL-Server is available    
                    }
                    catch (SqlException sqlEx)
                    {
                        ICSharpCode.Core.LoggingService.Warn("Connecting to database failed in " + count.ToString() + ". attempt");
                        ICSharpCode.Core.LoggingService.Warn(sqlEx.Message + "\n");
                        if (count++ >= max)
                        {
                            String msg = ICSharpCode.Core.ExtStringParser.Parse("${res:ZalterixGUI.DatabaseConnectError}");
                            Notifier.ShowMessage(msg, false, true);
                            throw new ExPressoException("Error connecting to database", sqlEx, true);
                        }

                        Thread.Sleep(10000);  // wait till SQL-Server is available    
                    }

                    // When no scope was obtained, the old Database is disposed and a fresh
                    // provider is made, so the next attempt builds a new Database through
                    // Database().
                    if (scope != null)
                        return scope;

                    m_objectScopeProvider.m_Database.Dispose();
                    m_objectScopeProvider = new ObjectScopeProvider();
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = originalLocale;
            }
            // Reached only when every attempt ended without a scope and without throwing, for
            // instance when each one took a debugger branch.
            return null;
        }

        private static void updateDatabaseSchema(string connID)
        {
            // update Database schema automatically if needed
            string ConnectionString = "Data Source=localhost\\sqlexpress; Initial Catalog=ExpressoDB; Integrated Security=true";
            // "DemoConnection" selects the demo catalog; every other connection ID updates the
            // main catalog, using fixed local connection strings.
            if (connID == "DemoConnection")
                ConnectionString = "Data Source=localhost\\sqlexpress; Initial Catalog=ExpressoDemoDB; Integrated Security=true";
            
            using (DBConnection conn = new DBConnection(ConnectionString))
            {
                conn.UpdateSchema();
            }
        }

        public static void waitForPendingDeletions()
        {
            // The starting count is kept as a snapshot and used as the denominator for progress.
            int deletionThreadCount = DeletionThreadCount;
            if (deletionThreadCount > 0)
            {
                string m = ICSharpCode.Core.ExtStringParser.Parse("${res:ZalterixGUI.WaitShutdown}");
                ProgressCtrl.start(m, true, "");

                // Polls every 100 ms, and Application.DoEvents keeps the window responsive; the
                // loop ends only when the counter reaches 0.
                while (DeletionThreadCount > 0)
                {
                    // Example: a start of 4 with 1 thread still running gives (4 - 1) / 4 * 100 =
                    // 75 percent.
                    ProgressCtrl.ProgressPercentage = (int)((((double)(deletionThreadCount - DeletionThreadCount)) / deletionThreadCount) * 100) ;
                    Application.DoEvents();
                    Thread.Sleep(100);
                }

                ProgressCtrl.stop();
            }
        }

        public static void createArchiveDB(string dbName)
        {
            // restore database from template 
            string templatePath = Path.Combine(Application.StartupPath, @"Tools\RequiredData\Database\");
            string dbPath = Path.Combine(Application.StartupPath, @"Database\");
            // The main database is backed up before anything is copied or attached.
            backupDatabase(dbPath + "InitialArchiving.bck", "ExpressoDB");    // just for safety reasons;
            // File.Copy throws if the target file already exists, so this cannot reuse a name
            // whose files are already in the database folder.
            File.Copy(templatePath + dbName + ".mdf", dbPath + dbName + ".mdf");
            File.Copy(templatePath + dbName + "_log.ldf", dbPath + dbName + "_log.ldf");
            // Both copies get a full-control rule for the current Windows user before they are
            // attached below.
            AddFileSecurity(dbPath + dbName + ".mdf", FileSystemRights.FullControl, AccessControlType.Allow);
            AddFileSecurity(dbPath + dbName + "_log.ldf", FileSystemRights.FullControl, AccessControlType.Allow);

            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    string safeName = dbName.Replace("]", "]]");
                    string safeFile = (dbPath + dbName).Replace("'", "''");
                    // Escaping follows generateDBBackup; for dbName "Archive" this attaches
                    // Database\Archive.mdf and Database\Archive_log.ldf under the bracketed name
                    // Archive.
                    string cmd = "CREATE DATABASE [" + safeName + "] ON ( FILENAME = N'" + safeFile + ".mdf' ), ( FILENAME = N'" + safeFile + "_log.ldf' ) FOR ATTACH";

                    SqlCommand command = new SqlCommand(cmd, conn);
                    command.CommandTimeout = 1200;
                    command.ExecuteNonQuery();
                }
            }
            catch (SqlException sqlEx)
            {
                ICSharpCode.Core.LoggingService.Error("Failed to create database!\n" + sqlEx.Message + "\nSQL Error Nr.: " + sqlEx.Number);
                throw sqlEx;  // critical problem 
            }
        }

        /// <summary>
        /// Returns the affected row count, or -1 when the retry described below also fails.
        /// Precondition: command.Connection must be open, because the constraint statements reuse
        /// it.
        /// </summary>
        public static int execCommand(SqlCommand command)
        {
            int ret = -1;
            command.CommandTimeout = 1200;
            try
            {
                ret = command.ExecuteNonQuery();
                return ret;
            }
            catch (SqlException sqlEx)
            {
                // Any other SQL error is rethrown unchanged.
                if (sqlEx.Number == 547)  // constraints problem
                {
                    string msg = sqlEx.Message;
                    LoggingService.Warn("Constraints problem: " + msg);
                    // The names are read from the double-quoted parts of the message. For text
                    // like: ...REFERENCE constraint "FK_X". The conflict occurred in database "D",
                    // table "dbo.T"... the split gives [1] = FK_X and [5] = dbo.T.
                    string[] parts = msg.Split(new char[] { '"' });
                    string tableName = parts[5];
                    string constraintName = parts[1];
                    string cmd = "ALTER TABLE " + tableName + " NOCHECK CONSTRAINT " + constraintName;
                    SqlCommand SQLCommand = new SqlCommand(cmd, command.Connection);
                    SQLCommand.CommandTimeout = 1200;
                    SQLCommand.ExecuteNonQuery();
                    try
                    {
                        // The original command runs a second time while the constraint is
                        // disabled; a second failure is only logged and returns -1.
                        ret = command.ExecuteNonQuery();
                    }
                    catch (SqlException)
                    {
                        LoggingService.Error("Failed to delete table entry of job despite disabled constrains in table: " + tableName + Environment.NewLine + sqlEx.Message + Environment.NewLine + sqlEx.StackTrace);
                    }
                    finally
                    {
                        // Re-enabling runs in finally, so the constraint is switched back on
                        // whether or not the retry succeeded.
                        cmd = "ALTER TABLE " + tableName + " CHECK CONSTRAINT " + constraintName;
                        SQLCommand = new SqlCommand(cmd, command.Connection);
                        SQLCommand.CommandTimeout = 1200;
                        SQLCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    throw;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the file's ACL, adds one rule for the current Windows user's SID, and writes the
        /// ACL back; existing rules are kept.
        /// </summary>
        public static void AddFileSecurity(string fileName, FileSystemRights rights, AccessControlType controlType)
        {
            // Get a FileSecurity object that represents the current security settings.
            FileSecurity fSecurity = File.GetAccessControl(fileName);
            System.Security.Principal.SecurityIdentifier sid = System.Security.Principal.WindowsIdentity.GetCurrent().User;

            // Add the FileSystemAccessRule to the security settings.
            fSecurity.AddAccessRule(new FileSystemAccessRule(sid, rights, controlType));

            // Set the new access settings.
            File.SetAccessControl(fileName, fSecurity);
        }


        #endregion
    }
}
