/*
 * Covers the catalogues under the stored tree's root: InkList_p, ColorBarList_p, ColorBookList_p,
 * PressList_p and JobList_p. Each test makes entries from a template with Host.Entry, which gives
 * them new tree ids, and adds them under those ids. It then reloads the tree through
 * Host.Reconnect and Host.Initialize, so lookups run on what was read back from the database.
 * Deletions are checked afterwards by SQL through Host.Rows, to see that the entry's rows left the
 * map, container, holder and dictionary tables. Jobs are deleted on a separate thread, so that
 * test waits on ObjectScopeProvider.DeletionThreadCount before checking rows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PersistentData;
using TestSupport;
using Xunit;

namespace PersistentData.Tests
{
    /// <summary>
    /// The catalogues of the stored tree: entries made from their templates under new tree ids,
    /// added, looked up, read back in a new scope and deleted, with their rows.
    /// </summary>
    public class CatalogueTests
    {
        /// <summary>
        /// The catalogue object kept as the data of the root node of that name.
        /// </summary>
        private static T Catalogue<T>(string name)
        {
            return (T)Host.Node(name).PersistentData;
        }

        /// <summary>
        /// Counts the persistent data holder rows stored under a tree id; Host.Rows returns the
        /// count as text in its one row.
        /// </summary>
        private static int Holders(int treeID)
        {
            return int.Parse(Host.Rows("SELECT COUNT(*) FROM persistent_data_holder_p WHERE m_tree_i_d = " + treeID)[0]);
        }

        [Fact]
        public void InksAreAddedFoundAndDeleted()
        {
            Host.Start();
            int cyan = 0;
            int black = 0;
            MainThread.Run(() =>
            {
                InkList_p inks = Catalogue<InkList_p>("InkList");
                // Each entry is a copy of InkTemplate under a new tree id, with its name, Guid and
                // identifier nodes filled. The returned int is that id.
                cyan = Host.Entry("InkTemplate", "Ink", "InkName", "Cyan", "InkGuid", "c-1", "InkIdentifier", "C");
                black = Host.Entry("InkTemplate", "Ink", "InkName", "Black", "InkGuid", "k-1", "InkIdentifier", "K");
                Assert.True(inks.addInk(cyan, Host.Entry(cyan)));
                Assert.True(inks.addInk(black, Host.Entry(black)));
                // An id already in the list is refused, whatever the container.
                Assert.False(inks.addInk(cyan, new DataContainer_p("Other")));
            });

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                InkList_p inks = Catalogue<InkList_p>("InkList");
                // Names, Guids, identifiers and ids all come back in the order the inks were
                // added.
                Assert.Equal(new[] { "Cyan", "Black" }, inks.getNames());
                Assert.Equal(new[] { "c-1", "k-1" }, inks.getGUIDs());
                Assert.Equal(new ArrayList { "C", "K" }, inks.getIdentifiers());
                Assert.Equal(new ArrayList { cyan, black }, inks.getInkIDList());
                Assert.Equal(black, inks.getIDOfName("Black"));
                Assert.Equal(cyan, inks.getIDOfIdentifier("C"));
                // An identifier that matches no ink gives -1, and an unknown id gives null.
                Assert.Equal(-1, inks.getIDOfIdentifier("Y"));
                // The entry keeps the name of the template it was copied from.
                Assert.Equal("InkTemplate", inks.getByID(black).Name);
                Assert.Null(inks.getByID(99));
                // A clone made with false and 0 holds the same ids as keys.
                Assert.Equal(new[] { cyan, black }, ((InkList_p)inks.clone(false, 0)).Inks.Keys);

                // A second delete of the same id returns false.
                Assert.True(inks.deleteInk(cyan));
                Assert.False(inks.deleteInk(cyan));
            });
            // Only Black stays in the map table, and Cyan's holder and dictionary rows are gone
            // with it. Black still has its three holder rows.
            Assert.Equal(new[] { black.ToString() }, Host.Rows("SELECT mapkey FROM ink_list_p_m__inks"));
            Assert.Equal(0, Holders(cyan));
            Assert.Equal(3, Holders(black));
            Assert.Empty(Host.Rows("SELECT * FROM data_dictionary_p_m_dictionary WHERE mapkey = " + cyan));
        }

        [Fact]
        public void ColorBarsAreAddedFoundAndDeletedWithTheirRows()
        {
            Host.Start();
            int bar = 0;
            int unnamed = 0;
            MainThread.Run(() =>
            {
                ColorBarList_p bars = Catalogue<ColorBarList_p>("ColorBarList");
                bar = Host.Entry("ColorBarTemplate", "ColorBar", "ColorBarName", "Strip 6", "ColorBarGuid", "b-6");
                unnamed = PersistentDataHandler.getNewDataContainerID();
                Assert.True(bars.addColorBar(bar, Host.Entry(bar)));
                // A container with no nodes is accepted. Its id is listed below, but it adds no
                // name or Guid to the lists read back.
                Assert.True(bars.addColorBar(unnamed, new DataContainer_p("NoNodes")));
                Assert.False(bars.addColorBar(bar, new DataContainer_p("Other")));
                // The last selected top colour bar is stored too, committed explicitly here, and
                // read back after the reload.
                bars.LastSelectedColorbarTop = bar;
                ObjectScopeProvider.CommitTransaction();
            });

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                ColorBarList_p bars = Catalogue<ColorBarList_p>("ColorBarList");
                Assert.Equal(bar, bars.LastSelectedColorbarTop);
                Assert.Equal(new[] { "Strip 6" }, bars.getNames());
                Assert.Equal(new[] { "b-6" }, bars.getGUIDs());
                Assert.Equal(new[] { bar, unnamed }, bars.getColorBarIDList());
                Assert.Equal(bar, bars.getIDofName("Strip 6"));
                Assert.Equal("NoNodes", bars.getByID(unnamed).Name);

                // The remaining keys show that only the named bar was deleted.
                Assert.True(bars.deleteColorBar(bar));
                Assert.False(bars.deleteColorBar(bar));
                Assert.Equal(new[] { unnamed }, bars.ColorBars.Keys);
            });
            // The deleted bar leaves no map, container or holder row.
            Assert.Equal(new[] { unnamed.ToString() }, Host.Rows("SELECT mapkey FROM color_bar_list_p_m_colorbars"));
            Assert.Empty(Host.Rows("SELECT * FROM data_container_p WHERE m__tree_i_d = " + bar));
            Assert.Equal(0, Holders(bar));
        }

        [Fact]
        public void ColorBooksAreAddedFoundAndRemovedByNameOrId()
        {
            Host.Start();
            int coated = 0;
            int uncoated = 0;
            MainThread.Run(() =>
            {
                ColorBookList_p books = Catalogue<ColorBookList_p>("ColorBookList");
                coated = Host.Entry("ColorBookTemplate", "ColorBook", "ColorBookName", "Coated");
                uncoated = Host.Entry("ColorBookTemplate", "ColorBook", "ColorBookName", "Uncoated");
                Assert.True(books.addColorBook(coated, Host.Entry(coated)));
                Assert.True(books.addColorBook(uncoated, Host.Entry(uncoated)));
                Assert.False(books.addColorBook(coated, new DataContainer_p("Other")));
            });

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                ColorBookList_p books = Catalogue<ColorBookList_p>("ColorBookList");
                // Lookup by name returns the same container kept under the id, and null for a name
                // not in the list.
                Assert.Same(books.ColorBooks[uncoated], books.getContainerByName("Uncoated"));
                Assert.Null(books.getContainerByName("Matt"));
                // Removing by name and deleting by id each return false the second time. After a
                // reload the list is empty, with no map rows and no dictionary rows left.
                Assert.True(books.removeColorBook("Coated"));
                Assert.False(books.removeColorBook("Coated"));
                Assert.True(books.deleteColorBook(uncoated));
                Assert.False(books.deleteColorBook(uncoated));
            });

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() => Assert.Empty(Catalogue<ColorBookList_p>("ColorBookList").ColorBooks));
            Assert.Empty(Host.Rows("SELECT * FROM clr_book_list_p_m__color_books"));
            Assert.Equal(new[] { "0" }, Host.Rows("SELECT COUNT(*) FROM data_dictionary_p_m_dictionary"));
        }

        [Fact]
        public void PressesAreAddedFoundAndDeletedWithTheirRows()
        {
            Host.Start();
            int press = 0;
            MainThread.Run(() =>
            {
                PressList_p presses = Catalogue<PressList_p>("PressList");
                press = Host.Entry("PressTemplate", "Press", "PressName", "Speedmaster");
                Assert.True(presses.addPress(press, Host.Entry(press)));
                Assert.False(presses.addPress(press, new DataContainer_p("Other")));
            });

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                PressList_p presses = Catalogue<PressList_p>("PressList");
                // The names and the id list come back as ArrayLists; getPressIDListFromDB is read
                // again after the delete and is empty.
                Assert.Equal(new ArrayList { "Speedmaster" }, presses.getNames());
                Assert.Equal(new ArrayList { press }, presses.getPressIDListFromDB());
                Assert.Equal("PressTemplate", presses.getByID(press).Name);
                Assert.Equal(new[] { press }, ((PressList_p)presses.clone(false, 0)).Presses.Keys);

                Assert.True(presses.deletePress(press));
                Assert.False(presses.deletePress(press));
                Assert.Empty(presses.getPressIDListFromDB());
            });
            Assert.Empty(Host.Rows("SELECT * FROM data_container_p WHERE m__tree_i_d = " + press));
            Assert.Equal(0, Holders(press));
            Assert.Empty(Host.Rows("SELECT * FROM data_dictionary_p_m_dictionary"));
        }

        [Fact]
        public void JobsAreAddedListedCopiedAndDeletedOnTheirThread()
        {
            Host.Start();
            int brochure = 0;
            int poster = 0;
            MainThread.Run(() =>
            {
                JobList_p jobs = Catalogue<JobList_p>("JobList");
                // The Brochure entry fills the customer and last measuring nodes; Poster leaves
                // them at their template values.
                brochure = Host.Entry("JobTemplate", "Job", "JobName", "Brochure", "CustomerName", "Print & Co", "LastMeasuring", new System.DateTime(2024, 3, 1, 10, 30, 0));
                poster = Host.Entry("JobTemplate", "Job", "JobName", "Poster");
                // JobID is set to the entry's own tree id, which is the fourth value of each job
                // in the head data below.
                Host.Set(Host.Entry(brochure), "JobID", brochure);
                Host.Set(Host.Entry(poster), "JobID", poster);
                Assert.True(jobs.addJob(brochure, Host.Entry(brochure)));
                Assert.True(jobs.addJob(poster, Host.Entry(poster)));
                Assert.False(jobs.addJob(poster, new DataContainer_p("Other")));
            });

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                JobList_p jobs = Catalogue<JobList_p>("JobList");
                Assert.Equal(new[] { "Brochure", "Poster" }, jobs.getJobNames());
                Assert.Same(jobs.Jobs[poster], jobs.getContainerByID(poster));
                Assert.Null(jobs.getContainerByID(99));
                // Head data is a flat list of four values per job: name, customer, last measuring
                // and id, in the order the jobs were added. Poster's unset customer reads "" and
                // its date reads 1 January 1753, the earliest value a SQL Server datetime column
                // holds.
                Assert.Equal(new ArrayList { "Brochure", "Print & Co", new System.DateTime(2024, 3, 1, 10, 30, 0), brochure, "Poster", "", new System.DateTime(1753, 1, 1), poster }, jobs.getListOfHeadData(null));
                Assert.Equal(new[] { brochure, poster }, ((JobList_p)jobs.clone(false, 0)).Jobs.Keys);

                // With Poster's id given back, getListOfHeadData drops it from the passed list in
                // place, leaving only Brochure.
                PersistentDataHandler.removeDataContainerID(poster);
                ArrayList ids = new ArrayList { brochure, poster };
                jobs.getListOfHeadData(ids);
                Assert.Equal(new ArrayList { brochure }, ids);
                // removeJob of an unknown id returns false.
                Assert.True(jobs.removeJob(brochure));
                Assert.False(jobs.removeJob(99));
            });

            // The first wait only gives the deletion thread time to start, and its result is not
            // checked. The second must see every deletion thread finish within 60 seconds before
            // the rows are read.
            SpinWait.SpinUntil(() => ObjectScopeProvider.DeletionThreadCount > 0, 2000);
            Assert.True(SpinWait.SpinUntil(() => ObjectScopeProvider.DeletionThreadCount == 0, 60000));
            // The removed job leaves no map, container, holder or unit value rows. Afterwards the
            // double list and scan measurement tables hold 8 and 4 rows.
            Assert.Empty(Host.Rows("SELECT * FROM job_list_p_m_jobs"));
            Assert.Empty(Host.Rows("SELECT * FROM data_container_p WHERE m__tree_i_d = " + brochure));
            Assert.Equal(0, Holders(brochure));
            Assert.Empty(Host.Rows("SELECT * FROM unit_values_p WHERE m__tree_i_d = " + brochure));
            Assert.Equal(new[] { "8" }, Host.Rows("SELECT COUNT(*) FROM double_list_p"));
            Assert.Equal(new[] { "4" }, Host.Rows("SELECT COUNT(*) FROM scan_measurement_list_p"));
        }
    }
}
