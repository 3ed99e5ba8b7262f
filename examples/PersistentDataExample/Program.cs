using System;
using System.Threading;
using PersistentData;

namespace PersistentDataExample
{
    /// <summary>
    /// Starts the persistent data as the application does (its data tree in ExpressoDB), stores a
    /// job with its id, name and zone densities under a new tree id, copies the job into another
    /// tree, looks a value up by name and prints both jobs.
    /// </summary>
    static class Program
    {
        static DataContainer_p Add(DataContainer_p parent, string name, object value)
        {
            DataContainer_p node = new DataContainer_p(name);
            node.PersistentData = value == null ? null : new PersistentDataHolder_p(value);
            node.Parent = parent;
            parent.addChild(node);
            return node;
        }

        static void Main()
        {
            // The application names its UI thread "main"; other threads get database scopes of their own.
            Thread.CurrentThread.Name = "main";
            new PersistentDataHandler().initialize(true);
            DataContainer_p root = PersistentDataHandler.PersistentDataRoot;

            int id = PersistentDataHandler.getNewDataContainerID();
            PersistentDataHandler.saveDataContainerID(id, "Job");
            int copyId = PersistentDataHandler.getNewDataContainerID();
            PersistentDataHandler.saveDataContainerID(copyId, "Job");
            ObjectScopeProvider.BeginTransaction();
            DataContainer_p job = Add(root, "Job " + id, null);
            job.TreeID = id;
            Add(job, "JobID", id);
            Add(job, "JobName", "Brochure");
            Add(job, "ZoneDensities", new DoubleList_p(new[] { 1.42, 1.45, 1.39 }));

            DataContainer_p copy = (DataContainer_p)job.clone(true, copyId);
            copy.Name = "Job " + copyId;
            copy.Parent = root;
            root.addChild(copy);
            ObjectScopeProvider.CommitTransaction();

            DoubleList_p densities = (DoubleList_p)PersistentDataHandler.getDataNodeByName("ZoneDensities", copy).PersistentData.PersistentValue;
            Console.WriteLine("Stored in {0}", ObjectScopeProvider.ConnectionString);
            Console.WriteLine("Zone densities of the copy (tree {0}): {1}, mean {2:f3}", densities.TreeID, densities, densities.mean());
            Console.WriteLine();
            Console.Write(job);
            Console.Write(copy);
        }
    }
}
