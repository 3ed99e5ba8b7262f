/*
 * Stores one value of any of ten kinds (int, double, string, DateTime, bool, or a reference to one
 * of four list types or a data dictionary) in a persistent object, with a type code that tells
 * which field holds the current value. Callers store a value through the object constructor or the
 * PersistentValue setter and read it back through the PersistentValue getter, which switches on
 * the type code. Each field read and write goes through a pair of static accessors. These
 * accessors consult the attached Telerik OpenAccess StateManager when one is present, and
 * otherwise use the field directly. The remaining members let the state manager attach itself,
 * move field values in and out by slot number, and create instances, and they register the twelve
 * field slots in the static constructor; those slot numbers must agree across the accessors, the
 * two switches and the registry array.
 */
namespace PersistentData
{
    using System;
    using System.Collections.Generic;
    using SPIFetchRegistry = Telerik.OpenAccess.SPI.FetchRegistry;
    using SPIServedStateManager = Telerik.OpenAccess.SPI.ServedStateManager;
    using SPIVersion = Telerik.OpenAccess.SPI.Version;
    using System.ComponentModel;
    using System.Reflection;
    using Telerik.OpenAccess;
    using Telerik.OpenAccess.SPI.dataobjects;
    using Telerik.OpenAccess.Metadata;
    using Telerik.OpenAccess.RT;
    using static Telerik.OpenAccess.RT.PersistentClassesRegistry;
    
    /// <summary>
    /// Besides the value fields, the state manager reference and the flags held here decide, in
    /// each accessor, whether a field is read or written directly or through OpenAccess.
    /// </summary>
    [Persistent()]
    public class PersistentDataHolder_p : IPersistable_p, PersistenceCapable{
        
        /// <summary>
        /// Holds the value when m_what is 0, and is registered as slot 6, so the type code and the
        /// slot number are separate numberings.
        /// </summary>
        int m_int;
        
        /// <summary>
        /// Holds the value when m_what is 1; slot 4.
        /// </summary>
        double m_double;
        
        /// <summary>
        /// Holds the value when m_what is 2; slot 8, read and written through the string-specific
        /// state manager calls.
        /// </summary>
        string m_string;
        
        /// <summary>
        /// Holds the value when m_what is 9; slot 0, the first entry in the registry's name order.
        /// </summary>
        bool m_bool;
        
        /// <summary>
        /// Referenced when m_what is 4; slot 1, handled by the object-field accessors, which do not
        /// look at OpenAccessEnhancedFlags.
        /// </summary>
        [DependAttribute()]
        BoolList_p m_boolList;
        
        /// <summary>
        /// Referenced when m_what is 5; slot 5.
        /// </summary>
        [DependAttribute()]
        DoubleList_p m_doubleList;
        
        /// <summary>
        /// Referenced when m_what is 6; slot 7.
        /// </summary>
        [DependAttribute()]
        IntegerList_p m_intList;
        
        /// <summary>
        /// Referenced when m_what is 7; slot 9.
        /// </summary>
        [DependAttribute()]
        StringList_p m_stringList;
        
        /// <summary>
        /// Referenced when m_what is 8; slot 2.
        /// </summary>
        [DependAttribute()]
        DataDictionary_p m_dataDict;
        
        /// <summary>
        /// Added to each hard-coded slot offset. Nothing in this class assigns it, so as a static
        /// readonly int it stays 0 and each slot number equals its offset, for example 10 for
        /// m_treeID.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        static readonly int OpenAccessEnhancedInheritedFieldCount;

