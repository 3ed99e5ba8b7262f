using System;
using System.Threading;
using ICSharpCode.Core;
using ObdeDor;
using PersistentData;
using PersistentDataAccess;

namespace ObdeDorExample
{
    /// <summary>
    /// Sets the address of the database web service and this workstation's ID (the settings the
    /// application keeps), starts the persistent data as the application does, creates an ink and
    /// a colour bar on the service through the business logic and lists what the service holds.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            Thread.CurrentThread.Name = "main";
            PropertyService.Load();
            PropertyService.Set("ExPressoServer-WebServiceUrl", args.Length > 0 ? args[0] : "http://127.0.0.1:18080/ExPressoWebService/wsExpressoDB.asmx");
            PropertyService.Set("ExPressoServer-WorkStationID", args.Length > 1 ? args[1] : "Example");
            PropertyService.Save();
            new PersistentDataHandler().initialize(true);
            Console.WriteLine("Web service {0}, workstation {1}", LORMETROServer.Instance.WebServiceUrl, LORMETROServer.Instance.WorkStationID);

            Ink ink = new Ink();
            ink.Guid = Guid.NewGuid().ToString();
            ink.WorkstationID = "";
            ink.Name = "Cyan";
            ink.Identifier = "C";
            ink.Created = ink.Modified = DateTime.Now;
            ink.RemissionValues = new DoubleList_p(new[] { 0.9, 0.6, 0.2, 0.88, 0.58, 0.19 });
            InkBL.CreateInk(ink);

            ColorBar colorBar = new ColorBar();
            colorBar.Guid = Guid.NewGuid().ToString();
            colorBar.WorkstationID = "";
            colorBar.Name = "Strip " + DateTime.Now.ToString("HHmmss");
            colorBar.NumberOfColors = 4;
            colorBar.Patches = new StringList_p(new[] { "SD,C", "SD,M", "SD,Y", "SD,K" });
            colorBar.PatchWidth = 5;
            colorBar.ZoneWidth = 32.5;
            ColorBarBL.CreateColorBar(colorBar);

            Console.WriteLine("Inks on the service:");
            foreach (Ink stored in InkBL.GetInkList())
            {
                Console.WriteLine("  {0} ({1}) of {2}, density remission {3}", stored.Name, stored.Identifier, stored.WorkstationID, stored.DensityRemissionValues);
            }
            Console.WriteLine("Colour bars on the service:");
            foreach (ColorBar stored in ColorBarBL.GetColorBarListByName())
            {
                Console.WriteLine("  {0} of {1}: {2} colours, patches {3}", stored.Name, stored.WorkstationID, stored.NumberOfColors, stored.Patches);
            }
        }
    }
}
