// Stand-in for System.ServiceProcess.ServiceController (the Windows service manager), which Mono
// does not implement. It knows the SQL Server services MSSQL$<instance>, served here by the SQL
// Server stand-in (stubs/SqlServer): Running while the instance answers the SQL Server Browser
// (SSRP, UDP 127.0.0.1:1434), Stopped otherwise; Start runs the stand-in's start command, found
// through the SQLSERVER_STANDIN setting that the start command exports. Without that setting, and
// with no instance answering, the service counts as not installed: Status throws, as on Windows.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    /// <summary>Thrown by WaitForStatus when the service does not reach the status in time.</summary>
    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController : IDisposable
    {
        private const string SqlServerPrefix = "MSSQL$";
        private readonly string m_instance;

        public ServiceController(string name)
        {
            if (!name.StartsWith(SqlServerPrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Service " + name + " was not found on computer '.'.", new Win32Exception(1060));
            }
            m_instance = name.Substring(SqlServerPrefix.Length);
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (Answers())
                {
                    return ServiceControllerStatus.Running;
                }
                if (StartScript() == null)
                {
                    throw new InvalidOperationException("Service " + SqlServerPrefix + m_instance + " was not found on computer '.'.", new Win32Exception(1060));
                }
                return ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            string script = StartScript();
            if (script == null)
            {
                throw new InvalidOperationException("Cannot start service " + SqlServerPrefix + m_instance + " on computer '.'.", new Win32Exception(2));
            }
            using (Process start = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\"") { UseShellExecute = false }))
            {
                start.WaitForExit();
                if (start.ExitCode != 0)
                {
                    throw new InvalidOperationException("Cannot start service " + SqlServerPrefix + m_instance + " on computer '.'.", new Win32Exception(1053));
                }
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>The stand-in's start command, null when SQLSERVER_STANDIN names none.</summary>
        private static string StartScript()
        {
            string standIn = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN");
            string script = standIn == null ? null : Path.Combine(standIn, "start.sh");
            return script != null && File.Exists(script) ? script : null;
        }

        /// <summary>Whether the SQL Server Browser answers for the instance within half a second.</summary>
        private bool Answers()
        {
            using (UdpClient browser = new UdpClient())
            {
                browser.Client.ReceiveTimeout = 500;
                byte[] name = Encoding.ASCII.GetBytes(m_instance);
                byte[] request = new byte[name.Length + 2];
                request[0] = 0x04;
                Array.Copy(name, 0, request, 1, name.Length);
                try
                {
                    browser.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, 1434));
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    return browser.Receive(ref from).Length > 3;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}
