using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ICSharpCode.Core;
using ObdeDor;
using PersistentData;
using TestSupport;

namespace ObdeDor.Tests
{
    /// <summary>
    /// Starts what the business logic works with, as a host does: the SQL Server stand-in with
    /// ExpressoDB made by the shipped script and the data tree initialised on the UI thread "main",
    /// the web service stand-in on a fresh data folder, and the server settings.
    /// </summary>
    internal static class Host
    {
        public const string Url = "http://127.0.0.1:18080/ExPressoWebService/wsExpressoDB.asmx";

        private static string WebService
        {
            get { return Path.Combine(SqlStandIn.Folder, "..", "ExPressoWebService"); }
        }

        /// <summary>
        /// Starts both stand-ins and the persistent data; the server object is made anew from the
        /// settings (URL and workstation ID, either may be empty), which runs its first sync.
        /// </summary>
        public static void Start(string url, string workstation)
        {
            SqlStandIn.Start("database|ExpressoDB|ONLINE|MULTI_USER|PersistentData/Database/ExpressoDB.sql");
            ObjectScopeProvider.ConnectionID = "LocalConnection";
            PersistentDataHandler.DataContainerIDList = null;
            Main(() => new PersistentDataHandler().initialize(true));

            string data = Path.Combine(Path.GetTempPath(), "webservice-standin-tests");
            Script("stop.sh");
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
            Environment.SetEnvironmentVariable("EXPRESSO_WEBSERVICE_DATA", data);
            Script("start.sh");
            Settings(url, workstation);
        }

        /// <summary>Stores the server settings and makes the server object anew from them.</summary>
        public static void Settings(string url, string workstation)
        {
            PropertyService.Load();
            PropertyService.Set("ExPressoServer-WebServiceUrl", url);
            PropertyService.Set("ExPressoServer-WorkStationID", workstation);
            PropertyService.Save();
            FieldInfo instance = typeof(LORMETROServer).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
            LORMETROServer server = (LORMETROServer)instance.GetValue(null);
            if (server != null)
            {
                ((LORMETROSynchronizer)typeof(LORMETROServer).GetField("m_sync", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).DetachFromMessages();
                instance.SetValue(null, null);
            }
            Main(() => LORMETROServer.Instance.ToString());
        }

        /// <summary>Runs code on the UI thread "main", as the host does.</summary>
        public static void Main(Action action)
        {
            MainThread.Run(action);
        }

        private static void Script(string name)
        {
            using (Process script = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(WebService, name) + "\"") { UseShellExecute = false }))
            {
                script.WaitForExit();
            }
        }
    }
}
