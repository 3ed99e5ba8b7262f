using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using PersistentData;

namespace PersistentDataExample
{
    /// <summary>
    /// Starts the persistent data as the application does (its data tree in ExpressoDB), adds a
    /// job and an ink to their catalogues, each a copy of its template under a new tree id, prints
    /// the job header list and the inks, and shows the stored tree in its tree view. OK or the
    /// window's close box ends it.
    /// </summary>
    static class Program
    {
        /// <summary>A copy of the template under a new tree id, with the named values set.</summary>
        static DataContainer_p Entry(string template, string kind, out int id, params object[] values)
        {
            id = PersistentDataHandler.getNewDataContainerID();
            PersistentDataHandler.saveDataContainerID(id, kind);
            DataContainer_p entry = (DataContainer_p)PersistentDataHandler.getDataNodeByName(template).clone(true, id);
            for (int i = 0; i < values.Length; i += 2)
            {
                PersistentDataHandler.getDataNodeByName((string)values[i], entry).PersistentData.PersistentValue = values[i + 1];
            }
            return entry;
        }

        [STAThread]
        static void Main()
        {
            // The application names its UI thread "main"; other threads get database scopes of their own.
            Thread.CurrentThread.Name = "main";
            new PersistentDataHandler().initialize(true);

            JobList_p jobs = (JobList_p)PersistentDataHandler.getDataNodeByName("JobList").PersistentData;
            int jobID;
            DataContainer_p job = Entry("JobTemplate", "Job", out jobID, "JobName", "Brochure", "CustomerName", "Print & Co", "LastMeasuring", DateTime.Now);
            PersistentDataHandler.getDataNodeByName("JobID", job).PersistentData.PersistentValue = jobID;
            jobs.addJob(jobID, job);

            InkList_p inks = (InkList_p)PersistentDataHandler.getDataNodeByName("InkList").PersistentData;
            int inkID;
            DataContainer_p ink = Entry("InkTemplate", "Ink", out inkID, "InkName", "Cyan", "InkGuid", Guid.NewGuid().ToString(), "InkIdentifier", "C");
            inks.addInk(inkID, ink);

            Console.WriteLine("Stored in {0}", ObjectScopeProvider.ConnectionString);
            Console.WriteLine("Jobs (id, name, customer, last measuring):");
            ArrayList head = jobs.getListOfHeadData(null);
            for (int i = 0; i < head.Count; i += 4)
            {
                Console.WriteLine("  {0,4}  {1,-12} {2,-12} {3:yyyy-MM-dd HH:mm}", head[i + 3], head[i], head[i + 1], head[i + 2]);
            }
            Console.WriteLine("Inks: {0}", string.Join(", ", inks.getNames()));

            PersistentTreeView view = new PersistentTreeView(PersistentDataHandler.PersistentDataRoot);
            Form form = new Form();
            form.Text = "PersistentData: the stored tree";
            form.ClientSize = view.Size;
            form.Controls.Add(view);
            Application.Run(form);
        }
    }
}