        /// <summary>
        /// Null until OpenAccessEnhancedReplaceStateManager runs. While it is null, the accessors
        /// read and write the raw fields and the status queries report false. It is marked
        /// NonSerialized.
        /// </summary>
        [NonSerializedAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        protected StateManager OpenAccessEnhancedStateManager;

        /// <summary>
        /// Set only by OpenAccessEnhancedReplaceFlags. Primitive and string getters go to the state
        /// manager only when this is greater than 0, while their setters do so whenever it is
        /// non-zero, so a negative value routes writes but not reads to the manager; list and
        /// dictionary accessors ignore it.
        /// </summary>
        [NonSerializedAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        protected short OpenAccessEnhancedFlags;

        /// <summary>
        /// Set to 12 in the static constructor, the same as the number of registered fields and the
        /// value OpenAccessEnhancedGetManagedFieldCount returns.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        static readonly int OpenAccessEnhancedSlotCount;

        /// <summary>
        /// Goes through the slot-10 accessors so an attached state manager sees reads and writes of
        /// m_treeID; clone assigns it first on the copy.
        /// </summary>
        public int TreeID {
            get {
                return OpenAccessEnhancedGetm_treeID(this);
            }
            set {
                OpenAccessEnhancedSetm_treeID(this, value);
            }
        }
        
        /// <summary>
        /// True once a recognised value has been stored, because the constructor and the
        /// PersistentValue setter write codes 0 to 9. m_what starts at -1, so a holder built with
        /// no argument, null or an unsupported type reports false until a supported value is
        /// assigned.
        /// </summary>
        public bool DataIsCommonType {
            get {
                return (OpenAccessEnhancedGetm_what(this) >= 0);
            }
        }
        /// <summary>
        /// Stays -1 until TreeID is assigned, as clone does for its copy.
        /// </summary>
        int m_treeID = -1;
        
        /// <summary> 
        /// type of data 
        /// 0: int
        /// 1: double
        /// 2: string
        /// 3: DateTime
        /// 4: BoolList
        /// 5: DoubleList
        /// 6: IntegerList
        /// 7: StringList
        /// 8: DataDict
        /// 9: bool
        /// </summary>
        short m_what = -1;
        
        /// <summary>
        /// Each new instance starts with the time it was built, so a holder that never stored a
        /// DateTime still has a non-default m_dateTime, and clone carries that time over.
        /// </summary>
        System.DateTime m_dateTime = System.DateTime.Now;
        
        /// <summary>
        /// Leaves m_what at -1 with no state manager attached; the OpenAccess factories below use
        /// this constructor before attaching a manager.
        /// </summary>
        public PersistentDataHolder_p() {
        }
        
        /// <summary>
        /// Tests the boxed object against each supported type in turn and stores it in the matching
        /// field with its code, and the first match wins. Null or any other type, such as a boxed
        /// long or float, fails every test and leaves the holder empty with m_what -1. Here the
        /// code is written before the value, the reverse of the order in the PersistentValue
        /// setter.
        /// </summary>
        public PersistentDataHolder_p(object o) {
            if ((o is int)) {
                OpenAccessEnhancedSetm_what(this, ((short)(0)));
                OpenAccessEnhancedSetm_int(this, ((int)(o)));
                return;
            }
            if ((o is double)) {
                OpenAccessEnhancedSetm_what(this, ((short)(1)));
                OpenAccessEnhancedSetm_double(this, ((double)(o)));
                return;
            }
            if ((o is string)) {
                OpenAccessEnhancedSetm_what(this, ((short)(2)));
                OpenAccessEnhancedSetm_string(this, ((string)(o)));
                return;
            }
            if ((o is System.DateTime)) {
                OpenAccessEnhancedSetm_what(this, ((short)(3)));
                OpenAccessEnhancedSetm_dateTime(this, ((System.DateTime)(o)));
                return;
            }
            if ((o is BoolList_p)) {
                OpenAccessEnhancedSetm_what(this, ((short)(4)));
                OpenAccessEnhancedSetm_boolList(this, ((BoolList_p)(o)));
                return;
            }
            if ((o is DoubleList_p)) {
                OpenAccessEnhancedSetm_what(this, ((short)(5)));
                OpenAccessEnhancedSetm_doubleList(this, ((DoubleList_p)(o)));
                return;
            }
            if ((o is IntegerList_p)) {
                OpenAccessEnhancedSetm_what(this, ((short)(6)));
                OpenAccessEnhancedSetm_intList(this, ((IntegerList_p)(o)));
                return;
            }
            if ((o is StringList_p)) {
                OpenAccessEnhancedSetm_what(this, ((short)(7)));
                OpenAccessEnhancedSetm_stringList(this, ((StringList_p)(o)));
                return;
            }
            if ((o is DataDictionary_p)) {
                OpenAccessEnhancedSetm_what(this, ((short)(8)));
                OpenAccessEnhancedSetm_dataDict(this, ((DataDictionary_p)(o)));
                return;
            }
            if ((o is bool)) {
                OpenAccessEnhancedSetm_what(this, ((short)(9)));
                OpenAccessEnhancedSetm_bool(this, ((bool)(o)));
                return;
            }
        }
        
        /// <summary>
        /// Returns the field selected by m_what, boxing value types; for example, m_what 3 returns
        /// m_dateTime as a boxed DateTime. Any code outside 0 to 9, including the initial -1,
        /// returns null.
        /// </summary>
        public object PersistentValue {
            get {
                // Reads the code once through its accessor, so each call consults the state
                // manager for it only one time.
                short loc_enh_what = OpenAccessEnhancedGetm_what(this);
                if ((loc_enh_what == ((short)(0)))) {
                    return OpenAccessEnhancedGetm_int(this);
                }
                if ((loc_enh_what == ((short)(1)))) {
                    return OpenAccessEnhancedGetm_double(this);
                }
                if ((loc_enh_what == ((short)(2)))) {
                    return OpenAccessEnhancedGetm_string(this);
                }
                if ((loc_enh_what == ((short)(3)))) {
                    return OpenAccessEnhancedGetm_dateTime(this);
                }
                if ((loc_enh_what == ((short)(4)))) {
                    return OpenAccessEnhancedGetm_boolList(this);
                }
                if ((loc_enh_what == ((short)(5)))) {
                    return OpenAccessEnhancedGetm_doubleList(this);
                }
                if ((loc_enh_what == ((short)(6)))) {
                    return OpenAccessEnhancedGetm_intList(this);
                }
                if ((loc_enh_what == ((short)(7)))) {
                    return OpenAccessEnhancedGetm_stringList(this);
                }
                if ((loc_enh_what == ((short)(8)))) {
                    return OpenAccessEnhancedGetm_dataDict(this);
                }
                if ((loc_enh_what == ((short)(9)))) {
                    return OpenAccessEnhancedGetm_bool(this);
                }
                return null;
            }
            // Uses the same type tests as the constructor but writes the value before the code.
            // Older fields are not cleared: after storing 5 and then "a", m_int still holds 5
            // while m_what is 2, so the getter returns "a" and clone still copies the 5. Null or
            // an unsupported type returns without changing anything.
            set {
                if ((value is int)) {
                    OpenAccessEnhancedSetm_int(this, ((int)(value)));
                    OpenAccessEnhancedSetm_what(this, ((short)(0)));
                    return;
                }
                if ((value is double)) {
                    OpenAccessEnhancedSetm_double(this, ((double)(value)));
                    OpenAccessEnhancedSetm_what(this, ((short)(1)));
                    return;
                }
                if ((value is string)) {
                    OpenAccessEnhancedSetm_string(this, ((string)(value)));
                    OpenAccessEnhancedSetm_what(this, ((short)(2)));
                    return;
                }
                if ((value is System.DateTime)) {
                    OpenAccessEnhancedSetm_dateTime(this, ((System.DateTime)(value)));
                    OpenAccessEnhancedSetm_what(this, ((short)(3)));
                    return;
                }
                if ((value is BoolList_p)) {
                    OpenAccessEnhancedSetm_boolList(this, ((BoolList_p)(value)));
                    OpenAccessEnhancedSetm_what(this, ((short)(4)));
                    return;
                }
                if ((value is DoubleList_p)) {
                    OpenAccessEnhancedSetm_doubleList(this, ((DoubleList_p)(value)));
                    OpenAccessEnhancedSetm_what(this, ((short)(5)));
                    return;
                }
                if ((value is IntegerList_p)) {
                    OpenAccessEnhancedSetm_intList(this, ((IntegerList_p)(value)));
                    OpenAccessEnhancedSetm_what(this, ((short)(6)));
                    return;
                }
                if ((value is StringList_p)) {
                    OpenAccessEnhancedSetm_stringList(this, ((StringList_p)(value)));
                    OpenAccessEnhancedSetm_what(this, ((short)(7)));
                    return;
                }
                if ((value is DataDictionary_p)) {
                    OpenAccessEnhancedSetm_dataDict(this, ((DataDictionary_p)(value)));
                    OpenAccessEnhancedSetm_what(this, ((short)(8)));
                    return;
                }
                if ((value is bool)) {
                    OpenAccessEnhancedSetm_bool(this, ((bool)(value)));
                    OpenAccessEnhancedSetm_what(this, ((short)(9)));
                    return;
                }
            }
        }
        
        /// <summary>
        /// Builds a fresh holder with no state manager, so each setter below writes straight into
        /// its fields. Scalars, the string and the type code are copied as they are. Each non-null
        /// list or dictionary is replaced by the result of its own clone(true, treeID), and null
        /// ones stay null. The copy's TreeID is the argument, not this holder's.
        /// </summary>
        public IPersistable_p clone(bool cloneChildren, int treeID) {
            PersistentDataHolder_p pdShortcut = new PersistentDataHolder_p();
            pdShortcut.TreeID = treeID;
            OpenAccessEnhancedSetm_what(pdShortcut, OpenAccessEnhancedGetm_what(this));
            OpenAccessEnhancedSetm_int(pdShortcut, OpenAccessEnhancedGetm_int(this));
            // Copies the list reference first. When it is non-null, the later cloning step
            // overwrites it with a cloned list, so the copy does not keep this reference.
            OpenAccessEnhancedSetm_intList(pdShortcut, OpenAccessEnhancedGetm_intList(this));
            OpenAccessEnhancedSetm_double(pdShortcut, OpenAccessEnhancedGetm_double(this));
            OpenAccessEnhancedSetm_dateTime(pdShortcut, OpenAccessEnhancedGetm_dateTime(this));
            OpenAccessEnhancedSetm_string(pdShortcut, OpenAccessEnhancedGetm_string(this));
            OpenAccessEnhancedSetm_bool(pdShortcut, OpenAccessEnhancedGetm_bool(this));
            // Casts the IPersistable_p returned by clone back to the concrete list type; a clone
            // of any other type would make the cast throw InvalidCastException.
            if ((OpenAccessEnhancedGetm_boolList(this) != null)) {
                OpenAccessEnhancedSetm_boolList(pdShortcut, ((BoolList_p)(OpenAccessEnhancedGetm_boolList(this).clone(true, treeID))));
            }
            if ((OpenAccessEnhancedGetm_doubleList(this) != null)) {
                OpenAccessEnhancedSetm_doubleList(pdShortcut, ((DoubleList_p)(OpenAccessEnhancedGetm_doubleList(this).clone(true, treeID))));
            }
            if ((OpenAccessEnhancedGetm_intList(this) != null)) {
                OpenAccessEnhancedSetm_intList(pdShortcut, ((IntegerList_p)(OpenAccessEnhancedGetm_intList(this).clone(true, treeID))));
            }
            if ((OpenAccessEnhancedGetm_stringList(this) != null)) {
                OpenAccessEnhancedSetm_stringList(pdShortcut, ((StringList_p)(OpenAccessEnhancedGetm_stringList(this).clone(true, treeID))));
            }
            if ((OpenAccessEnhancedGetm_dataDict(this) != null)) {
                OpenAccessEnhancedSetm_dataDict(pdShortcut, ((DataDictionary_p)(OpenAccessEnhancedGetm_dataDict(this).clone(true, treeID))));
            }
            return pdShortcut;
        }
        
        /// <summary>
        /// Removes this object from the scope returned by ObjectScopeProvider.ObjectScope; the
        /// result is true whenever Remove returns without throwing.
        /// </summary>
        public bool removeFromDataBase() {
            Telerik.OpenAccess.IObjectContext scope = ObjectScopeProvider.ObjectScope();
            scope.Remove(this);
            return true;
        }
        
        /// <summary>
        /// This and the following status queries answer false, and the two lookups after them
        /// return null, when no state manager is attached; otherwise each forwards to the manager
        /// with this object.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool OpenAccessEnhancedIsPersistent() {
            if ((this.OpenAccessEnhancedStateManager == null)) {
                return false;
            }
            return this.OpenAccessEnhancedStateManager.IsPersistent(this);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool OpenAccessEnhancedIsTransactional() {
            if ((this.OpenAccessEnhancedStateManager == null)) {
                return false;
            }
            return this.OpenAccessEnhancedStateManager.IsTransactional(this);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool OpenAccessEnhancedIsNew() {
            if ((this.OpenAccessEnhancedStateManager == null)) {
                return false;
            }
            return this.OpenAccessEnhancedStateManager.IsNew(this);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool OpenAccessEnhancedIsDirty(string fieldName) {
            if ((this.OpenAccessEnhancedStateManager == null)) {
                return false;
            }
            return this.OpenAccessEnhancedStateManager.IsDirty(this, fieldName);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool OpenAccessEnhancedIsDeleted() {
            if ((this.OpenAccessEnhancedStateManager == null)) {
                return false;
            }
            return this.OpenAccessEnhancedStateManager.IsDeleted(this);
        }
        
        /// <summary>
        /// Without a state manager nothing is recorded, so changes to a detached object are not
        /// marked dirty here.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public void OpenAccessEnhancedMakeDirty(string fieldName) {
            if ((this.OpenAccessEnhancedStateManager == null)) {
                return;
            }
            this.OpenAccessEnhancedStateManager.MakeDirty(this, fieldName);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public Telerik.OpenAccess.SPI.IPersistenceManager OpenAccessEnhancedGetPersistenceManager() {
            if ((this.OpenAccessEnhancedStateManager == null)) {
                return null;
            }
            return this.OpenAccessEnhancedStateManager.GetPersistenceManager(this);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public IObjectId OpenAccessEnhancedGetObjectId() {
            if ((this.OpenAccessEnhancedStateManager == null)) {
                return null;
            }
            return this.OpenAccessEnhancedStateManager.GetObjectId(this);
        }
        
        /// <summary>
        /// This getter pattern is repeated for each scalar, DateTime and string slot. Only with
        /// positive flags and an attached manager does it ask IsLoaded for slot 0 plus the
        /// inherited count. Only for an unloaded slot does it return what GetField gives, passing
        /// the current in-memory value; otherwise it returns the field.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool OpenAccessEnhancedGetm_bool(PersistentDataHolder_p owner) {
            if ((0 < owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    int slot = (0 + OpenAccessEnhancedInheritedFieldCount);
                    if ((smLocal.IsLoaded(owner, slot) == false)) {
                        return smLocal.GetField(owner, slot, owner.m_bool);
                    }
                }
            }
            return owner.m_bool;
        }
        
        /// <summary>
        /// This setter pattern is shared by the scalar slots. With non-zero flags and a manager,
        /// the manager receives the slot, the old value and the new value, and this method returns
        /// without assigning the field itself. Without either, the value is assigned directly.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_bool(PersistentDataHolder_p owner, bool value) {
            if ((0 != owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    smLocal.SetField(owner, (0 + OpenAccessEnhancedInheritedFieldCount), owner.m_bool, value);
                    return;
                }
            }
            owner.m_bool = value;
        }
        
        /// <summary>
        /// This getter pattern is used by the four lists and the dictionary. Unlike the primitive
        /// getters it skips the flags check, so any attached manager is asked IsLoaded and, for an
        /// unloaded slot, GetObjectField supplies the reference, which is cast back to the field's
        /// type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BoolList_p OpenAccessEnhancedGetm_boolList(PersistentDataHolder_p owner) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
            if ((smLocal != null)) {
                int slot = (1 + OpenAccessEnhancedInheritedFieldCount);
                if ((smLocal.IsLoaded(owner, slot) == false)) {
                    return ((BoolList_p)(smLocal.GetObjectField(owner, slot, owner.m_boolList)));
                }
            }
            return owner.m_boolList;
        }
        
        /// <summary>
        /// This setter pattern is used for object fields. Any attached manager gets SetObjectField
        /// with the old and new reference, and this method leaves the field alone; only with no
        /// manager is the reference stored here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_boolList(PersistentDataHolder_p owner, BoolList_p value) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
            if ((smLocal != null)) {
                smLocal.SetObjectField(owner, (1 + OpenAccessEnhancedInheritedFieldCount), owner.m_boolList, value);
                return;
            }
            owner.m_boolList = value;
        }
        
        /// <summary>
        /// Dictionary reference at slot 2, returned by PersistentValue for code 8.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static DataDictionary_p OpenAccessEnhancedGetm_dataDict(PersistentDataHolder_p owner) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
            if ((smLocal != null)) {
                int slot = (2 + OpenAccessEnhancedInheritedFieldCount);
                if ((smLocal.IsLoaded(owner, slot) == false)) {
                    return ((DataDictionary_p)(smLocal.GetObjectField(owner, slot, owner.m_dataDict)));
                }
            }
            return owner.m_dataDict;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_dataDict(PersistentDataHolder_p owner, DataDictionary_p value) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
            if ((smLocal != null)) {
                smLocal.SetObjectField(owner, (2 + OpenAccessEnhancedInheritedFieldCount), owner.m_dataDict, value);
                return;
            }
            owner.m_dataDict = value;
        }
        
        /// <summary>
        /// DateTime goes through the generic GetField path at slot 3, like the other value types.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static System.DateTime OpenAccessEnhancedGetm_dateTime(PersistentDataHolder_p owner) {
            if ((0 < owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    int slot = (3 + OpenAccessEnhancedInheritedFieldCount);
                    if ((smLocal.IsLoaded(owner, slot) == false)) {
                        return smLocal.GetField(owner, slot, owner.m_dateTime);
                    }
                }
            }
            return owner.m_dateTime;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_dateTime(PersistentDataHolder_p owner, System.DateTime value) {
            if ((0 != owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    smLocal.SetField(owner, (3 + OpenAccessEnhancedInheritedFieldCount), owner.m_dateTime, value);
                    return;
                }
            }
            owner.m_dateTime = value;
        }
        
        /// <summary>
        /// Double at slot 4, returned by PersistentValue for code 1.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static double OpenAccessEnhancedGetm_double(PersistentDataHolder_p owner) {
            if ((0 < owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    int slot = (4 + OpenAccessEnhancedInheritedFieldCount);
                    if ((smLocal.IsLoaded(owner, slot) == false)) {
                        return smLocal.GetField(owner, slot, owner.m_double);
                    }
                }
            }
            return owner.m_double;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_double(PersistentDataHolder_p owner, double value) {
            if ((0 != owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    smLocal.SetField(owner, (4 + OpenAccessEnhancedInheritedFieldCount), owner.m_double, value);
                    return;
                }
            }
            owner.m_double = value;
        }
        
        /// <summary>
        /// Double list at slot 5, which is also its type code.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static DoubleList_p OpenAccessEnhancedGetm_doubleList(PersistentDataHolder_p owner) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
            if ((smLocal != null)) {
                int slot = (5 + OpenAccessEnhancedInheritedFieldCount);
                if ((smLocal.IsLoaded(owner, slot) == false)) {
                    return ((DoubleList_p)(smLocal.GetObjectField(owner, slot, owner.m_doubleList)));
                }
            }
            return owner.m_doubleList;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_doubleList(PersistentDataHolder_p owner, DoubleList_p value) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
            if ((smLocal != null)) {
                smLocal.SetObjectField(owner, (5 + OpenAccessEnhancedInheritedFieldCount), owner.m_doubleList, value);
                return;
            }
            owner.m_doubleList = value;
        }
        
