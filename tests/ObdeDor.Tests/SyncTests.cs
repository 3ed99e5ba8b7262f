/*
 * Checks how local inks, colour bars, presses and target sets reach the web service. Each test
 * starts the program through Host with a service address and a workstation, then runs its steps on
 * the main thread with Host.Main. It reads the service back through the InkBL, ColorBarBL, PressBL
 * and TargetSetBL calls. In the first test a settings change triggers the sync, the second drives
 * a LORMETROSynchronizer by hand, and in the third messages trigger it. The Ink and Bar helpers
 * stamp a workstation on each record, so the results show which workstation's records were
 * uploaded.
 */
using System;
using System.Linq;
using Base.Services.MessagingService;
using ICSharpCode.Core;
using ObdeDor;
using PersistentData;
using PersistentDataAccess;
using Xunit;

namespace ObdeDor.Tests
{
    /// <summary>
    /// The mirror of the local inks, presses, colour bars and target sets on the web service,
    /// against the web service and SQL Server stand-ins.
    /// </summary>
    public class SyncTests
    {
        /// <summary>
        /// Builds an ink through RecordTests.NewInk and stores the protection flag as the text
        /// "true" or "false".
        /// </summary>
        private static Ink Ink(string name, string identifier, string workstation, bool isProtected = false)
        {
            Ink ink = RecordTests.NewInk(name, identifier, workstation);
            ink["InkProtected"] = isProtected ? "true" : "false";
            return ink;
        }

        /// <summary>
        /// A colour bar with one patch entry, a workstation and a modified date; the second test
        /// moves this date forward when it edits a bar.
        /// </summary>
        private static ColorBar Bar(string name, string workstation, DateTime modified)
        {
            ColorBar bar = new ColorBar();
            bar.WorkstationID = workstation;
            bar.Modified = modified;
            bar.Patches = new StringList_p(new[] { "SD,K" });
            bar.Name = name;
            return bar;
        }

        /// <summary>
        /// Lists names on the service in a fixed order: all inks as listed with the "Name"
        /// argument, then colour bars, then target sets. The expected arrays in the tests rely on
        /// this order.
        /// </summary>
        private static string[] OnService()
        {
            return InkBL.GetInkListAll("", "Name").Select(i => i.Name)
                .Concat(ColorBarBL.GetColorBarListByName().Select(b => b.Name))
                .Concat(TargetSetBL.GetTargetSetListByName().Select(s => s.Name)).ToArray();
        }

        /// <summary>
        /// Nothing is uploaded while the workstation is empty, even with an address. Once the
        /// settings carry both, the local Cyan ink appears on the service as this workstation's
        /// ink. Locally it is stamped WS1 with the same Guid as the service copy, and the server
        /// object and PropertyService hold the new address and workstation.
        /// </summary>
        [Fact]
        public void TheFirstSyncNeedsTheAddressAndTheWorkstation()
        {
            Host.Start(Host.Url, "");
            Host.Main(() => InkHandler.saveInk(Ink("Cyan", "C", ""), "Cyan"));

            Host.Settings(Host.Url, "");
            Host.Main(() => Assert.Empty(InkBL.GetInkListAll("", "")));

            Host.Settings(Host.Url, "WS1");
            Host.Main(() =>
            {
                Assert.Equal(new[] { "Cyan" }, InkBL.GetInkListFromThisWorkstation().Select(i => i.Name));
                Ink local = InkHandler.getInkList().Single();
                Assert.Equal("WS1", local.WorkstationID);
                Assert.Equal(InkBL.GetInkList().Single().Guid, local.Guid);
                Assert.Equal(Host.Url, LORMETROServer.Instance.WebServiceUrl);
            });
            Assert.Equal("WS1", PropertyService.Get("ExPressoServer-WorkStationID", ""));
        }

