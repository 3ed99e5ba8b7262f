/*
 * Holds one persistent target set: data containers keyed by target ID, a second dictionary mapping
 * the same target IDs to ink IDs, per-key mid-tone spreads, and the set's name, identifier, GUID
 * and timestamps. Adding and deleting targets wrap the changes to both dictionaries in a
 * transaction from ObjectScopeProvider and stamp the modified time. Target IDs come from
 * PersistentDataHandler, which also has them registered or released as targets are cloned or
 * deleted. Cloning builds a new set and, on request, deep-copies every target under fresh IDs
 * through addTarget.
 */
using Base;
using ICSharpCode.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using Telerik.OpenAccess;

namespace PersistentData
{
    [Persistent]
    public class Targets_p : IPersistable_p
    {
        /// <summary>
        /// Backs TargetSetName, which the short-name and translated-name members derive from.
        /// </summary>
        string m_targetSetName;

        /// <summary>
        /// Same keys as Targets, kept in step by addTarget and deleteTarget; the values are ink
        /// IDs.
        /// </summary>
        public IDictionary<int, int> TargetInkIDs
        {
            get { return m_targetInkIDs; }
        }

        public IDictionary<int, DataContainer_p> Targets
        {
            get { return m_targets; }
        }
        /// <summary>
        /// The setter replaces the dictionary reference itself, so the caller's dictionary becomes
        /// this set's.
        /// </summary>
        public IDictionary<int, double> MidToneSpreads
        {
            get { return m_midToneSpreads; }
            set { m_midToneSpreads = value; }
        }

        public string TargetSetName
        {
            get { return m_targetSetName; }
            set { m_targetSetName = value; }
        }

        public string TargetSetNameTranslated()
        {
            // Only installed sets, whose identifier contains "Zalterix.ISO", are translated; all
            // others show their stored name.
            if (TargetSetIdentifier.Contains("Zalterix.ISO"))
                return translateInkName(TargetSetIdentifier, m_targetSetName);
            else
                return m_targetSetName;
        }

        /// <summary>
        /// Shortname does not contain the bracketed Iso-name of the target e.g.
        /// target name without the ISO-naming convention 
        /// </summary>
        public string TargetSetShortName
        {
            get
            {
                string shortName = this.TargetSetName;
                // Removes the last bracketed part only when "(" is not at the start and a ")"
                // follows it; e.g. "Paper (A) (ISO 12647)" gives "Paper (A)".
                int posOpening = shortName.LastIndexOf("(");
                int posClosing = shortName.LastIndexOf(")");
                if (posOpening > 0 && posClosing > 0 && posClosing > posOpening)
                {
                    shortName = shortName.Remove(posOpening, posClosing - posOpening + 1);
                    shortName = shortName.Trim();
                }
                return shortName;
            }
        }

        public string TargetSetIdentifier
        {
            get { return m_targetSetIdentifier; }
            set 
            {
                m_targetSetIdentifier = value;
            }
        }

        int m_targetSetID;

        public int TargetSetID
        {
            get { return m_targetSetID; }
            set { m_targetSetID = value; }
        }

        string m_targetSetGUID;

		public string TargetSetGuid
        {
            get { return m_targetSetGUID; }
            set { m_targetSetGUID = value; }
        }

        /// <summary>
        /// Defaults to empty so TargetSetNameTranslated can call Contains on a new instance;
        /// setting it to null would make that call throw.
        /// </summary>
        string m_targetSetIdentifier="";

        DateTime m_targetSetCreated = TKDateTime.MinValue;

        public DateTime TargetSetCreated
        {
            get { return m_targetSetCreated; }
            set { m_targetSetCreated = value; }
        }

        DateTime m_targetSetModified = TKDateTime.MinValue;

        public DateTime TargetSetModified
        {
            get { return m_targetSetModified; }
            set { m_targetSetModified = value; }
        }

        string m_targetSetWorkstationID;

