using System;
using System.Threading;
using PersistentData;

namespace PersistentDataHost
{
    /// <summary>
    /// Runs one job of the persistent data as the host program would, on its UI thread "main":
    ///   UpdateSchema connection-string   brings the database up to the mapping, or makes it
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
                Console.Error.WriteLine("usage: PersistentDataHost.exe UpdateSchema connection-string");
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