        [Fact]
        public void EachKindIsUploadedByItsRulesAndWhatIsGoneLocallyIsDeleted()
        {
            // The server object's own sync stays off: it starts without a workstation.
            Host.Start(Host.Url, "");
            Host.Main(() =>
            {
                // Set straight on the server instance, so the synchronizer made below works as
                // WS1.
                LORMETROServer.Instance.WorkStationID = "WS1";
                // Of these four inks, only Cyan of this workstation and the protected Black with
                // no workstation reach the service. Spot of WS2 and the protected Varnish of WS1
                // stay local.
                InkHandler.saveInk(Ink("Cyan", "C", "WS1"), "Cyan");
                InkHandler.saveInk(Ink("Spot", "S", "WS2"), "Spot");
                InkHandler.saveInk(Ink("Black", "Zalterix.BLK", "", true), "Black");
                InkHandler.saveInk(Ink("Varnish", "Other.VAR", "WS1", true), "Varnish");
                // Strip 1 of WS1 is uploaded; Strip 2 of WS2 is not.
                ColorBarHandler.saveColorBar(Bar("Strip 1", "WS1", new DateTime(2024, 2, 1)), "Strip 1");
                ColorBarHandler.saveColorBar(Bar("Strip 2", "WS2", new DateTime(2024, 2, 1)), "Strip 2");
                Press press = new Press();
                PressHandler.savePress(press, "Speedmaster");

                Targets_p coated = new Targets_p();
                coated.TargetSetName = "Coated";
                coated.TargetSetIdentifier = "Own.Coated";
                TargetsHandler.TargetSetList.addTargetSet(coated);
                // The target points at Cyan by its local list id. After the upload the service's
                // target carries Cyan's identifier "C" instead, as checked below.
                int cyan = ((InkList_p)PersistentDataHandler.getDataNodeByName("InkList").PersistentData).getIDOfName("Cyan");
                int target = coated.getNewID();
                // The target's container is a clone of the TargetTemplate node under the new
                // target id. Its TargetInkID node is set to the ink's id before the target is
                // added.
                DataContainer_p container = (DataContainer_p)PersistentDataHandler.getDataNodeByName("TargetTemplate").clone(true, target);
                PersistentDataHandler.getDataNodeByName("TargetInkID", container).PersistentData.PersistentValue = cyan;
                coated.addTarget(target, cyan, container);

                // These records are made straight on the service as WS1's, with old dates and no
                // local copy. Neither is in the expected list after the sync, so the sync deletes
                // them there.
                Ink gone = Ink("Gone", "G", "WS1");
                gone.Modified = new DateTime(2020, 1, 1);
                InkBL.CreateInk(gone);
                ColorBarBL.CreateColorBar(Bar("Strip gone", "WS1", new DateTime(2020, 1, 1)));

                LORMETROSynchronizer sync = new LORMETROSynchronizer();
                Assert.True(sync.StartSync());
                // Black comes before Cyan. Spot, Varnish, Strip 2 and both service-only records
                // are missing.
                Assert.Equal(new[] { "Black", "Cyan", "Strip 1", "Coated" }, OnService());
                Assert.Equal(new[] { "Speedmaster" }, PressBL.GetPressListFromThisWorkstation().Select(p => p.Name));
                Assert.Equal("C", TargetSetBL.GetTargetSetList().Single().TargetList.Single()["TargetInkIdentifier"]);

                // The newest dates of both sides still agree, but an ink of this workstation that
                // is not held locally goes at the next sync.
                Ink late = Ink("Late", "L", "WS1");
                // The 2021 date is older than the 2024 local records, so the newest date on each
                // side stays the same.
                late.Modified = new DateTime(2021, 1, 1);
                InkBL.CreateInk(late);
                Assert.True(sync.StartSync());
                Assert.DoesNotContain("Late", OnService());

                // A colour bar edited after its upload is uploaded again.
                ColorBar strip = ColorBarHandler.getColorBarList().Single(b => b.Name == "Strip 1");
                // Both the width and a later date are changed; after the sync the service copy has
                // width 6.
                strip.PatchWidth = 6;
                strip.Modified = new DateTime(2024, 3, 1);
                ColorBarHandler.saveColorBar(strip, "Strip 1");
                Assert.True(sync.StartSync());
                Assert.Equal(6, ColorBarBL.GetColorBarListByName().Single(b => b.Name == "Strip 1").PatchWidth);

                // A newer local copy of another workstation's target set is not uploaded over it.
                Targets_p foreign = new Targets_p();
                foreign.TargetSetName = "Foreign";
                foreign.TargetSetIdentifier = "Own.Foreign";
                foreign.TargetSetGuid = Guid.NewGuid().ToString();
                foreign.TargetSetWorkstationID = "WS2";
                // Dated a day ahead, so the local copy is the newer one.
                foreign.TargetSetModified = DateTime.Now.AddDays(1);
                TargetsHandler.TargetSetList.addTargetSet(foreign);
                // The service copy is created while the server works as WS2, so on the service the
                // set belongs to another workstation. WS1 is restored before the sync.
                LORMETROServer.Instance.WorkStationID = "WS2";
                Assert.True(TargetSetBL.CreateTargetSet(new TargetSet(foreign)));
                LORMETROServer.Instance.WorkStationID = "WS1";
                // The rename is committed locally in its own transaction; after the sync the
                // service still has the old name.
                ObjectScopeProvider.BeginTransaction();
                foreign.TargetSetName = "Foreign edited";
                ObjectScopeProvider.CommitTransaction();
                Assert.True(sync.StartSync());
                Assert.Equal(new[] { "Foreign" }, TargetSetBL.GetTargetSetListFromOtherWorkstations().Select(s => s.Name));
            });
        }

        /// <summary>
        /// While attached, an ink-created or colour-bar-added message runs a sync that uploads what
        /// was just saved. After DetachFromMessages, the same messages and a press-added one upload
        /// nothing: Magenta, Strip 2 and the press stay off the service.
        /// </summary>
        [Fact]
        public void MessagesStartTheSyncUntilItIsDetached()
        {
            Host.Start(Host.Url, "");
            Host.Main(() =>
            {
                LORMETROServer.Instance.WorkStationID = "WS1";
                LORMETROSynchronizer sync = new LORMETROSynchronizer();
                sync.AttachToMessages();
                InkHandler.saveInk(Ink("Cyan", "C", "WS1"), "Cyan");
                MessagingManager.SendMessage("/Inks/InkCreated", null);
                ColorBarHandler.saveColorBar(Bar("Strip 1", "WS1", new DateTime(2024, 2, 1)), "Strip 1");
                MessagingManager.SendMessage("/ColorBar/Added", null);
                Assert.Equal(new[] { "Cyan", "Strip 1" }, OnService());

                sync.DetachFromMessages();
                Ink magenta = Ink("Magenta", "M", "WS1");
                // Dated June 2024, later than the records already uploaded.
                magenta.Modified = new DateTime(2024, 6, 1);
                InkHandler.saveInk(magenta, "Magenta");
                ColorBarHandler.saveColorBar(Bar("Strip 2", "WS1", new DateTime(2024, 6, 1)), "Strip 2");
                PressHandler.savePress(new Press(), "Speedmaster");
                MessagingManager.SendMessage("/Inks/InkCreated", null);
                MessagingManager.SendMessage("/ColorBar/Added", null);
                MessagingManager.SendMessage("/Press/Added", null);
                Assert.Equal(new[] { "Cyan", "Strip 1" }, OnService());
                Assert.Empty(PressBL.GetPressListFromThisWorkstation());
            });
        }
    }
}