        public string TargetSetWorkstationID
        {
            get { return m_targetSetWorkstationID; }
            set { m_targetSetWorkstationID = value; }
        }
        
        /// <summary>
        /// Returns the untranslated name when the "KeepInstalledResouresNames" property is "True"
        /// or when the identifier does not split on '.' into exactly two parts; otherwise the part
        /// after the dot is appended to a fixed resource prefix and parsed by ExtStringParser, so
        /// "X.Y" looks up the resource key ending in ".Y".
        /// </summary>
        private string translateInkName(string identifier, string untranslated)
        {
            string translated;
            if (PropertyService.Get("KeepInstalledResouresNames") == "True")
                return untranslated;
            translated = "";
            string[] splitName;
            splitName = identifier.Split('.');
            if (splitName.Length != 2) return untranslated;
            translated = ExtStringParser.Parse("${res:ZalterixGUI." + splitName[1] + "}");

            return translated;
        }

        [Depend]
        IDictionary<int, DataContainer_p> m_targets = new Dictionary<int, DataContainer_p>();
        
        /// <summary>
        /// Target ID to ink ID; getTargetIDbyInkID searches this in reverse.
        /// </summary>
        IDictionary<int, int> m_targetInkIDs = new Dictionary<int, int>();
        IDictionary<int, double> m_midToneSpreads = new Dictionary<int, double>();

        public Targets_p()
        {
        }

        /// <summary>
        /// add target to target list
        /// </summary>
        /// <param name="newTarget"></param>
        public bool addTarget(int TargetID, int TargetInkID, DataContainer_p newTarget)
        {

            // A duplicate ID returns false before any transaction is opened, so nothing is
            // changed.
            if (idExists(TargetID))
            {
                LoggingService.Warn("Failed to add target. TargetID already exists");
                return (false);
            }
            ObjectScopeProvider.BeginTransaction();
            m_targetSetModified = DateTime.Now;
            // Both dictionaries are filled inside the same transaction; Add would throw on a
            // duplicate key, which the check above prevents for m_targets.
            m_targets.Add(TargetID, newTarget);
            m_targetInkIDs.Add(TargetID, TargetInkID);
            ObjectScopeProvider.CommitTransaction(); 
            return (true);
        }

        public bool deleteTarget(int TargetID)
        {

            // A missing ID returns false without opening a transaction.
            if (!idExists(TargetID))
            {
                LoggingService.Warn("Failed to remove target. TargetID doesn't exist");
                return (false);
            }
			ObjectScopeProvider.BeginTransaction();

            DataContainer_p target;
            m_targets.TryGetValue(TargetID, out target);
            if (target != null)
            {
                // The container is removed from the database before the dictionary entries are
                // removed.
                target.removeFromDataBase();
            }

            bool b;
            b = m_targets.Remove(TargetID);
            // b stays true only if the ID was removed from both dictionaries; if either removal
            // fails the transaction is rolled back instead of committed.
            b &= m_targetInkIDs.Remove(TargetID);

            if (b)
            {
                m_targetSetModified = DateTime.Now;
				ObjectScopeProvider.CommitTransaction();
                // The ID is released only after a successful commit.
                PersistentDataHandler.removeDataContainerID(TargetID);
            }
            else
            {
                ((IObjectContext)ObjectScopeProvider.ObjectScope()).Transaction.Rollback();
            }
            return (b);
        }

        public ArrayList getTargetIDList()
        {
            ArrayList targetIDList = new ArrayList();
            if (m_targets == null) return (targetIDList);
            foreach (KeyValuePair<int, DataContainer_p> kvp in m_targets)
            {
                int TargetID = kvp.Key;
                targetIDList.Add(TargetID);
            }
            // IDs are returned in ascending order, unlike getTargetInkIDList, which follows
            // dictionary order.
            targetIDList.Sort();
            return (targetIDList);
        }
        public List<int> getTargetInkIDList()
        {
            return new List<int>(m_targetInkIDs.Values);
        }