        /// <summary>
        /// Int at slot 6; a PersistentValue read with code 0 ends here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static int OpenAccessEnhancedGetm_int(PersistentDataHolder_p owner) {
            if ((0 < owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    int slot = (6 + OpenAccessEnhancedInheritedFieldCount);
                    if ((smLocal.IsLoaded(owner, slot) == false)) {
                        return smLocal.GetField(owner, slot, owner.m_int);
                    }
                }
            }
            return owner.m_int;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_int(PersistentDataHolder_p owner, int value) {
            if ((0 != owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    smLocal.SetField(owner, (6 + OpenAccessEnhancedInheritedFieldCount), owner.m_int, value);
                    return;
                }
            }
            owner.m_int = value;
        }
        
        /// <summary>
        /// Integer list at slot 7, reached by type code 6.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IntegerList_p OpenAccessEnhancedGetm_intList(PersistentDataHolder_p owner) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
            if ((smLocal != null)) {
                int slot = (7 + OpenAccessEnhancedInheritedFieldCount);
                if ((smLocal.IsLoaded(owner, slot) == false)) {
                    return ((IntegerList_p)(smLocal.GetObjectField(owner, slot, owner.m_intList)));
                }
            }
            return owner.m_intList;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_intList(PersistentDataHolder_p owner, IntegerList_p value) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
            if ((smLocal != null)) {
                smLocal.SetObjectField(owner, (7 + OpenAccessEnhancedInheritedFieldCount), owner.m_intList, value);
                return;
            }
            owner.m_intList = value;
        }
        
