/*
 * Exercises the SQL Server administration that ObjectScopeProvider carries out, the PDHelper tree
 * helpers and the PersistentTreeView control against a stored tree. Each test prepares the
 * database with Host.Start and runs program code on the main thread through MainThread.Run. It
 * checks the outcome in the returned values or directly in the database through Host.Rows and
 * SqlConnection. Some steps reload the tree with Host.Reconnect and Host.Initialize, so the check
 * sees what was stored rather than what stayed in memory. Minimizing runs as a separate program
 * through Host.Run, and its text output is checked.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PersistentData;
using TestSupport;
using Xunit;

namespace PersistentData.Tests
{
    /// <summary>
    /// The administration of SQL Server that ObjectScopeProvider carries out, the tree helpers and
    /// the tree view, on a stored tree.
    /// </summary>
    public class AdministrationTests
    {
        [Fact]
        public void TheDatabaseIsBackedUpToAFileOfTheServer()
        {
            Host.Start();
            string folder = Path.Combine(Path.GetTempPath(), "expresso-backups");
            Directory.CreateDirectory(folder);
            // Removing an earlier backup makes the size check at the end prove that this run wrote
            // the file.
            File.Delete(Path.Combine(folder, "ExpressoDB.bck"));

            MainThread.Run(() =>
            {
                ObjectScopeProvider.backupDatabase(Path.Combine(folder, "ExpressoDB.bck"), "ExpressoDB");
                // A path in a folder that does not exist fails on the server, and the SqlException
                // comes through with the server's error number 3201.
                Assert.Equal(3201, Assert.Throws<SqlException>(() => ObjectScopeProvider.backupDatabase(Path.Combine(folder, "missing", "ExpressoDB.bck"), "ExpressoDB")).Number);
            });
            Assert.True(new FileInfo(Path.Combine(folder, "ExpressoDB.bck")).Length > 0);
        }

        [Fact]
        public void DatabaseNamesAndSizeComeFromTheServer()
        {
            Host.Start();

            MainThread.Run(() =>
            {
                // The list holds master as well as the program's two databases, in this order.
                Assert.Equal(new[] { "master", "ExpressoDB", "ExpressoDemoDB" }, ObjectScopeProvider.getDatabaseNames());
                // The freshly prepared database is not reported as almost full.
                Assert.False(ObjectScopeProvider.dbAlmostFull());
            });
        }

        [Fact]
        public void MinimizingBacksTheDatabaseUpAndShrinksIt()
        {
            Host.Start();
            // The minimize run writes its backup as ExpressoDBOptimizing.bck into a Database
            // folder beside the program, so an earlier copy is deleted first.
            string backups = Path.Combine(Path.GetDirectoryName(Host.Program), "Database");
            Directory.CreateDirectory(backups);
            File.Delete(Path.Combine(backups, "ExpressoDBOptimizing.bck"));

            // The run prints True when it succeeds.
            Assert.Equal("True", Host.Run("MinimizeDBSize", "ExpressoDB").Trim());
            Assert.True(File.Exists(Path.Combine(backups, "ExpressoDBOptimizing.bck")));
            // A name that matches no database still prints True.
            Assert.Equal("True", Host.Run("MinimizeDBSize", "Nothing").Trim());

            // Another session has the database to itself, so it cannot be shrunk.
            using (SqlConnection holder = new SqlConnection(@"Data Source=localhost\sqlexpress; Initial Catalog=ExpressoDemoDB; Integrated Security=true; Pooling=false"))
            {
                holder.Open();
                // SINGLE_USER leaves this open connection as the only session allowed, so the
                // separate run cannot work on ExpressoDemoDB.
                new SqlCommand("ALTER DATABASE ExpressoDemoDB SET SINGLE_USER", holder).ExecuteNonQuery();
                string[] output = Host.Run("MinimizeDBSize", "ExpressoDemoDB").Trim().Split('\n');
                Assert.EndsWith(": Failed to minimize size of database 'ExpressoDemoDB", output[0]);
                Assert.Equal("False", output.Last());
            }
        }

        /// <summary>
        /// Two double lists with element rows are stored, so deleting a list row conflicts with the
        /// foreign key from double_list_p_m_list. execCommand still deletes the first list, while
        /// the same statement run directly on the second fails with error 547. Only the second list
        /// remains.
        /// </summary>
        [Fact]
        public void ACommandThatBreaksAForeignKeyIsRetriedWithTheKeySwitchedOff()
        {
            Host.Start();
            MainThread.Run(() =>
            {
                ObjectScopeProvider.BeginTransaction();
                Host.Add(PersistentDataHandler.PersistentDataRoot, "First", new DoubleList_p(new[] { 1.0, 2.0 }));
                Host.Add(PersistentDataHandler.PersistentDataRoot, "Second", new DoubleList_p(new[] { 3.0 }));
                ObjectScopeProvider.CommitTransaction();
            });
            // The ids of the lists that have element rows, one per list, in ascending order.
            string[] lists = Host.Rows("SELECT double_list_p_id FROM double_list_p_m_list GROUP BY double_list_p_id ORDER BY double_list_p_id").ToArray();

            using (SqlConnection connection = new SqlConnection(ObjectScopeProvider.ConnectionString))
            {
                connection.Open();
                // execCommand reports one row deleted despite the element rows that refer to it.
                Assert.Equal(1, ObjectScopeProvider.execCommand(new SqlCommand("DELETE FROM double_list_p WHERE double_list_p_id = " + lists[0], connection)));
                SqlException error = Assert.Throws<SqlException>(() => new SqlCommand("DELETE FROM double_list_p WHERE double_list_p_id = " + lists[1], connection).ExecuteNonQuery());
                Assert.Equal(547, error.Number);
                Assert.StartsWith("The DELETE statement conflicted with the REFERENCE constraint \"ref_double_list_p_m_list_double_list_p\". The conflict occurred in database \"ExpressoDB\", table \"dbo.double_list_p_m_list\", column 'double_list_p_id'.", error.Message);
            }
            Assert.Equal(new[] { lists[1] }, Host.Rows("SELECT double_list_p_id FROM double_list_p WHERE double_list_p_id IN (" + string.Join(", ", lists) + ")"));
        }

        /// <summary>
        /// A job entry made from JobTemplate loses its CustomerName node before it is stored, so it
        /// lacks a node its template has. After a reload, UpdateDataContainer returns true on both
        /// calls. After a second reload the entry has exactly the template's child names, with
        /// CustomerName empty.
        /// </summary>
        [Fact]
        public void AnOlderEntryGetsTheNodesItsTemplateGained()
        {
            Host.Start();
            int job = 0;
            MainThread.Run(() =>
            {
                job = Host.Entry("JobTemplate", "Job", "JobName", "Old");
                Host.Entry(job).Children.Remove(Host.Entry(job).Children.Single(c => c.Name == "CustomerName"));
                ((JobList_p)Host.Node("JobList").PersistentData).addJob(job, Host.Entry(job));
            });

            // Reconnecting and initializing reads the tree back from the database, so the update
            // works on the stored entry and not on the object changed above.
            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                DataContainer_p entry = ((JobList_p)Host.Node("JobList").PersistentData).Jobs[job];
                Assert.True(PDHelper.UpdateDataContainer(entry));
                Assert.True(PDHelper.UpdateDataContainer(entry));
            });

            // A second reload shows that the added nodes were stored, not only added in memory.
            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                DataContainer_p entry = ((JobList_p)Host.Node("JobList").PersistentData).Jobs[job];
                Assert.Equal(Host.Node("JobTemplate").Children.Select(c => c.Name).OrderBy(n => n), entry.Children.Select(c => c.Name).OrderBy(n => n));
                Assert.Equal("", entry.Children.Single(c => c.Name == "CustomerName").PersistentData.PersistentValue);
            });
        }

        /// <summary>
        /// CheckContainerTreeIDs returns true in both calls. A node whose tree id differs from its
        /// tree is instead reported on Console.Error, with a line ending in "TreeID inconsistency
        /// found". Two nodes get tree id 99, a double list value and the JobName node, so the
        /// captured log must hold exactly two such lines.
        /// </summary>
        [Fact]
        public void TreeIdsThatDoNotFitTheirTreeAreReported()
        {
            Host.Start();
            StringWriter log = new StringWriter();
            TextWriter standardError = Console.Error;
            // Standard error goes into the log and is restored in finally, so a failing assertion
            // does not leave later tests writing into it.
            Console.SetError(log);
            try
            {
                MainThread.Run(() =>
                {
                    // The inner Host.Entry makes a job from JobTemplate and returns its id; the
                    // outer call fetches the entry for that id.
                    DataContainer_p entry = Host.Entry(Host.Entry("JobTemplate", "Job"));
                    Assert.True(PDHelper.CheckContainerTreeIDs(entry, entry.TreeID));
                    Assert.DoesNotContain("TreeID inconsistency found", log.ToString());

                    ((DoubleList_p)entry.Children.Single(c => c.Name == "PaperWhitePolTop").PersistentData.PersistentValue).TreeID = 99;
                    entry.Children.Single(c => c.Name == "JobName").TreeID = 99;
                    Assert.True(PDHelper.CheckContainerTreeIDs(entry, entry.TreeID));
                });
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Equal(2, log.ToString().Split('\n').Count(l => l.EndsWith("TreeID inconsistency found")));
        }

        /// <summary>The colour a node of the tree view is drawn in: "blue" or "black".</summary>
        private static string Drawn(PersistentTreeView view, TreeNode node)
        {
            // The bitmap reaches 400 pixels past the node bounds to the right and 10 below, so
            // text drawn beyond the bounds is captured as well.
            using (Bitmap bitmap = new Bitmap(node.Bounds.Right + 400, node.Bounds.Bottom + 10))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                // The private draw handler is called through reflection with a null sender,
                // drawing the node onto the white bitmap in its default state.
                typeof(PersistentTreeView).GetMethod("treeView__DrawNode", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(view, new object[] { null, new DrawTreeNodeEventArgs(graphics, node, node.Bounds, TreeNodeStates.Default) });
                // The darkest pixel is the one with the lowest red plus green, ignoring blue. On
                // this score blue text beats the white background just as black text does: white
                // scores 510, pure blue 0 and black 0.
                Color darkest = Color.White;
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        Color pixel = bitmap.GetPixel(x, y);
                        if (pixel.R + pixel.G < darkest.R + darkest.G)
                        {
                            darkest = pixel;
                        }
                    }
                }
                // Blue text keeps a high blue channel and black text a low one, so (0, 0, 255)
                // gives "blue" and (0, 0, 0) gives "black". A blue channel between 60 and 200
                // comes back as the colour's own text, so a failing assertion shows it.
                return darkest.B > 200 ? "blue" : darkest.B < 60 ? "black" : darkest.ToString();
            }
        }

        /// <summary>
        /// The view's first node is Root, with one child per root child in the same order. Each Tag
        /// holds the type name of the node's data, or null for the JobTemplate node, which is shown
        /// expanded. PermissionData is drawn blue and JobTemplate black, and clicking OK disposes
        /// the form holding the view.
        /// </summary>
        [Fact]
        public void TheTreeViewShowsTheStoredTreeAndClosesOnOK()
        {
            Host.Start();

            MainThread.Run(() =>
            {
                Form form = new Form();
                PersistentTreeView view = new PersistentTreeView(PersistentDataHandler.PersistentDataRoot);
                form.Controls.Add(view);
                form.Show();
                // m_treeView is the control's private TreeView, read through Dialogs.Get.
                TreeNode root = Dialogs.Get<TreeView>(view, "m_treeView").Nodes[0];
                TreeNode permission = root.Nodes.Cast<TreeNode>().Single(n => n.Text == "PermissionData");
                TreeNode jobs = root.Nodes.Cast<TreeNode>().Single(n => n.Text == "JobTemplate");

                Assert.Equal("Root", root.Text);
                Assert.Equal(PersistentDataHandler.PersistentDataRoot.Children.Select(c => c.Name), root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal("PersistentData.PersistentDataHolder_p", permission.Tag);
                Assert.Equal("PersistentData.JobList_p", root.Nodes.Cast<TreeNode>().Single(n => n.Text == "JobList").Tag);
                Assert.Null(jobs.Tag);
                Assert.True(jobs.IsExpanded);
                Assert.Equal("blue", Drawn(view, permission));
                Assert.Equal("black", Drawn(view, jobs));

                Dialogs.Call(view, "m_btnOK_Click");
                Assert.True(form.IsDisposed);
            });
        }
    }
}