        /// <summary>
        /// Returns the first target ID, in dictionary order, whose ink ID matches, or -1 when no
        /// target uses that ink ID.
        /// </summary>
        public int getTargetIDbyInkID(int inkID)
        {
            if (m_targetInkIDs.Values.Contains(inkID))
            {
                foreach (KeyValuePair<int, int> kvp in m_targetInkIDs)
                {
                    if (kvp.Value == inkID) return kvp.Key;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns true if TargetID exists
        /// </summary>
        /// <param name="TargetID"></param>
        /// <returns></returns>
        public bool idExists(int TargetID)
        {
            // Linear scan of the keys; getByID and both add and delete go through it.
            foreach (int id in m_targets.Keys)
            {
                if (TargetID == id)
                {
                    return (true);
                }
            }
            return (false);
        }


        public int getNewID()
        {
            return PersistentDataHandler.getNewDataContainerID();
        }

        /// <summary>
        /// Returns null when the ID is not present.
        /// </summary>
        public DataContainer_p getByID(int ID)
        {
            if (idExists(ID))
            {
                foreach (KeyValuePair<int, DataContainer_p> kvp in m_targets)
                {
                    if (kvp.Key == ID)
                    {
                        return (kvp.Value);
                    }
                }
            }
            return (null);
        }

        /// <summary>
        /// The clone takes treeID as its set ID and always gets a new GUID. The identifier is
        /// copied only when treeID equals this set's ID; otherwise the name becomes the identifier,
        /// so a clone under a different ID no longer contains the text TargetSetNameTranslated
        /// looks for unless the name does.
        /// </summary>
        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            Targets_p cl = new Targets_p();
            cl.TargetSetID = treeID;
            cl.TargetSetName = this.TargetSetName;
			cl.TargetSetGuid = Guid.NewGuid().ToString();

            if (this.TargetSetID == treeID)
            {
                cl.TargetSetIdentifier = this.TargetSetIdentifier;
            }
            else
            {
                cl.TargetSetIdentifier = this.TargetSetName;
            }

            // The copy gets its own MidToneSpreads dictionary with this set's spreads.
            cl.m_midToneSpreads = new Dictionary<int, double>(this.MidToneSpreads);
            // Without cloneChildren the copy has no targets and no ink-ID entries, only the
            // metadata and spreads.
            if (cloneChildren)
            {
                PersistentDataHandler.saveDataContainerID(cl.TargetSetID, "Target set");
                foreach (KeyValuePair<int, DataContainer_p> kvp in this.Targets)
                {
                    int newID = PersistentDataHandler.getNewDataContainerID();
                    DataContainer_p cloned = kvp.Value.clone(true, newID) as DataContainer_p;
                    // The ink ID is read from the original container's "TargetInkID" data node,
                    // not from m_targetInkIDs.
                    int inkID = (int)PersistentDataHandler.getDataNodeByName("TargetInkID", kvp.Value).PersistentData.PersistentValue;
					// addTarget opens and commits its own transaction for each cloned target.
					cl.addTarget(newID, inkID, cloned);
                    // The cloned container's "TargetID" node is rewritten so it matches the new
                    // key under which it was added.
                    PersistentDataHandler.getDataNodeByName("TargetID", cloned).PersistentData.PersistentValue = newID;
                    PersistentDataHandler.saveDataContainerID(newID, "Target");
                }
            }
			
            return (cl);
        }

        /// <summary>
        /// Exposes only the target dictionary; ink IDs, spreads and metadata are not part of this
        /// value.
        /// </summary>
        public object PersistentValue
        {
            get
            {
                return (m_targets);
            }
            set
            {
                // The cast throws InvalidCastException unless the value is a Dictionary<int,
                // DataContainer_p>, and m_targetInkIDs is left unchanged.
                m_targets = (Dictionary<int, DataContainer_p>)value;
            }
        }
		
        /// <summary>
        /// Performs no deletion and always reports success.
        /// </summary>
        public bool removeFromDataBase()
        {
            return true;
        }
    }
}