        /// <summary>
        /// The only getter that uses GetStringField, at slot 8. Its setter uses SetStringField in
        /// the same way, matching ReplacingStringField and ProvidedStringField in the two switches.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string OpenAccessEnhancedGetm_string(PersistentDataHolder_p owner) {
            if ((0 < owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    int slot = (8 + OpenAccessEnhancedInheritedFieldCount);
                    if ((smLocal.IsLoaded(owner, slot) == false)) {
                        return smLocal.GetStringField(owner, slot, owner.m_string);
                    }
                }
            }
            return owner.m_string;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_string(PersistentDataHolder_p owner, string value) {
            if ((0 != owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    smLocal.SetStringField(owner, (8 + OpenAccessEnhancedInheritedFieldCount), owner.m_string, value);
                    return;
                }
            }
            owner.m_string = value;
        }
        
        /// <summary>
        /// String list at slot 9, reached by type code 7.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static StringList_p OpenAccessEnhancedGetm_stringList(PersistentDataHolder_p owner) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
            if ((smLocal != null)) {
                int slot = (9 + OpenAccessEnhancedInheritedFieldCount);
                if ((smLocal.IsLoaded(owner, slot) == false)) {
                    return ((StringList_p)(smLocal.GetObjectField(owner, slot, owner.m_stringList)));
                }
            }
            return owner.m_stringList;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_stringList(PersistentDataHolder_p owner, StringList_p value) {
            Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
            if ((smLocal != null)) {
                smLocal.SetObjectField(owner, (9 + OpenAccessEnhancedInheritedFieldCount), owner.m_stringList, value);
                return;
            }
            owner.m_stringList = value;
        }
        
