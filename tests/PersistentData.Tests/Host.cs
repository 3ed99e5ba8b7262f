using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TestSupport;

namespace PersistentData.Tests
{
    /// <summary>
    /// Starts the persistent data as a host does, on the SQL Server stand-in: the databases made by
    /// the shipped script, the provider on a connection id of the shipped configuration, and the
    /// data tree initialised from the plug-in tree on the UI thread "main".
    /// </summary>
    internal static class Host
    {
        public const string Script = "PersistentData/Database/ExpressoDB.sql";

        /// <summary>A fresh stand-in with these databases, the provider back on LocalConnection.</summary>
        public static void StartServer(params string[] databases)
        {
            SqlStandIn.Start(databases.Select(d => "database|" + d + "|ONLINE|MULTI_USER|" + Script).ToArray());
            Reconnect("LocalConnection");
        }

        /// <summary>ExpressoDB and ExpressoDemoDB, and the tree of a first start in ExpressoDB.</summary>
        public static void Start()
        {
            StartServer("ExpressoDB", "ExpressoDemoDB");
            Initialize();
        }

        public static void Initialize()
        {
            MainThread.Run(() => new PersistentDataHandler().initialize(true));
        }

        /// <summary>As a new start of the host: the provider, its scopes and the cached id registry are dropped.</summary>
        public static void Reconnect(string connectionID)
        {
            ObjectScopeProvider.ConnectionID = connectionID;
            PersistentDataHandler.DataContainerIDList = null;
        }

        public static List<string> Rows(string sql, string database = "ExpressoDB")
        {
            return SqlStandIn.Query(database, sql);
        }

        /// <summary>The host program of the tests, tests/PersistentDataHost, built beside them.</summary>
        public static string Program
        {
            get { return Path.GetFullPath(Path.Combine(SqlStandIn.Folder, "..", "..", "tests", "PersistentDataHost", "bin", "Debug", "net48", "PersistentDataHost.exe")); }
        }

        /// <summary>Runs the host program with the stand-in's environment; what it writes, with its errors when it fails.</summary>
        public static string Run(params string[] arguments)
        {
            return Run(Program, arguments);
        }

        /// <summary>As Run, for the host program at the given path.</summary>
        public static string Run(string program, string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + program + "\" " + string.Join(" ", arguments.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0 ? output : output + error.Result;
            }
        }

        private static readonly Dictionary<int, DataContainer_p> s_entries = new Dictionary<int, DataContainer_p>();

        /// <summary>
        /// A new catalogue entry made as the host makes one: a copy of the template under a new
        /// registered tree id, with the named values set. Gives the tree id; Entry(id) the entry.
        /// </summary>
        public static int Entry(string template, string kind, params object[] values)
        {
            int id = PersistentDataHandler.getNewDataContainerID();
            PersistentDataHandler.saveDataContainerID(id, kind);
            DataContainer_p entry = (DataContainer_p)Node(template).clone(true, id);
            for (int i = 0; i < values.Length; i += 2)
            {
                Set(entry, (string)values[i], values[i + 1]);
            }
            s_entries[id] = entry;
            return id;
        }

        public static DataContainer_p Entry(int id)
        {
            return s_entries[id];
        }

        public static void Set(DataContainer_p entry, string name, object value)
        {
            PersistentDataHandler.getDataNodeByName(name, entry).PersistentData.PersistentValue = value;
        }

        public static DataContainer_p Node(string name)
        {
            return PersistentDataHandler.getDataNodeByName(name);
        }

        /// <summary>A new container under the parent, holding the value (in a holder when it is a common type).</summary>
        public static DataContainer_p Add(DataContainer_p parent, string name, object value)
        {
            DataContainer_p node = new DataContainer_p(name);
            PersistentDataHolder_p holder = new PersistentDataHolder_p(value);
            node.PersistentData = holder.DataIsCommonType ? holder : value as IPersistable_p;
            node.Parent = parent;
            parent.addChild(node);
            return node;
        }
    }
}
