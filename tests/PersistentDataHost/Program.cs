using System;
using System.Threading;
using PersistentData;
using TestSupport;

namespace PersistentDataHost
{
    /// <summary>
    /// Runs one job of the persistent data as the host program would, on its UI thread "main",
    /// and writes its result and the messages it shows (answered with OK) to standard output:
    ///   UpdateSchema connection-string   brings the database up to the mapping, or makes it
    ///   MinimizeDBSize database          backs the database up and shrinks it (on LocalConnection)
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            Thread.CurrentThread.Name = "main";
            try
            {
                if (args.Length == 2 && args[0] == "UpdateSchema")
                {
                    using (DBConnection connection = new DBConnection(args[1]))
                    {
                        connection.UpdateSchema();
                    }
                    return 0;
                }
                if (args.Length == 2 && args[0] == "MinimizeDBSize")
                {
                    ObjectScopeProvider.ObjectScope();
                    bool result = false;
                    foreach (string message in Dialogs.Run(() => result = ObjectScopeProvider.minimizeDBSize(args[1])))
                    {
                        Console.WriteLine(message);
                    }
                    Console.WriteLine(result);
                    return 0;
                }
                Console.Error.WriteLine("usage: PersistentDataHost.exe UpdateSchema connection-string | MinimizeDBSize database");
                return 2;
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
                return 1;
            }
        }
    }
}
