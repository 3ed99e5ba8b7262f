/*
 * Stores three named sets of numeric print targets, keyed HC, HR and SC, plus one on/off flag as a
 * Telerik OpenAccess persistent object, and lets callers read, overwrite, list and reset them.
 * Public reads and writes go through the HCValues, HRValues, SCValues and AutoCalcTargets
 * properties. These forward to static accessors that use the object's StateManager when one is
 * attached and fall back to the plain fields when none is. Writes in this class are wrapped in
 * ObjectScopeProvider.BeginTransaction/CommitTransaction pairs, so they depend on that provider's
 * shared scope. The static constructor registers the four fields as slots 0 to 3, and the
 * accessors, ReplaceField and ProvideField must all use the same numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.OpenAccess;
using Zalterix.ColorLibrary;
using System.Data;
using ICSharpCode.Core ;
using System.Reflection;
using System.Data.OleDb;

using Base.Services;


namespace PersistentData
{
    /// <summary>
    /// Marked for OpenAccess persistence. The PersistenceCapable members further down are the hooks
    /// the runtime calls to read, write and create instances.
    /// </summary>
    [Persistent()]
    public class GRAColTargets_p : IPersistable_p, Telerik.OpenAccess.SPI.dataobjects.PersistenceCapable
    {
        /// <summary>
        /// Slot 0 of the persistent field table. It starts as an empty dictionary, so init can fill
        /// a new instance without a null check.
        /// </summary>
        IDictionary<string,double> m_HCValues = new Dictionary<string,double>();
        /// <summary>
        /// Slot 1, with the same key names as the HC set.
        /// </summary>
        IDictionary<string,double> m_HRValues = new Dictionary<string,double>();
        /// <summary>
        /// Slot 2, with the same key names as the HC set.
        /// </summary>
        IDictionary<string,double> m_SCValues = new Dictionary<string,double>();
        /// <summary>
        /// Slot 3, registered under the property name AutoCalcTargets and exposed only through that
        /// property.
        /// </summary>
        bool m_autoPaperWhite_ab = false;
        
        public GRAColTargets_p()
        {
        }

        /// <summary>
        /// Adds the defaults without clearing first. On an instance that already holds values, only
        /// keys that are absent get filled, and existing targets keep their numbers.
        /// </summary>
        public void init() {
            initDefaults();
        }

        /// <summary>
        /// Clears all three sets in one transaction, then reloads them and refills every default.
        /// Unlike init, any user-set target or extra key is lost.
        /// </summary>
        public void resetToDefaults() {
            ObjectScopeProvider.BeginTransaction();
            this.HCValues.Clear();
            this.HRValues.Clear();
            this.SCValues.Clear();

            // The clear is committed before the Refresh calls. The refreshes run outside any
            // transaction opened here, and initDefaults then opens its own.
            ObjectScopeProvider.CommitTransaction();
            ObjectScopeProvider.ObjectScope().Refresh(this.HCValues);
            ObjectScopeProvider.ObjectScope().Refresh(this.HRValues);
            ObjectScopeProvider.ObjectScope().Refresh(this.SCValues);
            
            // The dictionaries are empty at this point, so every addValue call succeeds and all
            // thirty defaults return, ten per set.
            initDefaults();
        }

        /// <summary>
        /// Writes ten defaults into each of the three sets inside a single transaction. Because
        /// addValue skips present keys, calling this again changes nothing for keys that already
        /// exist.
        /// </summary>
        private void initDefaults() {
            ObjectScopeProvider.BeginTransaction();
            // Each set uses the same ten keys: ND with and without paper for CMY and K, then L, a
            // and b with paper for CMY and K.
            addValue(this.HCValues, "NDMinusPaperCMY", 0.25);
            addValue(this.HCValues, "NDMinusPaperK", 0.22);
            addValue(this.HCValues, "NDWithPaperCMY", 0.31);
            addValue(this.HCValues, "NDWithPaperK", 0.28);
            addValue(this.HCValues, "LWithPaperCMY", 75.70);
            addValue(this.HCValues, "aWithPaperCMY", 0.000);
            addValue(this.HCValues, "bWithPaperCMY", -1.0);
            addValue(this.HCValues, "LWithPaperK", 77.7);
            addValue(this.HCValues, "aWithPaperK", 0.0);
            addValue(this.HCValues, "bWithPaperK", -1.0);
            addValue(this.HRValues, "NDMinusPaperCMY", 0.54);
            addValue(this.HRValues, "NDMinusPaperK", 0.50);
            addValue(this.HRValues, "NDWithPaperCMY", 0.59);
            addValue(this.HRValues, "NDWithPaperK", 0.55);
            addValue(this.HRValues, "LWithPaperCMY", 57.50);
            addValue(this.HRValues, "aWithPaperCMY", 0.000);
            addValue(this.HRValues, "bWithPaperCMY", -1.0);
            addValue(this.HRValues, "LWithPaperK", 59.90);
            addValue(this.HRValues, "aWithPaperK", 0.0);
            addValue(this.HRValues, "bWithPaperK", -1.0);
            addValue(this.SCValues, "NDMinusPaperCMY", 0.90);
            addValue(this.SCValues, "NDMinusPaperK", 0.90);
            // As in HC and HR, the with-paper value is the minus-paper value plus the paper's.
            addValue(this.SCValues, "NDWithPaperCMY", 0.96);
            addValue(this.SCValues, "NDWithPaperK", 0.96);
            addValue(this.SCValues, "LWithPaperCMY", 39.50);
            addValue(this.SCValues, "aWithPaperCMY", 0.000);
            addValue(this.SCValues, "bWithPaperCMY", -1.0);
            addValue(this.SCValues, "LWithPaperK", 39.7);
            addValue(this.SCValues, "aWithPaperK", 0.0);
            addValue(this.SCValues, "bWithPaperK", -1.0);
            ObjectScopeProvider.CommitTransaction();
        }

        /// <summary>
        /// Picks a set by substring match in the order HC, HR, SC. For example, "HCValues" selects
        /// HC, and a string containing both "HR" and "SC" selects HR. The keys are copied into a
        /// new list, so editing the result does not touch the dictionary.
        /// </summary>
        public List<string> getValueTypes(string valueCategory) {
            if (valueCategory.Contains("HC"))
                return new List<string>(this.HCValues.Keys);
            else if (valueCategory.Contains("HR"))
                return new List<string>(this.HRValues.Keys);
            else if (valueCategory.Contains("SC"))
                return new List<string>(this.SCValues.Keys);
            // Reached when none of the three substrings occurs. A null argument never gets this
            // far, because Contains throws NullReferenceException on it first.
            return null;
        }
        
        /// <summary>
        /// Inserts only when the key is absent. A duplicate key leaves the stored value in place
        /// instead of throwing as Dictionary.Add would. The caller must supply the surrounding
        /// transaction.
        /// </summary>
        private void addValue(IDictionary<string, double> dictToAdd, string category, double valToAdd)
        {
            if (!dictToAdd.ContainsKey(category))
            {
                dictToAdd.Add(category, valToAdd);
            }
        }

        /// <summary>
        /// Returns -1 for an unknown key. The defaults also store -1.0 for both bWithPaper entries,
        /// so a result of -1 on its own does not show that a key is missing; getValueTypes can be
        /// used to check.
        /// </summary>
        public double getHCTarget(string category) {
            if (this.HCValues.ContainsKey(category))
            {
                return this.HCValues[category];
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// The indexer assignment adds a new key or overwrites an existing one, unlike addValue. So
        /// this can introduce keys outside the ten defaults, and these then appear in
        /// getValueTypes.
        /// </summary>
        public void setHCTarget(string category, double targetValue) {
            ObjectScopeProvider.BeginTransaction();
            this.HCValues[category] = targetValue;
            ObjectScopeProvider.CommitTransaction();
        }

        /// <summary>
        /// Same lookup and -1 result as getHCTarget, applied to HRValues.
        /// </summary>
        public double getHRTarget(string category) {
            if (this.HRValues.ContainsKey(category))
            {
                return this.HRValues[category];
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Same add-or-overwrite behaviour as setHCTarget, on HRValues.
        /// </summary>
        public void setHRTarget(string category, double targetValue) {
            ObjectScopeProvider.BeginTransaction();
            this.HRValues[category] = targetValue;
            ObjectScopeProvider.CommitTransaction();
        }

        /// <summary>
        /// Same lookup and -1 result as getHCTarget, applied to SCValues.
        /// </summary>
        public double getSCTarget(string category) {
            if (this.SCValues.ContainsKey(category))
            {
                return this.SCValues[category];
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Same add-or-overwrite behaviour as setHCTarget, on SCValues.
        /// </summary>
        public void setSCTarget(string category, double targetValue) {
            ObjectScopeProvider.BeginTransaction();
            this.SCValues[category] = targetValue;
            ObjectScopeProvider.CommitTransaction();
        }

        /// <summary>
        /// Backed by m_autoPaperWhite_ab, field slot 3.
        /// </summary>
        public bool AutoCalcTargets
        {
            get
            {
                return OpenAccessEnhancedGetm_autoPaperWhite_ab(this);
            }

            set
            {
                // An equal value returns early: no transaction is opened and no message is sent.
                // Listeners therefore see one message per actual change.
                if (value != OpenAccessEnhancedGetm_autoPaperWhite_ab(this))
                {
                    ObjectScopeProvider.BeginTransaction();
                    OpenAccessEnhancedSetm_autoPaperWhite_ab(this, value);
                    ObjectScopeProvider.CommitTransaction();
                    // Sent only after the commit and carrying the new value, so a listener that
                    // reads AutoCalcTargets sees the stored state.
                    Base.Services.MessagingService.MessagingManager.SendMessage("/GRACoL/AutomaticPaperWhite_abChanged", value);
                }
            }
        }

        #region IPersistable_p Members
        /// <summary>
        /// Returns the dictionary object itself rather than a copy. Edits made directly on it are
        /// not wrapped in a transaction by this class.
        /// </summary>
        public IDictionary<string, double> HCValues { 
            get => OpenAccessEnhancedGetm_HCValues(this);
            set => OpenAccessEnhancedSetm_HCValues(this, value);
        }
        
        

        public IDictionary<string, double> HRValues { 
            get => OpenAccessEnhancedGetm_HRValues(this);
            set => OpenAccessEnhancedSetm_HRValues(this, value);
        }
        

        public IDictionary<string, double> SCValues { 
            get => OpenAccessEnhancedGetm_SCValues(this);
            set => OpenAccessEnhancedSetm_SCValues(this, value);
        }
        

        /// <summary>
        /// Reads as null and discards assignments. The targets are reached through the three
        /// dictionary properties instead.
        /// </summary>
        public object PersistentValue
        {
            get { return null; }
            set { }
        }

        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        public bool removeFromDataBase()
        {
            return true;
        }

        // OpenAccess Enhanced Access Methods.

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool OpenAccessEnhancedIsPersistent() {
            // A transient instance has no state manager and reports false. The same guard appears
            // in each of the status queries below.
            if ((System.Object)OpenAccessEnhancedStateManager == null) return false;
            return OpenAccessEnhancedStateManager.IsPersistent(this);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool OpenAccessEnhancedIsTransactional() {
            if ((System.Object)OpenAccessEnhancedStateManager == null) return false;
            return OpenAccessEnhancedStateManager.IsTransactional(this);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool OpenAccessEnhancedIsNew() {
            if ((System.Object)OpenAccessEnhancedStateManager == null) return false;
            return OpenAccessEnhancedStateManager.IsNew(this);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool OpenAccessEnhancedIsDirty(string fieldName) {
            if ((System.Object)OpenAccessEnhancedStateManager == null) return false;
            return OpenAccessEnhancedStateManager.IsDirty(this, fieldName);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool OpenAccessEnhancedIsDeleted() {
            if ((System.Object)OpenAccessEnhancedStateManager == null) return false;
            return OpenAccessEnhancedStateManager.IsDeleted(this);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void OpenAccessEnhancedMakeDirty(string fieldName) {
            if ((System.Object)OpenAccessEnhancedStateManager == null) return;
            OpenAccessEnhancedStateManager.MakeDirty(this, fieldName);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Telerik.OpenAccess.SPI.IPersistenceManager OpenAccessEnhancedGetPersistenceManager() {
            // Returns null for an instance that is not attached to any state manager.
            if ((System.Object)OpenAccessEnhancedStateManager == null) return null;
            return OpenAccessEnhancedStateManager.GetPersistenceManager(this);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Telerik.OpenAccess.IObjectId OpenAccessEnhancedGetObjectId() {
            // Returns null when unmanaged. This class copies no key fields into ids, so identity
            // is left to the runtime.
            if ((System.Object)OpenAccessEnhancedStateManager == null) return null;
            return OpenAccessEnhancedStateManager.GetObjectId(this);
        }

        #endregion

        #region OpenAccess Enhanced Type

        /// <summary>
        /// No persistent base class contributes slots, so each slot number equals its local field
        /// number, 0 to 3.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private static readonly int OpenAccessEnhancedInheritedFieldCount = 0;

        /// <summary>
        /// Set only through OpenAccessEnhancedReplaceStateManager. It stays null for an instance
        /// created with new and never attached.
        /// </summary>
        [System.NonSerialized]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected Telerik.OpenAccess.SPI.dataobjects.StateManager OpenAccessEnhancedStateManager;

        /// <summary>
        /// Copied from the state manager by OpenAccessEnhancedReplaceFlags. The bool accessors test
        /// this before they consult the state manager.
        /// </summary>
        [System.NonSerialized]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected short OpenAccessEnhancedFlags;



        #region Field "m_HCValues" accessors

        /// <summary>
        /// When a state manager is attached and slot 0 is not loaded yet, GetObjectField supplies
        /// the value, with the current field passed along. Otherwise the field is returned
        /// directly, which is the only path for a transient instance.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static IDictionary<string,double> OpenAccessEnhancedGetm_HCValues(GRAColTargets_p owner) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager sm = owner.OpenAccessEnhancedStateManager;
            if(sm!=null) {
                // Slot index 0 plus an inherited count of 0 gives 0, the number registered for
                // m_HCValues.
                int idx = 0 + OpenAccessEnhancedInheritedFieldCount;
                if (!sm.IsLoaded(owner, idx)) return (IDictionary<string,double>)sm.GetObjectField(owner, idx, owner.m_HCValues);
            }
            return (IDictionary<string,double>)owner.m_HCValues;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_HCValues(GRAColTargets_p owner, IDictionary<string,double> value) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager sm = owner.OpenAccessEnhancedStateManager;
            if(sm!=null) {
                sm.SetObjectField(owner, 0 + OpenAccessEnhancedInheritedFieldCount, owner.m_HCValues, value);
                return;
            }
            owner.m_HCValues = (IDictionary<string,double>)value;
        }
        #endregion
        #region Field "m_HRValues" accessors

        /// <summary>
        /// Same lazy-load pattern as the HC getter, using slot 1.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static IDictionary<string,double> OpenAccessEnhancedGetm_HRValues(GRAColTargets_p owner) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager sm = owner.OpenAccessEnhancedStateManager;
            if(sm!=null) {
                int idx = 1 + OpenAccessEnhancedInheritedFieldCount;
                if (!sm.IsLoaded(owner, idx)) return (IDictionary<string,double>)sm.GetObjectField(owner, idx, owner.m_HRValues);
            }
            return (IDictionary<string,double>)owner.m_HRValues;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_HRValues(GRAColTargets_p owner, IDictionary<string,double> value) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager sm = owner.OpenAccessEnhancedStateManager;
            if(sm!=null) {
                sm.SetObjectField(owner, 1 + OpenAccessEnhancedInheritedFieldCount, owner.m_HRValues, value);
                return;
            }
            owner.m_HRValues = (IDictionary<string,double>)value;
        }
        #endregion
        #region Field "m_SCValues" accessors

        /// <summary>
        /// Same lazy-load pattern as the HC getter, using slot 2.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static IDictionary<string,double> OpenAccessEnhancedGetm_SCValues(GRAColTargets_p owner) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager sm = owner.OpenAccessEnhancedStateManager;
            if(sm!=null) {
                int idx = 2 + OpenAccessEnhancedInheritedFieldCount;
                if (!sm.IsLoaded(owner, idx)) return (IDictionary<string,double>)sm.GetObjectField(owner, idx, owner.m_SCValues);
            }
            return (IDictionary<string,double>)owner.m_SCValues;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_SCValues(GRAColTargets_p owner, IDictionary<string,double> value) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager sm = owner.OpenAccessEnhancedStateManager;
            if(sm!=null) {
                sm.SetObjectField(owner, 2 + OpenAccessEnhancedInheritedFieldCount, owner.m_SCValues, value);
                return;
            }
            owner.m_SCValues = (IDictionary<string,double>)value;
        }
        #endregion
        #region Field "m_autoPaperWhite_ab" accessors

        /// <summary>
        /// Unlike the dictionary getters, this also requires OpenAccessEnhancedFlags to be greater
        /// than 0. With flags of 0 or below, the field is read directly even when a state manager
        /// is attached.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static bool OpenAccessEnhancedGetm_autoPaperWhite_ab(GRAColTargets_p owner) {
            if(owner.OpenAccessEnhancedFlags > 0) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager sm = owner.OpenAccessEnhancedStateManager;
                if(sm!=null) {
                    int idx = 3 + OpenAccessEnhancedInheritedFieldCount;
                    if (!sm.IsLoaded(owner, idx)) return sm.GetField<bool>(owner, idx, owner.m_autoPaperWhite_ab);
                }
            }
            return owner.m_autoPaperWhite_ab;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_autoPaperWhite_ab(GRAColTargets_p owner, bool value) {
            if(owner.OpenAccessEnhancedFlags != 0) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager sm = owner.OpenAccessEnhancedStateManager;
                if(sm!=null) {
                    sm.SetField<bool>(owner, 3 + OpenAccessEnhancedInheritedFieldCount, owner.m_autoPaperWhite_ab, value);
                    return;
                }
            }
            owner.m_autoPaperWhite_ab = (bool)value;
        }
        #endregion

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedReplaceStateManager(Telerik.OpenAccess.SPI.dataobjects.StateManager stateManager) {
            // If a manager is already attached, that manager decides what replaces it through
            // ReplacingStateManager. Otherwise the new one is taken as given.
            if((System.Object)OpenAccessEnhancedStateManager != null) OpenAccessEnhancedStateManager = OpenAccessEnhancedStateManager.ReplacingStateManager(this, stateManager);
            else OpenAccessEnhancedStateManager = stateManager;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedReplaceField(int fieldNumber) {
            // Copies a value from the state manager into the matching field, bypassing the static
            // accessors. Any number outside slots 0 to 3 throws MemberAccessException.
            switch (fieldNumber - OpenAccessEnhancedInheritedFieldCount) {
                case 0:
                    m_HCValues = (IDictionary<string,double>)OpenAccessEnhancedStateManager.ReplacingObjectField(this, fieldNumber);
                    break;
                case 1:
                    m_HRValues = (IDictionary<string,double>)OpenAccessEnhancedStateManager.ReplacingObjectField(this, fieldNumber);
                    break;
                case 2:
                    m_SCValues = (IDictionary<string,double>)OpenAccessEnhancedStateManager.ReplacingObjectField(this, fieldNumber);
                    break;
                case 3:
                    m_autoPaperWhite_ab = OpenAccessEnhancedStateManager.ReplacingField<bool>(this, fieldNumber);
                    break;
                
                default: throw new System.MemberAccessException("Internal error: struct slot access (replaceField_invalidSlotNumber, slot=-1)");
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedProvideField(int fieldNumber) {
            // The reverse of ReplaceField: each field's current value is handed to the state
            // manager. Invalid slot numbers throw in the same way.
            switch (fieldNumber - OpenAccessEnhancedInheritedFieldCount) {
                case 0:
                    OpenAccessEnhancedStateManager.ProvidedObjectField(this, fieldNumber, m_HCValues);
                    break;
                case 1:
                    OpenAccessEnhancedStateManager.ProvidedObjectField(this, fieldNumber, m_HRValues);
                    break;
                case 2:
                    OpenAccessEnhancedStateManager.ProvidedObjectField(this, fieldNumber, m_SCValues);
                    break;
                case 3:
                    OpenAccessEnhancedStateManager.ProvidedField<bool>(this, fieldNumber, m_autoPaperWhite_ab);
                    break;

                default: throw new System.MemberAccessException("Internal error: struct slot access (provideField_invalidSlotNumber, slot=-1)");
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedPreSerialize() {
            // Does nothing for a transient instance.
            if((System.Object)OpenAccessEnhancedStateManager == null) return;
            OpenAccessEnhancedStateManager.PreSerialize(this);
        }


        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedReplaceFlags() {
            // Without a state manager, the flags keep their current value, which is 0 for a new
            // instance.
            if((System.Object)OpenAccessEnhancedStateManager == null) return;
            OpenAccessEnhancedFlags = OpenAccessEnhancedStateManager.ReplacingFlags(this);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedReplaceFields(int[] fieldNumbers) {
            // Processes the numbers in the given order. An invalid number throws partway through,
            // and the fields before it stay replaced.
            for (int i = 0; i < fieldNumbers.Length; i++) {
                OpenAccessEnhancedReplaceField(fieldNumbers[i]);
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedProvideFields(int[] fieldNumbers) {
            // Same order and partial-failure behaviour as OpenAccessEnhancedReplaceFields.
            for (int i = 0; i < fieldNumbers.Length; i++) {
                OpenAccessEnhancedProvideField(fieldNumbers[i]);
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private static Telerik.OpenAccess.SPI.dataobjects.PersistenceCapable OpenAccessEnhancedCreateInstance() {
            // Factory passed to RegisterType so the runtime can build instances without a public
            // constructor call of its own.
            return new PersistentData.GRAColTargets_p();
        }

        /// <summary>
        /// Holds 4, assigned in the static constructor. This count must agree with
        /// OpenAccessEnhancedGetManagedFieldCount and with the cases in both switch statements.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private static readonly int OpenAccessEnhancedSlotCount;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        static GRAColTargets_p() {
            OpenAccessEnhancedSlotCount = 4;
            Telerik.OpenAccess.RT.PersistentClassesRegistry.RegistryFieldInfo[] regFieldInfos = new Telerik.OpenAccess.RT.PersistentClassesRegistry.RegistryFieldInfo[OpenAccessEnhancedSlotCount];
            // GetField looks up the literal field name with NonPublic and Instance binding.
            // Renaming the field without updating this string makes GetField return null. The last
            // argument is the property name stored with the slot.
            regFieldInfos[0] = new Telerik.OpenAccess.RT.PersistentClassesRegistry.RegistryFieldInfo(
                        typeof(GRAColTargets_p).GetField("m_HCValues", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                        false,
                        false,
                        false,
                        "HCValues");
            regFieldInfos[1] = new Telerik.OpenAccess.RT.PersistentClassesRegistry.RegistryFieldInfo(
                        typeof(GRAColTargets_p).GetField("m_HRValues", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                        false,
                        false,
                        false,
                        "HRValues");
            regFieldInfos[2] = new Telerik.OpenAccess.RT.PersistentClassesRegistry.RegistryFieldInfo(
                        typeof(GRAColTargets_p).GetField("m_SCValues", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                        false,
                        false,
                        false,
                        "SCValues");
            // The only entry whose third argument is true. Its registered name is AutoCalcTargets,
            // not the field name.
            regFieldInfos[3] = new Telerik.OpenAccess.RT.PersistentClassesRegistry.RegistryFieldInfo(
                        typeof(GRAColTargets_p).GetField("m_autoPaperWhite_ab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                        false,
                        true,
                        false,
                        "AutoCalcTargets");

            // Registers the slot table and the factory for this type. It runs once, before the
            // first use of GRAColTargets_p.
            Telerik.OpenAccess.RT.PersistentClassesRegistry.RegisterType(typeof(GRAColTargets_p),
                        null,
                        regFieldInfos,
                        null,
                        OpenAccessEnhancedCreateInstance);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static int OpenAccessEnhancedGetManagedFieldCount() {
            // 4 slots plus an inherited count of 0 gives 4.
            return 4 + OpenAccessEnhancedInheritedFieldCount;
        }

        /// <summary>
        /// Empty: the class has no key fields to copy into or out of an object id.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedCopyKeyFieldsToObjectId(Telerik.OpenAccess.IObjectId id) { }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedCopyKeyFieldsFromObjectId(Telerik.OpenAccess.IObjectId id) { }

        /// <summary>
        /// Both overloads return null, since the class defines no id type of its own.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual Telerik.OpenAccess.IObjectId OpenAccessEnhancedNewObjectIdInstance() => null;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual Telerik.OpenAccess.IObjectId OpenAccessEnhancedNewObjectIdInstance(string idString) => null;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual Telerik.OpenAccess.SPI.dataobjects.PersistenceCapable OpenAccessEnhancedNewInstance(Telerik.OpenAccess.SPI.dataobjects.StateManager stateManager, Telerik.OpenAccess.IObjectId id) {
            // The state manager must be attached before ReplaceFlags runs, because ReplaceFlags
            // returns early when no manager is present. The id argument is not used.
            GRAColTargets_p instance = new GRAColTargets_p();
            instance.OpenAccessEnhancedReplaceStateManager(stateManager);
            instance.OpenAccessEnhancedReplaceFlags();
            return instance;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual Telerik.OpenAccess.SPI.dataobjects.PersistenceCapable OpenAccessEnhancedNewInstance(Telerik.OpenAccess.SPI.dataobjects.StateManager stateManager) {
            // Same construction order as the overload above, without an id.
            GRAColTargets_p instance = new GRAColTargets_p();
            instance.OpenAccessEnhancedReplaceStateManager(stateManager);
            instance.OpenAccessEnhancedReplaceFlags();
            return instance;
        }

        #endregion

    }
}