        /// <summary>
        /// Tree id at slot 10; within this class it is read through the TreeID property.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static int OpenAccessEnhancedGetm_treeID(PersistentDataHolder_p owner) {
            if ((0 < owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    int slot = (10 + OpenAccessEnhancedInheritedFieldCount);
                    if ((smLocal.IsLoaded(owner, slot) == false)) {
                        return smLocal.GetField(owner, slot, owner.m_treeID);
                    }
                }
            }
            return owner.m_treeID;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_treeID(PersistentDataHolder_p owner, int value) {
            if ((0 != owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    smLocal.SetField(owner, (10 + OpenAccessEnhancedInheritedFieldCount), owner.m_treeID, value);
                    return;
                }
            }
            owner.m_treeID = value;
        }
        
        /// <summary>
        /// Type code at slot 11, read by DataIsCommonType and the PersistentValue getter.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static short OpenAccessEnhancedGetm_what(PersistentDataHolder_p owner) {
            if ((0 < owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    int slot = (11 + OpenAccessEnhancedInheritedFieldCount);
                    if ((smLocal.IsLoaded(owner, slot) == false)) {
                        return smLocal.GetField(owner, slot, owner.m_what);
                    }
                }
            }
            return owner.m_what;
        }
        
        /// <summary>
        /// The constructor, the PersistentValue setter and clone all change the type code through
        /// this setter.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenAccessEnhancedSetm_what(PersistentDataHolder_p owner, short value) {
            if ((0 != owner.OpenAccessEnhancedFlags)) {
                Telerik.OpenAccess.SPI.dataobjects.StateManager smLocal = owner.OpenAccessEnhancedStateManager;
                if ((smLocal != null)) {
                    smLocal.SetField(owner, (11 + OpenAccessEnhancedInheritedFieldCount), owner.m_what, value);
                    return;
                }
            }
            owner.m_what = value;
        }
        
        /// <summary>
        /// Stores the new manager when none is attached. With one already attached, the current
        /// manager decides through ReplacingStateManager and its return value becomes the stored
        /// reference, so whether the reference changes, including to null, depends on that call.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedReplaceStateManager(StateManager stateManager) {
            if ((this.OpenAccessEnhancedStateManager != null)) {
                this.OpenAccessEnhancedStateManager = this.OpenAccessEnhancedStateManager.ReplacingStateManager(this, stateManager);
            }
            else {
                this.OpenAccessEnhancedStateManager = stateManager;
            }

        }
        
        /// <summary>
        /// Writes the value the state manager hands back straight into the raw field, bypassing the
        /// accessors so no SetField call goes back to the manager. Case numbers are slot numbers
        /// minus the inherited count and must match the accessor offsets and the static
        /// constructor's array; for instance, fieldNumber 11 with a count of 0 loads m_what. Other
        /// numbers throw MemberAccessException. A manager must be attached, since it is
        /// dereferenced unconditionally.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedReplaceField(int fieldNumber) {
            switch ((fieldNumber - OpenAccessEnhancedInheritedFieldCount)) {
                case 0:
                    this.m_bool = this.OpenAccessEnhancedStateManager.ReplacingField<bool>(this, fieldNumber);
                    return;
                case 1:
                    this.m_boolList = ((BoolList_p)(this.OpenAccessEnhancedStateManager.ReplacingObjectField(this, fieldNumber)));
                    return;
                case 2:
                    this.m_dataDict = ((DataDictionary_p)(this.OpenAccessEnhancedStateManager.ReplacingObjectField(this, fieldNumber)));
                    return;
                case 3:
                    this.m_dateTime = this.OpenAccessEnhancedStateManager.ReplacingField<System.DateTime>(this, fieldNumber);
                    return;
                case 4:
                    this.m_double = this.OpenAccessEnhancedStateManager.ReplacingField<double>(this, fieldNumber);
                    return;
                case 5:
                    this.m_doubleList = ((DoubleList_p)(this.OpenAccessEnhancedStateManager.ReplacingObjectField(this, fieldNumber)));
                    return;
                case 6:
                    this.m_int = this.OpenAccessEnhancedStateManager.ReplacingField<int>(this, fieldNumber);
                    return;
                case 7:
                    this.m_intList = ((IntegerList_p)(this.OpenAccessEnhancedStateManager.ReplacingObjectField(this, fieldNumber)));
                    return;
                case 8:
                    this.m_string = this.OpenAccessEnhancedStateManager.ReplacingStringField(this, fieldNumber);
                    return;
                case 9:
                    this.m_stringList = ((StringList_p)(this.OpenAccessEnhancedStateManager.ReplacingObjectField(this, fieldNumber)));
                    return;
                case 10:
                    this.m_treeID = this.OpenAccessEnhancedStateManager.ReplacingField<int>(this, fieldNumber);
                    return;
                case 11:
                    this.m_what = this.OpenAccessEnhancedStateManager.ReplacingField<short>(this, fieldNumber);
                    return;
                default:
                    throw new System.MemberAccessException("Internal error: struct slot access (replaceField_invalidSlotNumber, slot=-1)");
            }

        }
        
        /// <summary>
        /// Works in the opposite direction to OpenAccessEnhancedReplaceField: it hands the raw
        /// value of the given slot to the state manager, with the same slot numbering and the same
        /// exception for unknown numbers. It also needs an attached manager.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedProvideField(int fieldNumber) {
            switch ((fieldNumber - OpenAccessEnhancedInheritedFieldCount)) {
                case 0:
                    this.OpenAccessEnhancedStateManager.ProvidedField(this, fieldNumber, this.m_bool);
                    return;
                case 1:
                    this.OpenAccessEnhancedStateManager.ProvidedObjectField(this, fieldNumber, this.m_boolList);
                    return;
                case 2:
                    this.OpenAccessEnhancedStateManager.ProvidedObjectField(this, fieldNumber, this.m_dataDict);
                    return;
                case 3:
                    this.OpenAccessEnhancedStateManager.ProvidedField(this, fieldNumber, this.m_dateTime);
                    return;
                case 4:
                    this.OpenAccessEnhancedStateManager.ProvidedField(this, fieldNumber, this.m_double);
                    return;
                case 5:
                    this.OpenAccessEnhancedStateManager.ProvidedObjectField(this, fieldNumber, this.m_doubleList);
                    return;
                case 6:
                    this.OpenAccessEnhancedStateManager.ProvidedField(this, fieldNumber, this.m_int);
                    return;
                case 7:
                    this.OpenAccessEnhancedStateManager.ProvidedObjectField(this, fieldNumber, this.m_intList);
                    return;
                case 8:
                    this.OpenAccessEnhancedStateManager.ProvidedStringField(this, fieldNumber, this.m_string);
                    return;
                case 9:
                    this.OpenAccessEnhancedStateManager.ProvidedObjectField(this, fieldNumber, this.m_stringList);
                    return;
                case 10:
                    this.OpenAccessEnhancedStateManager.ProvidedField(this, fieldNumber, this.m_treeID);
                    return;
                case 11:
                    this.OpenAccessEnhancedStateManager.ProvidedField(this, fieldNumber, this.m_what);
                    return;
                default:
                    throw new System.MemberAccessException("Internal error: struct slot access (provideField_invalidSlotNumber, slot=-1)");
            }

        }
        
        /// <summary>
        /// Lets an attached manager act before serialization; with none attached it returns at
        /// once.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedPreSerialize() {
            if ((this.OpenAccessEnhancedStateManager == null)) {
                return;
            }
            this.OpenAccessEnhancedStateManager.PreSerialize(this);
        }
        
        /// <summary>
        /// Flags come only from the manager. With none attached they keep their current value, 0
        /// for a new instance, which makes the primitive accessors use the fields directly.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedReplaceFlags() {
            if ((this.OpenAccessEnhancedStateManager == null)) {
                return;
            }
            this.OpenAccessEnhancedFlags = this.OpenAccessEnhancedStateManager.ReplacingFlags(this);
        }
        
        /// <summary>
        /// Applies OpenAccessEnhancedReplaceField to each number in array order. An empty array
        /// does nothing, and a null array throws at Length. An unknown number throws after the
        /// earlier entries have already been written.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedReplaceFields(int[] fieldNumbers) {
            for (int i = 0; (i < fieldNumbers.Length); i = (i + 1)) {
                this.OpenAccessEnhancedReplaceField(fieldNumbers[i]);
            }
        }
        
        /// <summary>
        /// Provides each listed slot in array order, with the same empty, null and unknown-number
        /// behaviour as OpenAccessEnhancedReplaceFields.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedProvideFields(int[] fieldNumbers) {
            for (int i = 0; (i < fieldNumbers.Length); i = (i + 1)) {
                this.OpenAccessEnhancedProvideField(fieldNumbers[i]);
            }
        }
        
        /// <summary>
        /// Passed to the registry as the CreateInstance delegate; it returns a holder with no
        /// manager and m_what -1.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        static PersistenceCapable OpenAccessEnhancedCreateInstance() {
            return new PersistentDataHolder_p();
        }
        
        /// <summary>
        /// Registers the twelve managed fields with PersistentClassesRegistry. Each array index is
        /// the slot number used by the accessors and the switches. Fields are found by name through
        /// reflection, so renaming a field without updating its string makes GetField return null
        /// for that entry. The third argument is true for the value, DateTime and string fields and
        /// false for the list and dictionary references.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        static PersistentDataHolder_p() {
            OpenAccessEnhancedSlotCount = 12;
            RegistryFieldInfo[] fieldInfo_loc = new RegistryFieldInfo[12];
            fieldInfo_loc[0] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_bool", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, true, false, null);
            fieldInfo_loc[1] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_boolList", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, false, false, null);
            fieldInfo_loc[2] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_dataDict", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, false, false, null);
            fieldInfo_loc[3] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_dateTime", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, true, false, null);
            fieldInfo_loc[4] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_double", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, true, false, null);
            fieldInfo_loc[5] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_doubleList", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, false, false, null);
            fieldInfo_loc[6] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_int", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, true, false, null);
            fieldInfo_loc[7] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_intList", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, false, false, null);
            fieldInfo_loc[8] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_string", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, true, false, null);
            fieldInfo_loc[9] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_stringList", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, false, false, null);
            // Only these last two entries carry a string, the names of the properties TreeID and
            // DataIsCommonType that read these fields.
            fieldInfo_loc[10] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_treeID", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, true, false, "TreeID");
            fieldInfo_loc[11] = new RegistryFieldInfo(typeof(PersistentDataHolder_p).GetField("m_what", (BindingFlags.NonPublic  
                            | BindingFlags.Instance)), false, true, false, "DataIsCommonType");
            // No base or extending persistent type is passed, which agrees with an inherited field
            // count of 0.
            Type extendingClassType_loc = null;
            Type baseClassType_loc = null;
            PersistentClassesRegistry.RegisterType(typeof(PersistentDataHolder_p), baseClassType_loc, fieldInfo_loc, extendingClassType_loc, new CreateInstance(OpenAccessEnhancedCreateInstance));
        }
        
        ///<summary>
        ///Auto generated for the "managed by weaver" implementation track.
        ///</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static int OpenAccessEnhancedGetManagedFieldCount() {
            // Adds this class's own 12 slots to the inherited count, which is 0 here, giving 12.
            return (12 + OpenAccessEnhancedInheritedFieldCount);
        }
        
        /// <summary>
        /// No key fields are copied in either direction, and together with
        /// OpenAccessEnhancedNewObjectIdInstance returning null, this class builds no identity
        /// object of its own.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedCopyKeyFieldsToObjectId(IObjectId id) {
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OpenAccessEnhancedCopyKeyFieldsFromObjectId(IObjectId id) {
        }
        
        /// <summary>
        /// Both overloads return null whatever the input.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual IObjectId OpenAccessEnhancedNewObjectIdInstance() {
            return null;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual IObjectId OpenAccessEnhancedNewObjectIdInstance(string idString) {
            return null;
        }
        
        /// <summary>
        /// Attaches the manager before asking for flags, because OpenAccessEnhancedReplaceFlags
        /// returns early while no manager is attached. Swapping the two calls would leave the flags
        /// at 0 and make the primitive accessors bypass the manager.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual PersistenceCapable OpenAccessEnhancedNewInstance(StateManager stateManager, IObjectId id) {
            PersistentDataHolder_p result = new PersistentDataHolder_p();
            result.OpenAccessEnhancedReplaceStateManager(stateManager);
            result.OpenAccessEnhancedReplaceFlags();
            return result;
        }

        /// <summary>
        /// Follows the same steps as the overload above: create a new holder, attach the manager,
        /// then read the flags from it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual PersistenceCapable OpenAccessEnhancedNewInstance(StateManager stateManager) {
            PersistentDataHolder_p result = new PersistentDataHolder_p();
            result.OpenAccessEnhancedReplaceStateManager(stateManager);
            result.OpenAccessEnhancedReplaceFlags();
            return result;
        }
    }
}
