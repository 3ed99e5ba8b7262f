/*
 * Keeps one shared client for a remote target-set web service, together with this workstation's
 * ID. Both the ID and the service URL are stored in the property service under fixed keys. The
 * first read of Instance builds the object and runs InitServer, which loads those settings and
 * then starts synchronization. Setting the URL or the ID writes it back to the store at once.
 */
using ObdeDor.TKExPressoServer;
using ICSharpCode.Core;
using System.Net;

namespace ObdeDor
{
    public class LORMETROServer
    {
        /// <summary>
        /// Used only when the property store holds no saved URL; see InitServer.
        /// </summary>
        private string DEFAULT_WEB_SERVICE_URL = "http://203.0.113.20/ExPressoWebService/wsExpressoDB.asmx";
        wsExpressoDB m_webService = null;

        string m_workStationID = "";
        
        private static LORMETROServer m_Instance = null;
        
        private LORMETROSynchronizer m_sync = null;

        public static LORMETROServer Instance
        {
            get 
            {
                // The field is assigned before InitServer runs, so a read of Instance made during
                // initialization gets this object instead of building a second one.
                if (m_Instance == null )
                {
                    m_Instance = new LORMETROServer();
                    m_Instance.InitServer();
                }
                return m_Instance;
            }
        }

        public wsExpressoDB LORMETROWebService
        {
            get {
                if (m_webService == null )
                {
                    m_webService = new wsExpressoDB();
                }
                return m_webService; 
            }
        }

        public string WebServiceUrl
        {
            get { 
                return LORMETROWebService.Url; 
            }
            set {
                // Assigning the current URL again skips the reload and save entirely.
                if (LORMETROWebService.Url != value )
                {
                    PropertyService.Load();
                    LORMETROWebService.Url = value;
                    PropertyService.Set("ExPressoServer-WebServiceUrl", LORMETROWebService.Url);
                    PropertyService.Save();
                }
            }
        }

        public string WorkStationID
        {
            get {
                // An empty ID triggers a full InitServer, which reloads the settings and runs
                // synchronization again. If the store also holds no ID, the value stays empty and
                // every later read repeats this.
                if (m_workStationID == "" )
                {
                    InitServer();
                }
                return m_workStationID; 
            }

            set {
                if (m_workStationID != value )
                {
                    PropertyService.Load();
                    m_workStationID = value;
                    PropertyService.Set("ExPressoServer-WorkStationID", m_workStationID);
                    PropertyService.Save();
                }
            }
        }

        public LORMETROServer()
        {
            
                   
        }

        public void InitServer()
        {

            PropertyService.Load();
            
            m_workStationID = PropertyService.Get("ExPressoServer-WorkStationID", "");
                                        
            this.LORMETROWebService.Url = PropertyService.Get("ExPressoServer-WebServiceUrl", DEFAULT_WEB_SERVICE_URL);
            SynchronizeWithServer();
            
        }

        public void SynchronizeWithServer()
        {

            // The synchronizer is created only once, so AttachToMessages runs on the first call
            // only.
            if (m_sync == null)
            {
                m_sync = new LORMETROSynchronizer();
                m_sync.AttachToMessages();
            }

            // Sync starts only when both an ID and a URL are set. Otherwise, or when StartSync
            // throws a WebException, sync is turned off; any other exception propagates to the
            // caller.
            if (m_workStationID != "" && LORMETROWebService.Url != "" )
            {
                try
                {
                    m_sync.StartSync();
                }
                catch (WebException)
                {
                    m_sync.SyncEnabled = false;
                }
            }
            else
            {
                m_sync.SyncEnabled = false;
            }
            
        }

    }
}
