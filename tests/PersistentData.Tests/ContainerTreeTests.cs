/*
 * Tests the container tree in memory, with no database: lookup by name, deep and shallow cloning
 * into another tree id, the text dump of a subtree, and new tree ids taken from the UsedIDs
 * dictionary. The constructor gives each test a fresh Root as the handler's static root and clears
 * the cached id registry, so nothing from another test's tree carries over. Lookups and id
 * allocation run inside MainThread.Run, as the class summary describes.
 */
using System;
using System.Collections.Generic;
using PersistentData;
using TestSupport;
using Xunit;

namespace PersistentData.Tests
{
    /// <summary>
    /// The container tree in memory, on the UI thread, which the host names "main".
    /// </summary>
    public class ContainerTreeTests
    {
        private readonly DataContainer_p m_root = new DataContainer_p("Root");

        /// <summary>
        /// xUnit creates a new instance for each test, so the static root is replaced every time.
        /// Nulling DataContainerIDList drops any id registry cached from an earlier tree.
        /// </summary>
        public ContainerTreeTests()
        {
            PersistentDataHandler.PersistentDataRoot = m_root;
            PersistentDataHandler.DataContainerIDList = null;
        }

        /// <summary>
        /// A null value leaves PersistentData null, as for grouping nodes such as Jobs; any other
        /// value is wrapped in a PersistentDataHolder_p. Both Parent and addChild are set because
        /// the tree keeps the link in both directions.
        /// </summary>
        private static DataContainer_p Node(DataContainer_p parent, string name, object value)
        {
            DataContainer_p node = new DataContainer_p(name);
            node.PersistentData = value == null ? null : new PersistentDataHolder_p(value);
            node.Parent = parent;
            parent.addChild(node);
            return node;
        }

        [Fact]
        public void NodesAreFoundByNameDepthFirst()
        {
            MainThread.Run(() =>
            {
                DataContainer_p jobs = Node(m_root, "Jobs", null);
                DataContainer_p job = Node(jobs, "Job", null);
                DataContainer_p deepName = Node(job, "JobName", "deep");
                DataContainer_p inks = Node(m_root, "Inks", null);
                Node(inks, "JobName", "later");

                // The search is depth-first from Root, so Jobs/Job/JobName is reached before
                // Inks/JobName even though both share the name.
                Assert.Same(deepName, PersistentDataHandler.getDataNodeByName("JobName"));
                // A start node does not confine the search to its subtree: from inks the root
                // itself is still found.
                Assert.Same(m_root, PersistentDataHandler.getDataNodeByName("Root", inks));
                // From inks, the JobName under Inks comes first, so its value "later" is returned.
                Assert.Equal("later", PersistentDataHandler.getDataNodeByName("JobName", inks).PersistentData.PersistentValue);
                Assert.Null(PersistentDataHandler.getDataNodeByName("Nothing"));
                // containsNamedItem looks only at direct children: Job has JobName as a child,
                // while Jobs has it only as a grandchild.
                Assert.True(job.containsNamedItem("JobName"));
                Assert.False(jobs.containsNamedItem("JobName"));
            });
        }

        [Fact]
        public void SubtreeIsCopiedIntoAnotherTree()
        {
            DataContainer_p job = Node(m_root, "Job", null);
            Node(job, "JobID", 5);
            Node(job, "Zones", new DoubleList_p(new[] { 1.0, 2.0 }));

            // Deep clone into tree id 42.
            DataContainer_p copy = (DataContainer_p)job.clone(true, 42);

            // The copy is detached, with no parent, so it can be placed in another tree.
            Assert.Null(copy.Parent);
            Assert.Equal(42, copy.TreeID);
            Assert.Equal(new[] { "JobID", "Zones" }, new[] { copy.Children[0].Name, copy.Children[1].Name });
            Assert.All(copy.Children, c => Assert.Same(copy, c.Parent));
            Assert.All(copy.Children, c => Assert.Equal(42, c.TreeID));
            // The new tree id also reaches the value held inside a child.
            DoubleList_p zones = (DoubleList_p)copy.Children[1].PersistentData.PersistentValue;
            Assert.Equal(42, zones.TreeID);
            // Adding 3 to the cloned list leaves the original at two items, so the list was
            // copied, not shared.
            zones.add(3);
            Assert.Equal(2, ((DoubleList_p)job.Children[1].PersistentData.PersistentValue).List.Count);
            // clone(false, ...) copies the node alone, without its children.
            Assert.Empty(((DataContainer_p)job.clone(false, 42)).Children);
        }

        [Fact]
        public void TreeIsDumpedAsText()
        {
            DataContainer_p job = Node(m_root, "Job", null);
            Node(job, "JobID", 5);

            string nl = Environment.NewLine;
            // Each node, then each descendant, prints Name, Parent and Value lines followed by a
            // blank line. A null PersistentData prints "null", and a holder prints its type name
            // rather than the value 5.
            Assert.Equal("Name   : Job" + nl + "Parent : Root" + nl + "Value  : null" + nl + nl +
                         "Name   : JobID" + nl + "Parent : Job" + nl + "Value  : PersistentData.PersistentDataHolder_p" + nl + nl, job.ToString());
        }

        [Fact]
        public void NewTreeIdsFollowTheHighestInUse()
        {
            MainThread.Run(() =>
            {
                DataDictionary_p usedIds = new DataDictionary_p();
                Node(m_root, "UsedIDs", usedIds);

                // With an empty UsedIDs dictionary the first id is 1.
                Assert.Equal(1, PersistentDataHandler.getNewDataContainerID());
                usedIds.Dictionary.Add(3, "Job");
                usedIds.Dictionary.Add(7, "Ink");
                // With ids 3 and 7 in use the next id is 8, the highest plus one; the gap at 4 is
                // not refilled.
                Assert.Equal(8, PersistentDataHandler.getNewDataContainerID());
                Assert.Equal("Ink", PersistentDataHandler.ObjectIsTypeOf(7));
                // An id that is not registered gives an empty string.
                Assert.Equal("", PersistentDataHandler.ObjectIsTypeOf(4));

                // Removing 3 from a shallow clone leaves the original's keys 3 and 7, so even
                // clone(false) copies the dictionary.
                DataDictionary_p copy = (DataDictionary_p)usedIds.clone(false, 9);
                copy.Dictionary.Remove(3);
                Assert.Equal(new[] { 3, 7 }, usedIds.Dictionary.Keys);
            });
        }
    }
}
