/*
 * Pushes local inks, presses, color bars and target sets to the server and removes server entries
 * that no longer exist locally. Each kind has a full-sync handler that fetches the server list for
 * this workstation and then loads and repairs the local list. It compares the newest Modified
 * stamps of the two lists, uploads local items newer than the server's newest stamp, then deletes
 * server items whose Guid was not recorded in the local pass. The handlers run either from
 * messages registered by AttachToMessages or in a fixed order from StartSync, and all of them
 * share the SyncEnabled flag. The per-item Created/Updated/Deleted handlers forward a single
 * object to the server and swallow any error.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web.Services;
using PersistentDataAccess;
using Base;
using Base.Services.MessagingService;
using PersistentData;

using ObdeDor.TKExPressoServer;
using System.Collections;

using System.Xml.Serialization;

namespace ObdeDor
{
    public class LORMETROSynchronizer
    {
        /// <summary>
        /// Kept per instance. Any full-sync handler whose server list comes back null clears it,
        /// and from then on all four handlers return at once until a caller sets it true again.
        /// </summary>
        private bool m_SyncEnabled = true;
        /// <summary>
        /// Static, so it is shared by every instance. Only StartSync sets it, and only on a
        /// WebException. A later successful run does not reset it, so it can hold an older failure.
        /// </summary>
        private static Exception m_lastException = null;

        public static Exception LastException
        {
            get { return m_lastException; }
        }

        public bool SyncEnabled
        {
            get { return m_SyncEnabled; }
            set { m_SyncEnabled = value; }
        }

        /// <summary>
        /// Each of these messages triggers a complete sync of its kind, not an update of the single
        /// item. There are five ink messages, three press messages, three color bar messages and
        /// one target-tolerance message. DetachFromMessages must pass the same message names and
        /// handlers to undo the registration.
        /// </summary>
        public void AttachToMessages()
        {
            // Ink
            MessagingManager.AttachMessage("/Inks/InkListChanged", OnSyncCompleteInkList);
            MessagingManager.AttachMessage("/Inks/DataImportFinished", OnSyncCompleteInkList);
            MessagingManager.AttachMessage("/Inks/InkCreated", OnSyncCompleteInkList);
            MessagingManager.AttachMessage("/Inks/InkUpdated", OnSyncCompleteInkList);
            MessagingManager.AttachMessage("/Inks/InkDeleted", OnSyncCompleteInkList);

            // Press
            MessagingManager.AttachMessage("/Press/Added", OnSyncCompletePressList);
            MessagingManager.AttachMessage("/Press/Changed", OnSyncCompletePressList);
            MessagingManager.AttachMessage("/Press/Removed", OnSyncCompletePressList);

            // ColorBar
            MessagingManager.AttachMessage("/ColorBar/Added", OnSyncCompleteColorBarList);
            MessagingManager.AttachMessage("/ColorBar/Changed", OnSyncCompleteColorBarList);
            MessagingManager.AttachMessage("/ColorBar/Removed", OnSyncCompleteColorBarList);

            // TargetSet
            MessagingManager.AttachMessage("/TargetTolerance/DataChanged", OnSyncCompleteTargetSetList);
        }

        /// <summary>
        /// Detaches the full-sync handlers from every message that AttachToMessages registered.
        /// </summary>
        public void DetachFromMessages()
        {
            // Ink
            MessagingManager.DetachMessage("/Inks/InkListChanged", OnSyncCompleteInkList);
            MessagingManager.DetachMessage("/Inks/DataImportFinished", OnSyncCompleteInkList);
            MessagingManager.DetachMessage("/Inks/InkCreated", OnSyncCompleteInkList);
            MessagingManager.DetachMessage("/Inks/InkUpdated", OnSyncCompleteInkList);
            MessagingManager.DetachMessage("/Inks/InkDeleted", OnSyncCompleteInkList);

            // Press
            MessagingManager.DetachMessage("/Press/Added", OnSyncCompletePressList);
            MessagingManager.DetachMessage("/Press/Changed", OnSyncCompletePressList);
            MessagingManager.DetachMessage("/Press/Removed", OnSyncCompletePressList);

            // ColorBar
            MessagingManager.DetachMessage("/ColorBar/Added", OnSyncCompleteColorBarList);
            MessagingManager.DetachMessage("/ColorBar/Changed", OnSyncCompleteColorBarList);
            MessagingManager.DetachMessage("/ColorBar/Removed", OnSyncCompleteColorBarList);

            // TargetSet
            MessagingManager.DetachMessage("/TargetTolerance/DataChanged", OnSyncCompleteTargetSetList);
        }

        /// <summary>
        /// Syncs in the fixed order inks, presses, color bars, target sets. Only a WebException is
        /// caught, stops the progress display and is turned into false. Any other exception
        /// propagates, and if one is thrown the ProgressCtrl.stop for that step is skipped.
        /// </summary>
        public bool StartSync()
        {
            try
            {
                ProgressCtrl.start("Synchronizing inks with ExPresso Server");
                // Passing null works because none of the full-sync handlers reads its argument. If
                // a step clears SyncEnabled, the later steps return at once and StartSync still
                // returns true.
                OnSyncCompleteInkList(null);
                ProgressCtrl.stop();

                ProgressCtrl.start("Synchronizing presses with ExPresso Server");
                OnSyncCompletePressList(null);
                ProgressCtrl.stop();

                ProgressCtrl.start("Synchronizing color bars with ExPresso Server");
                OnSyncCompleteColorBarList(null);
                ProgressCtrl.stop();

                ProgressCtrl.start("Synchronizing target sets with ExPresso Server");
                OnSyncCompleteTargetSetList(null);
                ProgressCtrl.stop();
            }
            catch (System.Net.WebException wex)
            {
                ProgressCtrl.stop();
                m_lastException = wex;
                return false;
            }

            return true;
        }

        // INKS

        private void OnSyncCompleteInkList(object obj)
        {
            // The argument is ignored, so a message-driven call and a StartSync call behave the
            // same way.
            if (SyncEnabled == false)
            {
                return;
            }

            // Get Ink list from the server
            List<Ink> inkServerList = InkBL.GetInkListFromThisWorkstation();
            // A null result, unlike an empty list, switches sync off for this instance. Later
            // calls of all four full-sync handlers then return at once.
            if (inkServerList == null)
            {
                SyncEnabled = false;
                return;
            }

            // Get Local Ink List
            List<Ink> inkLocalList = GetLocalInkList();

            // Is local list newer than server list?
            DateTime lastServerModified = LastInkModified(inkServerList);
            // For an empty list the result is TKDateTime.MinValue. An empty server list therefore
            // makes every local ink with a real stamp count as newer than the server.
            DateTime lastLocalModified = LastInkModified(inkLocalList);
            // The newest Modified date of each list is compared. If an edit leaves both maxima
            // equal, for example local and server both newest at 10:00, no upload happens, and no
            // removal unless the server holds an ink that is no longer held locally.
            if (lastLocalModified == lastServerModified && inkServerList.TrueForAll(s => inkLocalList.Exists(l => l.Guid == s.Guid)))
            {
                return; // Nothing to do
            }

            // Sync Local Inklist to Server Inklist

            List<string> localGuidList = new List<string>();
            //------------------------------------- loop local list-------------------------------------------------
            foreach (Ink localInk in inkLocalList)
            {
                // An unprotected ink is uploaded only if this workstation owns it. A protected ink
                // is uploaded only if its identifier starts with "ZALTERIX.", it has an empty
                // OverPrintType, and no ink with that identifier already exists server-wide. All
                // other protected inks are skipped.
                if (!localInk.Protected)
                {
                    // An unprotected ink is uploaded only when its owner is this workstation.
                    // Owners are filled in by GetLocalInkList, so an ink that had a blank owner
                    // passes here.
                    if (localInk.WorkstationID != LORMETROServer.Instance.WorkStationID)
                        continue; // skip ink defined by others
                }
                else if (localInk.Identifier.ToUpperInvariant().StartsWith("ZALTERIX."))
                {
                    // A null OverPrintType is also not equal to "", so such an ink is skipped as
                    // well.
                    if (((string)localInk["OverPrintType"]) != "")
                        continue;

                    // This query searches all inks, not only this workstation's. The identifier is
                    // quote-escaped before it goes into the filter, so A'B becomes A''B.
                    List<Ink> testInkList = InkBL.GetInkListAll("Identifier='" + TSHelper.EscapeFilterValue(localInk.Identifier) + "'", "");
                    if (testInkList.Count > 0)
                        continue; // skip ink already allocated in Company
                }
                else
                {
                    continue;
                }

                // Only inks that passed the checks above are recorded. A server ink whose local
                // counterpart was skipped is therefore removed by the deletion pass below, unless
                // the server ink is protected.
                localGuidList.Add(localInk.Guid);

                // Only inks newer than the server's newest stamp are sent. With the server newest
                // at 10:00, a local ink modified at 10:05 is uploaded and one modified at 09:30 is
                // not. UpdateInk is the only upload call, used for every ink that qualifies.
                if (localInk.Modified > lastServerModified)
                {
                    InkBL.UpdateInk(localInk);
                }
            }
            //---------------------------------------------------------------------------------------------------------

            // Remove server inks not on local list (and not protected)

            //------------------------------------- loop server list-------------------------------------------------
            foreach (Ink serverInk in inkServerList)
            {
                // A server ink whose Guid was recorded in the local pass is kept, and a protected
                // server ink is kept as well. Every other server ink is deleted.
                if (localGuidList.Contains(serverInk.Guid))
                    continue;

                if (serverInk.Protected == true)
                    continue;

                InkBL.DeleteInk(serverInk);
            }
            //---------------------------------------------------------------------------------------------------------
        }

        /// <summary>
        /// Returns the latest Modified value, starting from TKDateTime.MinValue. For stamps of
        /// 09:00 and 10:30 it returns 10:30, and for an empty list it returns MinValue.
        /// </summary>
        private DateTime LastInkModified(List<Ink> inkList)
        {
            DateTime lastMod = TKDateTime.MinValue;
            foreach (Ink ink in inkList)
            {
                if (ink.Modified > lastMod)
                {
                    lastMod = ink.Modified;
                }
            }
            return lastMod;
        }

        /// <summary>
        /// Forwards one Ink to the server. Objects of other types are ignored, and any exception
        /// from the call is swallowed. OnInkUpdated and OnInkDeleted follow the same pattern.
        /// </summary>
        private void OnInkCreated(object obj)
        {
            if ((obj is Ink))
            {
                try
                {
                    Ink ink = (Ink)obj;
                    InkBL.CreateInk(ink);
                }
                catch
                {
                }
            }
        }

        private void OnInkUpdated(object obj)
        {
            if ((obj is Ink))
            {
                try
                {
                    Ink ink = (Ink)obj;
                    InkBL.UpdateInk(ink);
                }
                catch
                {
                }
            }
        }

        private void OnInkDeleted(object obj)
        {
            if ((obj is Ink))
            {
                try
                {
                    Ink ink = (Ink)obj;
                    InkBL.DeleteInk(ink);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Loads the local inks and fills in a missing Guid, Created, Modified or WorkstationID. An
        /// ink is saved only when at least one of these was filled. The same objects are returned,
        /// so the sync compares the repaired values. A Modified stamp set here to the current time
        /// makes the repaired ink upload in this run, unless the server's newest stamp is later
        /// still.
        /// </summary>
        private List<Ink> GetLocalInkList()
        {
            List<Ink> localInkList = InkHandler.getInkList();
            foreach (Ink localInk in localInkList)
            {
                // check for missing/invalid information and update the database properly
                bool updated = false;
                // The Guid is what the server comparison and the deletion pass match on, so an ink
                // without one would never match a server entry.
                if ((localInk.Guid == null) || (localInk.Guid == ""))
                {
                    localInk.Guid = System.Guid.NewGuid().ToString();
                    updated = true;
                }
                if (localInk.Created == TKDateTime.MinValue)
                {
                    localInk.Created = DateTime.Now;
                    updated = true;
                }
                if (localInk.Modified == TKDateTime.MinValue)
                {
                    localInk.Modified = DateTime.Now;
                    updated = true;
                }
                // A blank owner is claimed for this workstation, which lets an unprotected ink
                // pass the ownership check in the sync.
                if ((localInk.WorkstationID == null) || (localInk.WorkstationID == ""))
                {
                    localInk.WorkstationID = LORMETROServer.Instance.WorkStationID;
                    updated = true;
                }

                if (updated)
                {
                    InkHandler.saveInk(localInk, localInk.Name);
                }
            }

            return localInkList;
        }

        // PRESS

        private void OnSyncCompletePressList(object obj)
        {
            // Follows the same flow as the ink sync, but without any ownership or protection
            // check. Every local press is recorded and may be uploaded.
            if (SyncEnabled == false)
                return;

            // Get Press list from the server
            List<Press> pressServerList = PressBL.GetPressListFromThisWorkstation();
            if (pressServerList == null)
            {
                SyncEnabled = false;
                return;
            }

            // Get Local Press List
            List<Press> pressLocalList = GetLocalPressList();

            // Is localList list newer than server list?
            DateTime lastServerModified = LastPressModified(pressServerList);
            DateTime lastLocalModified = LastPressModified(pressLocalList);
            // Nothing is done when the newest stamps are equal and every server Guid exists
            // locally. An empty server list passes the Guid test, so two empty lists return here.
            if (lastLocalModified == lastServerModified && pressServerList.TrueForAll(s => pressLocalList.Exists(l => l.Guid == s.Guid)))
            {
                return; // Nothing to do
            }

            // Sync Local Pressist to Server Pressist

            List<string> localGuidList = new List<string>();
            foreach (Press localPress in pressLocalList)
            {
                localGuidList.Add(localPress.Guid);

                if (localPress.Modified > lastServerModified)
                {
                    PressBL.UpdatePress(localPress);
                }
            }

            // Remove server presses not on local list
            foreach (Press serverPress in pressServerList)
            {
                // Any server press whose Guid is not local is deleted, whatever its owner or
                // protection.
                if (localGuidList.Contains(serverPress.Guid) == true)
                    continue;

                PressBL.DeletePress(serverPress);
            }
        }

        /// <summary>
        /// Uses the same forward-and-swallow pattern as the ink handlers, applied to Press objects.
        /// </summary>
        private void OnPressCreated(object obj)
        {
            if ((obj is Press))
            {
                try
                {
                    Press press = (Press)obj;
                    PressBL.CreatePress(press);
                }
                catch
                {
                }
            }
        }

        private void OnPressUpdated(object obj)
        {
            if ((obj is Press))
            {
                try
                {
                    Press press = (Press)obj;
                    PressBL.UpdatePress(press);
                }
                catch
                {
                }
            }
        }

        private void OnPressDeleted(object obj)
        {
            if ((obj is Press))
            {
                try
                {
                    Press press = (Press)obj;
                    PressBL.DeletePress(press);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Uses the same maximum scan as LastInkModified, applied to presses. An empty list returns
        /// TKDateTime.MinValue.
        /// </summary>
        private DateTime LastPressModified(List<Press> pressList)
        {
            DateTime lastMod = TKDateTime.MinValue;
            foreach (Press press in pressList)
            {
                if (press.Modified > lastMod)
                {
                    lastMod = press.Modified;
                }
            }
            return lastMod;
        }

        /// <summary>
        /// Uses the same repair-and-save pass as GetLocalInkList, applied to presses.
        /// </summary>
        private List<Press> GetLocalPressList()
        {
            List<Press> localPressList = PressHandler.getPressList();
            foreach (Press localPress in localPressList)
            {
                // check for missing/invalid information and update the database properly
                bool updated = false;
                if ((localPress.Guid == null) || (localPress.Guid == ""))
                {
                    localPress.Guid = System.Guid.NewGuid().ToString();
                    updated = true;
                }
                if (localPress.Created == TKDateTime.MinValue)
                {
                    localPress.Created = DateTime.Now;
                    updated = true;
                }
                if (localPress.Modified == TKDateTime.MinValue)
                {
                    localPress.Modified = DateTime.Now;
                    updated = true;
                }
                if ((localPress.WorkstationID == null) || (localPress.WorkstationID == ""))
                {
                    localPress.WorkstationID = LORMETROServer.Instance.WorkStationID;
                    updated = true;
                }

                if (updated)
                {
                    PressHandler.savePress(localPress, localPress.Name);
                }
            }
            return localPressList;

        }


        // COLORBAR

        private void OnSyncCompleteColorBarList(object obj)
        {
            // Color bar sync differs from press sync in two ways. Only this workstation's color
            // bars are uploaded, and only this workstation's server color bars are deleted.
            if (SyncEnabled == false)
                return;

            // Get ColorBar list from the server
            List<ColorBar> colorBarServerList = ColorBarBL.GetColorBarListFromThisWorkstation();
            if (colorBarServerList == null)
            {
                SyncEnabled = false;
                return;
            }

            // Get Local ColorBar List
            List<ColorBar> colorBarLocalList = GetLocalColorBarList();

            // Is local list newer than server list?
            DateTime lastServerModified = LastColorBarModified(colorBarServerList);
            DateTime lastLocalModified = LastColorBarModified(colorBarLocalList);
            if (lastLocalModified == lastServerModified && colorBarServerList.TrueForAll(s => colorBarLocalList.Exists(l => l.Guid == s.Guid)))
            {
                return; // Nothing to do
            }

            // Sync Local ColorBar List to Server ColorBar List

            List<string> localGuidList = new List<string>();
            foreach (ColorBar localColorBar in colorBarLocalList)
            {
                // The Guid is recorded before the ownership check. A local color bar owned by
                // another workstation therefore still keeps its server copy from being deleted.
                localGuidList.Add(localColorBar.Guid);

                if (localColorBar.WorkstationID != LORMETROServer.Instance.WorkStationID)
                    continue; // skip color bar defined by others

                // if another color bar with the same name exists on the server => continue 
                List<ColorBar> checkedServerColorBar = ColorBarBL.GetColorBarList("Name='" + TSHelper.EscapeFilterValue(localColorBar.Name) + "'", "");
                if (checkedServerColorBar.Exists(b => b.Guid != localColorBar.Guid))
                    continue;

                if (localColorBar.Modified > lastServerModified)
                {
                    ColorBarBL.UpdateColorBar(localColorBar);
                }
            }

            // Remove server ColorBars not on local list
            foreach (ColorBar serverColorBar in colorBarServerList)
            {
                // Color bars owned by other workstations are never deleted, even when no local
                // Guid matches them.
                if (serverColorBar.WorkstationID != LORMETROServer.Instance.WorkStationID)
                    continue; // skip ColorBar defined by others

                if (localGuidList.Contains(serverColorBar.Guid) == true)
                    continue;

                ColorBarBL.DeleteColorBar(serverColorBar);
            }
        }

        /// <summary>
        /// Uses the same maximum scan as LastInkModified, applied to color bars.
        /// </summary>
        private DateTime LastColorBarModified(List<ColorBar> colorBarList)
        {
            DateTime lastMod = TKDateTime.MinValue;
            foreach (ColorBar colorBar in colorBarList)
            {
                if (colorBar.Modified > lastMod)
                {
                    lastMod = colorBar.Modified;
                }
            }
            return lastMod;
        }

        /// <summary>
        /// Uses the same forward-and-swallow pattern for ColorBar objects. OnColorBarUpdated and
        /// OnColorBarDeleted match it.
        /// </summary>
        private void OnColorBarCreated(object obj)
        {
            if ((obj is ColorBar))
            {
                try
                {
                    ColorBar colorBar = (ColorBar)obj;
                    ColorBarBL.CreateColorBar(colorBar);
                }
                catch
                {
                }
            }
        }

        private void OnColorBarUpdated(object obj)
        {
            if ((obj is ColorBar))
            {
                try
                {
                    ColorBar colorBar = (ColorBar)obj;
                    ColorBarBL.UpdateColorBar(colorBar);
                }
                catch
                {
                }
            }
        }

        private void OnColorBarDeleted(object obj)
        {
            if ((obj is ColorBar))
            {
                try
                {
                    ColorBar colorBar = (ColorBar)obj;
                    ColorBarBL.DeleteColorBar(colorBar);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Repairs missing fields in the same way as GetLocalInkList and also rewrites the patch
        /// list when a color bar is saved.
        /// </summary>
        private List<ColorBar> GetLocalColorBarList()
        {
            List<ColorBar> localColorBarList = ColorBarHandler.getColorBarList();
            foreach (ColorBar localColorBar in localColorBarList)
            {
                // Built from the color bar before any field is changed. Its PatchStringArray is
                // used only if the bar needs saving.
                ColorBarObject co = new ColorBarObject(localColorBar);

                // check for missing/invalid information and update the database properly
                bool updated = false;
                if ((localColorBar.Guid == null) || (localColorBar.Guid == ""))
                {
                    localColorBar.Guid = System.Guid.NewGuid().ToString();
                    updated = true;
                }
                if (localColorBar.Created == TKDateTime.MinValue)
                {
                    localColorBar.Created = DateTime.Now;
                    updated = true;
                }
                if (localColorBar.Modified == TKDateTime.MinValue)
                {
                    localColorBar.Modified = DateTime.Now;
                    updated = true;
                }
                if ((localColorBar.WorkstationID == null) || (localColorBar.WorkstationID == ""))
                {
                    localColorBar.WorkstationID = LORMETROServer.Instance.WorkStationID;
                    updated = true;
                }
                if (updated)
                {
                    // Before the bar is stored under its Name, ColorBarPatches is replaced with a
                    // new StringList_p built from that array.
                    localColorBar["ColorBarPatches"] = new StringList_p(co.PatchStringArray);
                    ColorBarHandler.saveColorBar(localColorBar, localColorBar.Name);
                }
            }

            return localColorBarList;
        }


        // TARGET SET

        private void OnSyncCompleteTargetSetList(object obj)
        {
            // Target set sync checks protection by Identifier as well as ownership, and its
            // deletion pass has no owner check. This type spells its members GUID and
            // WorkStationID.
            if (SyncEnabled == false)
                return;

            // Get TargetSet list from the server
            List<TargetSet> targetSetServerList = TargetSetBL.GetTargetSetListFromThisWorkstation();
            if (targetSetServerList == null)
            {
                SyncEnabled = false;
                return;
            }

            // Get Local TargetSet List
            List<TargetSet> targetSetLocalList = GetLocalTargetSetList();

            // Is local list newer than server list?
            DateTime lastServerModified = LastTargetSetModified(targetSetServerList);
            DateTime lastLocalModified = LastTargetSetModified(targetSetLocalList);
            if (lastLocalModified == lastServerModified && targetSetServerList.TrueForAll(s => targetSetLocalList.Exists(l => l.GUID == s.GUID)))
            {
                return; // Nothing to do
            }

            // Sync Local TargetSet List to Server TargetSet List

            List<string> localGuidList = new List<string>();
            foreach (TargetSet localTargetSet in targetSetLocalList)
            {
                // The GUID is recorded before the checks. No local target set, even a skipped one,
                // lets its server copy be deleted.
                localGuidList.Add(localTargetSet.GUID);

                // A protected target set is checked against the server: one whose Identifier
                // already exists there is skipped. An unprotected one owned by another workstation
                // is skipped.
                if (TargetSetBL.IsTargetSetProtectedByIdentifier(localTargetSet) ||
                    localTargetSet.WorkStationID != LORMETROServer.Instance.WorkStationID)
                {
                    // skip TargetSet already allocated in Company
                    if (TargetSetBL.IsTargetSetProtectedByIdentifier(localTargetSet))
                    {
                        // A protected set goes on to the upload check only when no server set has
                        // its Identifier. In that case it continues even when another workstation
                        // owns it.
                        List<TargetSet> testTargetSetList = TargetSetBL.GetTargetSetList("Identifier='" + TSHelper.EscapeFilterValue(localTargetSet.Identifier) + "'", "");
                        if (testTargetSetList.Count > 0)
                            continue;
                    }
                    else
                    {
                        continue; // skip TargetSet defined by others
                    }
                }

                // Uses the same newer-than-server-newest rule as the other kinds.
                if (localTargetSet.Modified > lastServerModified)
                {
                    TargetSetBL.UpdateTargetSet(localTargetSet);
                }
            }

            // Remove server TargetSets not on local list
            foreach (TargetSet serverTargetSet in targetSetServerList)
            {
                if (localGuidList.Contains(serverTargetSet.GUID) == true)
                    continue;
                // Deletes every server set that has no local GUID, with no protection or owner
                // check.
                TargetSetBL.DeleteTargetSet(serverTargetSet);
            }
        }

        /// <summary>
        /// Uses the same maximum scan as LastInkModified, applied to target sets.
        /// </summary>
        private DateTime LastTargetSetModified(List<TargetSet> targetSetList)
        {
            DateTime lastMod = TKDateTime.MinValue;
            foreach (TargetSet targetSet in targetSetList)
            {
                if (targetSet.Modified > lastMod)
                {
                    lastMod = targetSet.Modified;
                }
            }
            return lastMod;
        }

        /// <summary>
        /// The Targets_p object is wrapped in a new TargetSet before it is forwarded. Other types
        /// are ignored and errors are swallowed, and the update and delete handlers work the same
        /// way.
        /// </summary>
        private void OnTargetSetCreated(object obj)
        {
            if ((obj is Targets_p))
            {
                try
                {
                    TargetSet targetSet = new TargetSet((Targets_p)obj);
                    TargetSetBL.CreateTargetSet(targetSet);
                }
                catch
                {
                }
            }
        }

        private void OnTargetSetUpdated(object obj)
        {
            if ((obj is Targets_p))
            {
                try
                {
                    TargetSet targetSet = new TargetSet((Targets_p)obj);
                    TargetSetBL.UpdateTargetSet(targetSet);
                }
                catch
                {
                }
            }
        }

        private void OnTargetSetDeleted(object obj)
        {
            if ((obj is Targets_p))
            {
                try
                {
                    TargetSet targetSet = new TargetSet((Targets_p)obj);
                    TargetSetBL.DeleteTargetSet(targetSet);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads Targets_p entries from an ArrayList and repairs them in place. Each missing field
        /// is written in its own transaction, and every entry, repaired or not, is wrapped in a new
        /// TargetSet.
        /// </summary>
        private List<TargetSet> GetLocalTargetSetList()
        {
            List<TargetSet> localTargetSetList = new List<TargetSet>();

            ArrayList targetPList = TargetsHandler.TargetSetList.getTargetSets();
            // The foreach casts each element to Targets_p, so an element of any other type throws
            // InvalidCastException.
            foreach (Targets_p localTargetSetUnchecked_p in targetPList)
            {
                // check for missing/invalid information and update the database properly
                if ((localTargetSetUnchecked_p.TargetSetGuid == null) ||
                    (localTargetSetUnchecked_p.TargetSetGuid == ""))
                {
                    // Each repair is made between BeginTransaction and CommitTransaction, so one
                    // entry can cause up to four separate commits.
                    ObjectScopeProvider.BeginTransaction();
                    localTargetSetUnchecked_p.TargetSetGuid = System.Guid.NewGuid().ToString();
                    ObjectScopeProvider.CommitTransaction();
                }
                if (localTargetSetUnchecked_p.TargetSetCreated == TKDateTime.MinValue)
                {
                    ObjectScopeProvider.BeginTransaction();
                    localTargetSetUnchecked_p.TargetSetCreated = DateTime.Now;
                    ObjectScopeProvider.CommitTransaction();
                }
                if (localTargetSetUnchecked_p.TargetSetModified == TKDateTime.MinValue)
                {
                    ObjectScopeProvider.BeginTransaction();
                    localTargetSetUnchecked_p.TargetSetModified = DateTime.Now;
                    ObjectScopeProvider.CommitTransaction();
                }
                if ((localTargetSetUnchecked_p.TargetSetWorkstationID == null) ||
                    (localTargetSetUnchecked_p.TargetSetWorkstationID == ""))
                {
                    ObjectScopeProvider.BeginTransaction();
                    localTargetSetUnchecked_p.TargetSetWorkstationID = LORMETROServer.Instance.WorkStationID;
                    ObjectScopeProvider.CommitTransaction();
                }
                localTargetSetList.Add(new TargetSet(localTargetSetUnchecked_p));
            }

            return localTargetSetList;
        }
    }
}
