/*
 * Tests the data tree as stored in the database through PersistentDataHandler and
 * ObjectScopeProvider, with Telerik OpenAccess underneath, against the server that SqlStandIn
 * starts. Most tests change the tree inside MainThread.Run, wrapping changes in BeginTransaction
 * and CommitTransaction. They then reload it with Host.Reconnect and Host.Initialize as a new
 * start would, and finish with SQL checks through Host.Rows on the rows left behind. The remaining
 * tests cover a worker thread's own scope, the DBConnection context, UpdateSchema run through the
 * host program, and a start that fails when its database is missing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Base;
using PersistentData;
using Telerik.OpenAccess;
using Telerik.OpenAccess.Exceptions;
using TestSupport;
using Xunit;

namespace PersistentData.Tests
{
    /// <summary>
    /// The data tree kept in the database: started, found again, changed, deleted and rolled back
    /// through the persistent data handler and the object scope provider, against the SQL Server
    /// stand-in.
    /// </summary>
    public class StoredTreeTests
    {
        /// <summary>
        /// Counts container rows; a first start writes 42.
        /// </summary>
        private const string Containers = "SELECT COUNT(*) FROM data_container_p";

        /// <summary>
        /// Reads the held value of the first node with that name, depth-first from the root. A
        /// missing node or missing data ends in a NullReferenceException.
        /// </summary>
        private static object Value(string name)
        {
            return Host.Node(name).PersistentData.PersistentValue;
        }

        [Fact]
        public void FirstStartBuildsTheTreeFromThePlugInTreeAndWritesThePassCode()
        {
            Host.Start();

            MainThread.Run(() =>
            {
                // JobTemplate's children in the order the first start builds them.
                Assert.Equal(new[] { "JobID", "JobName", "CustomerName", "LastMeasuring", "PaperWhitePolTop", "PaperWhiteNoPolTop", "PaperWhitePolBottom", "PaperWhiteNoPolBottom", "ScanMeasurementListTop", "ScanMeasurementListBottom", "JobUnitValues" },
                    Host.Node("JobTemplate").Children.Select(c => c.Name));
                // The first start writes pass code 1024 into PermissionData.
                Assert.Equal(1024, Value("PermissionData"));
                Assert.IsType<DataDictionary_p>(Value("UsedIDs"));
                Assert.IsType<ScanMeasurementList_p>(Host.Node("ScanMeasurementListTop").PersistentData);
            });
            // The same 1024 is in the holder's m_int column, reached through m_persistent_data_id.
            Assert.Equal(new[] { "1024" }, Host.Rows("SELECT h.m_int FROM data_container_p c INNER JOIN persistent_data_holder_p h ON c.m_persistent_data_id = h.persistent_data_holder_p_id WHERE c.m_name = N'PermissionData'"));
            Assert.Equal(new[] { "42" }, Host.Rows(Containers));
        }

        [Fact]
        public void ANewProviderFindsTheSameTreeInTheDatabase()
        {
            Host.Start();
            // Kept for comparison with the tree that a second provider loads.
            DataContainer_p first = PersistentDataHandler.PersistentDataRoot;

            Host.Reconnect("LocalConnection");
            Host.Initialize();

            MainThread.Run(() =>
            {
                DataContainer_p root = PersistentDataHandler.PersistentDataRoot;
                // It is a different object with the same text dump, so the whole tree came back
                // from the database.
                Assert.NotSame(first, root);
                Assert.Equal(first.ToString(), root.ToString());
                Assert.Equal("InkTemplate", Host.Node("InkIdentifier").Parent.Name);
                Assert.Same(Host.Node("InkName"), PersistentDataHandler.getDataNodeByName("InkName", Host.Node("InkTemplate")));
                Assert.Null(Host.Node("Nothing"));
                Assert.Equal(1024, Value("PermissionData"));
            });
            // Reading the tree back added no rows: the count is still 42.
            Assert.Equal(new[] { "42" }, Host.Rows(Containers));
        }

        [Fact]
        public void AnItemIsDeletedFromTheDatabase()
        {
            Host.Start();

            MainThread.Run(() =>
            {
                DataContainer_p ink = Host.Node("InkTemplate");
                // True for a child of InkTemplate that exists.
                Assert.True(PersistentDataHandler.deleteItemFromDB("InkGuid", ink));
                // False for a name that is absent and for a null container.
                Assert.False(PersistentDataHandler.deleteItemFromDB("Nothing", ink));
                Assert.False(PersistentDataHandler.deleteItemFromDB("InkGuid", null));
            });
            // The InkGuid node stays, but its data reference reads back empty.
            Assert.Equal(new[] { "" }, Host.Rows("SELECT m_persistent_data_id FROM data_container_p WHERE m_name = N'InkGuid'"));
            // 22 holder rows remain after the deletion.
            Assert.Equal(new[] { "22" }, Host.Rows("SELECT COUNT(*) FROM persistent_data_holder_p"));
        }

        [Fact]
        public void TreeIdsAreRegisteredInTheDatabase()
        {
            Host.Start();
            MainThread.Run(() =>
            {
                // No ids are registered yet, so the first id is 1.
                Assert.Equal(1, PersistentDataHandler.getNewDataContainerID());
                PersistentDataHandler.saveDataContainerID(1, "Job");
                PersistentDataHandler.saveDataContainerID(4, "Ink");
                // Registering 4 a second time throws ArgumentException, as for a duplicate key.
                Assert.Throws<ArgumentException>(() => PersistentDataHandler.saveDataContainerID(4, "Press"));
            });

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                // After reloading, ids 1 and 4 are in use, so the next id is 5.
                Assert.Equal(5, PersistentDataHandler.getNewDataContainerID());
                Assert.Equal("Ink", PersistentDataHandler.ObjectIsTypeOf(4));
                // The removal is stored without an explicit transaction: only 1|Job remains in the
                // table.
                PersistentDataHandler.removeDataContainerID(4);
            });
            Assert.Equal(new[] { "1|Job" }, Host.Rows("SELECT mapkey, val FROM data_dictionary_p_m_dictionary"));
        }

        [Fact]
        public void ValueListsAreStoredReadBackRolledBackAndRemoved()
        {
            Host.Start();
            MainThread.Run(() =>
            {
                ObjectScopeProvider.BeginTransaction();
                DataContainer_p lists = Host.Add(PersistentDataHandler.PersistentDataRoot, "Lists", null);
                Host.Add(lists, "Bools", new BoolList_p(new[] { true, false }));
                Host.Add(lists, "Ints", new IntegerList_p(new[] { 3, 1 }));
                // The null inside the string list survives the round trip.
                Host.Add(lists, "Strings", new StringList_p(new[] { "a", null, "c" }));
                // 0.1 + 0.2 is not exactly 0.3 in binary, so matching it after reloading shows the
                // double is stored without rounding.
                Host.Add(lists, "Doubles", new DoubleList_p(new[] { 1.5, 0.1 + 0.2 }));
                DataDictionary_p names = new DataDictionary_p();
                names.Dictionary.Add(7, "seven");
                names.Dictionary.Add(2, "two");
                Host.Add(lists, "Names", names);
                ObjectScopeProvider.CommitTransaction();
            });

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                BoolList_p bools = (BoolList_p)Value("Bools");
                IntegerList_p ints = (IntegerList_p)Value("Ints");
                StringList_p strings = (StringList_p)Value("Strings");
                DoubleList_p doubles = (DoubleList_p)Value("Doubles");
                DataDictionary_p names = (DataDictionary_p)Value("Names");
                Assert.Equal(new[] { true, false }, bools.List);
                Assert.Equal(new[] { 3, 1 }, ints.List);
                Assert.Equal(new[] { "a", null, "c" }, strings.List);
                Assert.Equal(new[] { 1.5, 0.1 + 0.2 }, doubles.List);
                Assert.Equal(new Dictionary<int, string> { { 2, "two" }, { 7, "seven" } }, names.Dictionary);

                ObjectScopeProvider.BeginTransaction();
                doubles.add(9);
                bools.List[0] = false;
                names.Dictionary.Remove(7);
                // Rolling back the scope's transaction undoes the added item, the changed bool and
                // the removed entry in memory.
                ObjectScopeProvider.ObjectScope().Transaction.Rollback();
                Assert.Equal(new[] { 1.5, 0.1 + 0.2 }, doubles.List);
                Assert.Equal(new[] { true, false }, bools.List);
                // The keys are sorted because dictionary enumeration order is not fixed.
                Assert.Equal(new[] { 2, 7 }, names.Dictionary.Keys.OrderBy(k => k));

                // removeFromDataBase returns true for each list, including a new list that was
                // never stored.
                Assert.True(bools.removeFromDataBase());
                Assert.True(ints.removeFromDataBase());
                Assert.True(strings.removeFromDataBase());
                Assert.True(doubles.removeFromDataBase());
                Assert.True(new DoubleList_p(new[] { 1.0 }).removeFromDataBase());
                ObjectScopeProvider.BeginTransaction();
                names.Dictionary.Remove(7);
                ObjectScopeProvider.CommitTransaction();
            });
            // All four list-element tables are empty.
            Assert.Equal(new[] { "0|0|0|0" }, Host.Rows("SELECT (SELECT COUNT(*) FROM bool_list_p_m_list), (SELECT COUNT(*) FROM integer_list_p_m_list), (SELECT COUNT(*) FROM string_list_p_m_list), (SELECT COUNT(*) FROM double_list_p_m_list)"));
            // Only entry 2 is left, so the removal committed this time.
            Assert.Equal(new[] { "2|two" }, Host.Rows("SELECT mapkey, val FROM data_dictionary_p_m_dictionary"));
        }

        [Fact]
        public void ContainerListKeepsItsContainersInOrder()
        {
            Host.Start();
            MainThread.Run(() =>
            {
                ObjectScopeProvider.BeginTransaction();
                DataContainerList_p sheets = new DataContainerList_p();
                sheets.addDataContainer(new DataContainer_p("First"));
                sheets.addDataContainer(new DataContainer_p("Second"));
                sheets.addDataContainer(new DataContainer_p("Third"));
                Host.Add(PersistentDataHandler.PersistentDataRoot, "Sheets", sheets);
                ObjectScopeProvider.CommitTransaction();
            });

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                DataContainerList_p sheets = (DataContainerList_p)Host.Node("Sheets").PersistentData;
                // The containers come back in the order they were added.
                Assert.Equal(new[] { "First", "Second", "Third" }, sheets.DataContainers.Select(c => c.Name));
                ObjectScopeProvider.BeginTransaction();
                // After index 1 is removed the list holds two containers, so index 2 is out of
                // range and gives false.
                Assert.True(sheets.removeDataContainer(1));
                Assert.False(sheets.removeDataContainer(2));
                ObjectScopeProvider.CommitTransaction();
            });
            // Ordering by seq gives First, Third.
            Assert.Equal(new[] { "First", "Third" }, Host.Rows("SELECT c.m_name FROM dt_cntnr_lst_p_dta_container_p l INNER JOIN data_container_p c ON l.data_container_p_id = c.data_container_p_id ORDER BY l.seq"));
            // The removed container's own row is deleted, not just unlinked from the list.
            Assert.Empty(Host.Rows("SELECT * FROM data_container_p WHERE m_name = N'Second'"));
        }

        [Fact]
        public void TheDemoConnectionKeepsATreeOfItsOwn()
        {
            Host.Start();

            // DemoConnection points at ExpressoDemoDB, which gets a tree of its own from
            // Initialize.
            Host.Reconnect("DemoConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                Assert.Contains("Initial Catalog=ExpressoDemoDB", ObjectScopeProvider.ConnectionString);
                ObjectScopeProvider.BeginTransaction();
                Host.Add(PersistentDataHandler.PersistentDataRoot, "DemoOnly", 1);
                ObjectScopeProvider.CommitTransaction();
            });
            // The demo database has its 42 rows plus DemoOnly, 43 in all, while ExpressoDB stays
            // at 42.
            Assert.Equal(new[] { "43" }, Host.Rows(Containers, "ExpressoDemoDB"));
            Assert.Equal(new[] { "42" }, Host.Rows(Containers));
        }

        [Fact]
        public void AWorkerThreadWorksInAScopeOfItsOwn()
        {
            Host.Start();
            DataContainer_p ink = null;
            // InkTemplate is fetched on the main thread so the worker can use it as the start of a
            // search.
            MainThread.Run(() => ink = Host.Node("InkTemplate"));

            MainThread.Run("worker", () =>
            {
                // The worker adds itself to the count; after notifyThreadEnds the test checks that
                // the count is back at 0.
                ObjectScopeProvider.DeletionThreadCount++;
                ObjectScopeProvider.BeginTransaction();
                // The search returns a different object from the main thread's child, because it
                // comes from the worker's own scope.
                DataContainer_p name = PersistentDataHandler.getDataNodeByName("InkName", ink);
                Assert.NotSame(ink.Children[0], name);
                name.PersistentData.PersistentValue = "Cyan";
                ObjectScopeProvider.CommitTransaction();
                ObjectScopeProvider.notifyThreadEnds();
            });

            Assert.Equal(0, ObjectScopeProvider.DeletionThreadCount);
            MainThread.Run(() =>
            {
                // The main scope still holds the old empty value until Refresh reloads it from the
                // database.
                Assert.Equal("", Value("InkName"));
                ObjectScopeProvider.ObjectScope().Refresh(Host.Node("InkName").PersistentData);
                Assert.Equal("Cyan", Value("InkName"));
            });

            // After a change of the connection a worker may begin before the main thread does.
            Host.Reconnect("LocalConnection");
            // Right after Reconnect the worker begins a transaction before the main thread has
            // used the new provider.
            MainThread.Run("worker", () =>
            {
                ObjectScopeProvider.BeginTransaction();
                Assert.True(ObjectScopeProvider.ObjectScope().Transaction.IsActive);
                ObjectScopeProvider.CommitTransaction();
                ObjectScopeProvider.notifyThreadEnds();
            });
        }

        [Fact]
        public void TheContextReadsAndChangesTheSameStore()
        {
            Host.Start();

            using (DBConnection context = new DBConnection("LocalConnection"))
            {
                // A DBConnection on the same connection id sees the same 42 containers.
                Assert.Equal(42, context.DataContainer_ps.Count());
                DataContainer_p permission = context.DataContainer_ps.Single(c => c.Name == "PermissionData");
                Assert.Equal(1024, permission.PersistentData.PersistentValue);
                int id = int.Parse(Host.Rows("SELECT data_container_p_id FROM data_container_p WHERE m_name = N'PermissionData'")[0]);
                // GetObjectByKey returns the same instance as the query, so the context hands out
                // one object per key.
                Assert.Same(permission, ((IUnitOfWork)context).GetObjectByKey<DataContainer_p>(new ObjectKey(typeof(DataContainer_p).FullName, id)));

                // The added container is saved, which makes 43 rows.
                context.Add(new DataContainer_p("Added"));
                context.SaveChanges();
                // ClearChanges discards the pending deletion, so the second SaveChanges leaves
                // PermissionData in place.
                context.Delete(permission);
                context.ClearChanges();
                context.SaveChanges();
            }
            Assert.Equal(new[] { "43" }, Host.Rows(Containers));
            Assert.Single(Host.Rows("SELECT * FROM data_container_p WHERE m_name = N'PermissionData'"));
        }

        [Fact]
        public void UpdateSchemaMakesANewDatabaseWithTheTablesOfTheMapping()
        {
            // Only ExpressoDB is started; the first UpdateSchema run targets ExpressoDemoDB.
            Host.StartServer("ExpressoDB");
            string root = Path.GetFullPath(Path.Combine(SqlStandIn.Folder, "..", ".."));
            // The RequiredData folders are created beside the host build before the program runs.
            foreach (string folder in new[] { "TargetSets", "ColorBars", "ColorBooks", "Inks" })
            {
                Directory.CreateDirectory(Path.Combine(root, "tests", "PersistentDataHost", "RequiredData", folder));
            }

            // An empty result means the program wrote nothing.
            Assert.Equal("", Host.Run("UpdateSchema", @"Data Source=localhost\sqlexpress; Initial Catalog=ExpressoDemoDB; Integrated Security=true"));

            string script = File.ReadAllText(Path.Combine(root, Host.Script));
            // The script's CREATE TABLE names, 47 in all, are the tables expected in the new
            // database.
            List<string> tables = Regex.Matches(script, @"CREATE TABLE \[(\w+)\]").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(47, tables.Count);
            foreach (string table in tables.Where(t => t != "dt_cntainer_p_data_container_p"))
            {
                // Each table exists and is empty; a missing table would make the query throw.
                Assert.Equal(new[] { "0" }, Host.Rows("SELECT COUNT(*) FROM [" + table + "]", "ExpressoDemoDB"));
            }

            // Installed in a folder with no "bin" folder, the required data lie beside the program.
            string installed = Path.Combine(Path.GetTempPath(), "persistentdata-installed");
            // A fresh install folder is made, with no "bin" folder above the program.
            if (Directory.Exists(installed))
            {
                Directory.Delete(installed, true);
            }
            Directory.CreateDirectory(installed);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Host.Program)))
            {
                File.Copy(file, Path.Combine(installed, Path.GetFileName(file)));
            }
            foreach (string folder in new[] { "TargetSets", "ColorBars", "ColorBooks", "Inks" })
            {
                Directory.CreateDirectory(Path.Combine(installed, "RequiredData", folder));
            }
            File.WriteAllText(Path.Combine(installed, "RequiredData", "Inks", "Process.ink"), "ink");
            // The run targets a database that was never started.
            Assert.Equal("", Host.Run(Path.Combine(installed, "PersistentDataHost.exe"), new[] { "UpdateSchema", @"Data Source=localhost\sqlexpress; Initial Catalog=ExpressoInstalledDB; Integrated Security=true" }));
            // After the run, Process.ink lies directly in the install folder with its content
            // unchanged.
            Assert.Equal("ink", File.ReadAllText(Path.Combine(installed, "Process.ink")));
        }

        [Fact]
        public void UpdateSchemaBringsAnExistingDatabaseUpToTheMapping()
        {
            string root = Path.GetFullPath(Path.Combine(SqlStandIn.Folder, "..", ".."));
            string older = Path.Combine(Path.GetTempPath(), "ExpressoDB-without-workstation.sql");
            // An older script, the same except that it lacks the m_target_set_workstation_i_d
            // column.
            File.WriteAllText(older, File.ReadAllText(Path.Combine(root, Host.Script)).Replace(" [m_target_set_workstation_i_d] nvarchar(255) NULL,", ""));
            SqlStandIn.Start("database|ExpressoDB|ONLINE|MULTI_USER|" + older);
            Host.Reconnect("LocalConnection");
            Host.Initialize();
            // The key-generator rows as they stand before the update.
            List<string> keys = Host.Rows("SELECT table_name, last_used_id FROM voa_keygen ORDER BY table_name");

            using (DBConnection connection = new DBConnection(@"Data Source=localhost\sqlexpress; Initial Catalog=ExpressoDB; Integrated Security=true"))
            {
                connection.UpdateSchema();
            }

            // UpdateSchema leaves the key-generator rows unchanged.
            Assert.NotEmpty(keys);
            Assert.Equal(keys, Host.Rows("SELECT table_name, last_used_id FROM voa_keygen ORDER BY table_name"));
            // 2627 is SQL Server's unique-key violation, so table_name is still a key after the
            // update.
            Assert.Equal(2627, Assert.Throws<SqlException>(() => Host.Rows("INSERT INTO voa_keygen (table_name, last_used_id) VALUES ('" + keys[0].Split('|')[0] + "', 1)")).Number);
            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                // Storing a workstation id works only if the update added the missing column back.
                Targets_p set = new Targets_p();
                set.TargetSetName = "Own";
                set.TargetSetWorkstationID = "WS-7";
                ((TargetSets_p)Host.Node("TargetSets").PersistentData).addTargetSet(set);
            });
            Assert.Equal(new[] { "Own|WS-7" }, Host.Rows("SELECT m_target_set_name, m_target_set_workstation_i_d FROM targets_p"));
        }

        [Fact]
        public void AMissingDatabaseEndsInAnErrorAfterTheRetries()
        {
            // Only ExpressoDB exists, while DemoConnection targets ExpressoDemoDB.
            Host.StartServer("ExpressoDB");
            Host.Reconnect("DemoConnection");
            ExPressoException error = null;
            List<string> shown = null;

            // Dialogs.Run collects every dialog shown while initialize fails.
            MainThread.Run(() => shown = Dialogs.Run(() => error = Assert.Throws<ExPressoException>(() => new PersistentDataHandler().initialize(true))));

            Assert.False(error.Fatal);
            // 4060 is SQL Server's error for a database that cannot be opened.
            Assert.Equal(4060, Assert.IsType<DatabaseNotFoundException>(error.InnerException).BackendError.Number);
            // A single dialog is shown for the whole failed start, retries included.
            Assert.Single(shown);
        }
    }
}
