/*
 * Holds one unit's persisted ink settings: density and Lab targets, tolerances, dot gain values
 * and target-set ids. Each scalar target also pushes its value into one of four dependent
 * DoubleList_p lists, which TreeID keeps on the same tree id. Through IPersistable_p it can take
 * values from another instance (PersistentValue), copy itself under a new tree id (clone), and
 * delete itself with its additional data (removeFromDataBase). generateTransientMirror stores an
 * unpersisted clone, and transientDataChanged and labTargetsChanged then compare the live values
 * against that snapshot. Changes to the ink id and the assigned target set are announced through
 * MessagingManager.
 */
using Base.Services;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telerik.OpenAccess;

namespace PersistentData
{
    [Telerik.OpenAccess.PersistentAttribute()]
    public class UnitBoundValues_p : IPersistable_p, ITransientMirror
    {
        #region Properties
        #region Members
        private int m_colorbarStripNumber;
        private string m_inkName;
        private double m_densityTolerance;
        private double m_targetDensity;
        private double m_targetL;
        private double m_targeta;
        private double m_targetb;
        private double m_deltaETolerance;

        private double m_DotGainDeep;
        private double m_DotGainToleranceDeep;
        private double m_DotGainMid;
        private double m_DotGainToleranceMid;
        private double m_DotGainLight;
        private double m_DotGainToleranceLight;

        public int TreeID
        {
            get { return m_TreeID; }
            // Setting the id also assigns it to all four target lists through setListsTreeID, so
            // set it before lists receive values when they must carry the new id.
            set
            {
                m_TreeID = value;
                setListsTreeID();
                return;
            }
        }

        private int m_TreeID = -1;
        private int m_inkID = -1;

        public int InkID
        {
            get { return m_inkID; }
            set
            {
                // A message goes out only on a real change; assigning the same id again, as
                // PersistentValue may, sends nothing.
                int old = m_inkID;
                m_inkID = value;
                if (old != m_inkID)
                {
                    Base.Services.MessagingService.MessagingManager.SendMessage("/Job/InksChanged", m_inkID);
                }
                return;
            }
        }

        private int m_assignedTargetSetID = -1;
        private int m_iSOTargetSetID = -1;

        public int AssignedTargetSetID
        {
            get { return m_assignedTargetSetID; }
            set
            {
                // Re-assigning the current value does nothing and sends no message.
                if (m_assignedTargetSetID != value)
                {
                    // Only positive ids are copied into ISOTargetSetID; assigning 0 or -1 leaves
                    // the last ISO id in place, e.g. 7 then -1 keeps ISOTargetSetID at 7.
                    if ( value > 0 )
                    {
                        ISOTargetSetID = value;  
                    }

                    m_assignedTargetSetID = value;
                    // The message carries this whole instance rather than the new id.
                    Base.Services.MessagingService.MessagingManager.SendMessage("/Job/UnitValues/AssignedTargetSetChanged", this);
                }
            } 
        }

        public int ISOTargetSetID
        {
            get { return m_iSOTargetSetID; }
            set
            {
                m_iSOTargetSetID = value;
            }
        }

        public int ColorbarStripNumber
        {
            get { return m_colorbarStripNumber; }
            set { m_colorbarStripNumber = value; }
        }

        public string InkName
        {
            get { return m_inkName; }
            set { m_inkName = value; ; }
        }

        public double DensityTolerance
        {
            get { return m_densityTolerance; }
            set { m_densityTolerance = value; }
        }
        [Telerik.OpenAccess.DependAttribute()]
        private DoubleList_p m_densityTargets = new DoubleList_p();

        public DoubleList_p DensityTargets
        {
            get { return m_densityTargets; }
            set { m_densityTargets = value; }
        }

        public double TargetDensity
        {
            get { return m_targetDensity; }
            set 
            {
                m_targetDensity = value;
                // The scalar is stored and then passed with the current tree id to the list's
                // setAllValues, so it also updates DensityTargets; the L, a and b setters below
                // work the same way on their own lists.
                DensityTargets.setAllValues(value, m_TreeID);
            }
        }
        
        [Telerik.OpenAccess.DependAttribute()]
        private DoubleList_p m_LValueTargets = new DoubleList_p();

        public DoubleList_p LValueTargets
        {
            get { return m_LValueTargets; }
            set { m_LValueTargets = value; }
        }

        public double TargetL
        {
            get { return m_targetL; }
            set 
            { 
                m_targetL = value;
                LValueTargets.setAllValues(value, m_TreeID);
            }
        }
        [Telerik.OpenAccess.DependAttribute()]
        private DoubleList_p m_aValueTargets = new DoubleList_p();

        public DoubleList_p aValueTargets
        {
            get { return m_aValueTargets; }
            set { m_aValueTargets = value; }
        }

        public double Targeta
        {
            get { return m_targeta; }
            set
            {
                m_targeta = value;
                aValueTargets.setAllValues(value, m_TreeID);
            }
        }
        [Telerik.OpenAccess.DependAttribute()]
        private DoubleList_p m_bValueTargets = new DoubleList_p();

        public DoubleList_p bValueTargets
        {
            get { return m_bValueTargets; }
            set { m_bValueTargets = value; }
        }

        public double Targetb
        {
            get { return m_targetb; }
            set 
            { 
                m_targetb = value;
                bValueTargets.setAllValues(value, m_TreeID);
            }
        }

        public double DeltaETolerance
        {
            get { return m_deltaETolerance; }
            set { m_deltaETolerance = value; }
        }

        public double DotGainDeep
        {
            get { return m_DotGainDeep; }
            set { m_DotGainDeep = value; }
        }

        public double DotGainToleranceDeep
        {
            get { return m_DotGainToleranceDeep; }
            set { m_DotGainToleranceDeep = value; }
        }

        public double DotGainMid
        {
            get { return m_DotGainMid; }
            set { m_DotGainMid = value; }
        }

        public double DotGainToleranceMid
        {
            get { return m_DotGainToleranceMid; }
            set { m_DotGainToleranceMid = value; }
        }

        public double DotGainLight
        {
            get { return m_DotGainLight; }
            set { m_DotGainLight = value; }
        }

        public double DotGainToleranceLight
        {
            get { return m_DotGainToleranceLight; }
            set { m_DotGainToleranceLight = value; }
        }
       
        /// <summary>
        /// Starts null; generateAdditionalData or clone fill it, and
        /// removeAdditionalDataFromDataBase skips it while it is null.
        /// </summary>
        private DataContainer_p m_additionalDataContainer = null;
        public DataContainer_p AdditionalDataContainer
        {
            get { return m_additionalDataContainer; }
            set { m_additionalDataContainer = value; }
        }

        #endregion
        /// <summary>
        /// Marked transient, so the snapshot used for change detection is not stored with the
        /// record.
        /// </summary>
        [TransientAttribute()]
        private UnitBoundValues_p m_transientValue = null;

        public IPersistable_p TransientValue
        {
            get { return m_transientValue; }
            // The cast throws InvalidCastException when given an IPersistable_p of another type;
            // null passes through.
            set { m_transientValue = (UnitBoundValues_p)value; }
        }

        #endregion

        #region c´tors
        public UnitBoundValues_p()
        {
        }
        #endregion

        #region Additional Data
        public void generateAdditionalData()
        {
            // The named node serves as a template; when it is not found the current container is
            // left unchanged.
            DataContainer_p tmpContainer = PersistentDataHandler.getDataNodeByName("AdditionalUnitData");
            if (tmpContainer != null)
            {
                // The template is cloned with children under this record's TreeID, so TreeID
                // should be set before this call.
                m_additionalDataContainer = (DataContainer_p)tmpContainer.clone(true, m_TreeID);
            }
        }

        public void removeAdditionalDataFromDataBase()
        {
            if (m_additionalDataContainer != null)
            {
                m_additionalDataContainer.removeFromDataBase();
            }
        }
        #endregion

        #region Methods
        #region DependandLists

        /// <summary>
        /// Clears only the contents of each list, not the list objects, so the lists keep their
        /// tree id.
        /// </summary>
        public void clearAll()
        {
            m_densityTargets.List.Clear();
            m_LValueTargets.List.Clear();
            m_aValueTargets.List.Clear();
            m_bValueTargets.List.Clear();
        }

        private void setListsTreeID()
        {
            m_aValueTargets.TreeID = m_TreeID;
            m_bValueTargets.TreeID = m_TreeID;
            m_LValueTargets.TreeID = m_TreeID;
            m_densityTargets.TreeID = m_TreeID;
        }

        /// <summary>
        /// Appends each source value in order to the matching list without clearing first, so
        /// callers must start from empty lists to avoid duplicates.
        /// </summary>
        private void setAll(UnitBoundValues_p valuesToSet)
        {
            foreach (double value in valuesToSet.DensityTargets.List)
            {
                DensityTargets.add(value);
            }
            foreach (double value in valuesToSet.LValueTargets.List)
            {
                LValueTargets.add(value);
            }
            foreach (double value in valuesToSet.aValueTargets.List)
            {
                aValueTargets.add(value);
            }
            foreach (double value in valuesToSet.bValueTargets.List)
            {
                bValueTargets.add(value);
            }
        }

        #endregion
        #endregion

        #region IPersistable members

        public object PersistentValue
        {
            get { return this; }
            set
            {
                // Values of any other type are ignored without error.
                if ( value is UnitBoundValues_p )
                {
                    // Copying from itself must stop here: clearAll would empty the very lists that
                    // setAll is about to read, losing every target.
                    if ( Object.ReferenceEquals( this, ((UnitBoundValues_p)value) ) )
                    {
                        return;
                    }

                    // The tolerances, dot gains, ink id and ink name are copied as scalars; the
                    // targets come over through the four lists.
                    DensityTolerance = ((UnitBoundValues_p)value).DensityTolerance;
                    DeltaETolerance = ((UnitBoundValues_p)value).DeltaETolerance;
                    DotGainLight = ((UnitBoundValues_p)value).DotGainLight;
                    DotGainMid = ((UnitBoundValues_p)value).DotGainMid;
                    DotGainDeep = ((UnitBoundValues_p)value).DotGainDeep;
                    DotGainToleranceLight = ((UnitBoundValues_p)value).DotGainToleranceLight;
                    DotGainToleranceMid = ((UnitBoundValues_p)value).DotGainToleranceMid;
                    DotGainToleranceDeep = ((UnitBoundValues_p)value).DotGainToleranceDeep;
                    // Goes through the property, so an ink id that differs from the current one
                    // sends /Job/InksChanged.
                    InkID = ((UnitBoundValues_p)value).InkID; 
                    InkName = ((UnitBoundValues_p)value).InkName;

                    // Emptying first makes the lists an exact copy of the source instead of the
                    // old entries followed by the new ones.
                    clearAll();

                    setAll((UnitBoundValues_p)value);
                }
            }
        }


        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            UnitBoundValues_p UnitBoundValuesClone = new UnitBoundValues_p();

            // Set first so the clone's lists already carry treeID when setAll adds values.
            UnitBoundValuesClone.TreeID = treeID;
            // Written to the field so cloning does not send /Job/InksChanged.
            UnitBoundValuesClone.m_inkID = this.InkID;
            UnitBoundValuesClone.ColorbarStripNumber = this.ColorbarStripNumber;
            // When the source id differs from -1 the setter sends AssignedTargetSetChanged for the
            // clone, and a positive id also overwrites ISOTargetSetID.
            UnitBoundValuesClone.AssignedTargetSetID = this.AssignedTargetSetID;
            // Must follow the line above: with source ids 5 (assigned) and 3 (ISO), the setter
            // first sets the clone's ISO id to 5 and this line restores it to 3.
            UnitBoundValuesClone.ISOTargetSetID = this.ISOTargetSetID;
            UnitBoundValuesClone.InkName = this.InkName;
            UnitBoundValuesClone.DotGainLight = this.DotGainLight;
            UnitBoundValuesClone.DotGainMid = this.DotGainMid;
            UnitBoundValuesClone.DotGainDeep = this.DotGainDeep;
            // The target scalars are written to fields, not properties, so setAllValues does not
            // run on the clone's lists before setAll copies the source entries.
            UnitBoundValuesClone.m_targetDensity = this.m_targetDensity;
            UnitBoundValuesClone.m_targetL = this.m_targetL;
            UnitBoundValuesClone.m_targeta = this.m_targeta;
            UnitBoundValuesClone.m_targetb = this.m_targetb;
            UnitBoundValuesClone.DensityTolerance = this.DensityTolerance;
            UnitBoundValuesClone.DeltaETolerance = this.DeltaETolerance;
            UnitBoundValuesClone.DotGainToleranceLight = this.DotGainToleranceLight;
            UnitBoundValuesClone.DotGainToleranceMid = this.DotGainToleranceMid;
            UnitBoundValuesClone.DotGainToleranceDeep = this.DotGainToleranceDeep;

            // The new instance's lists start empty, so appending gives an exact copy of this
            // record's lists.
            UnitBoundValuesClone.setAll(this);

            if (AdditionalDataContainer != null)
            {
                // The additional data is deep-cloned under the new tree id whenever it exists.
                UnitBoundValuesClone.AdditionalDataContainer = (DataContainer_p)this.AdditionalDataContainer.clone(true, treeID);
            }

            return UnitBoundValuesClone;
        }

        public bool removeFromDataBase()
        {
            // The dependent container is removed before this record leaves the object scope; the
            // method then returns true.
            this.removeAdditionalDataFromDataBase();

            ObjectScopeProvider.ObjectScope().Remove(this);
            return true;
        }


        public void generateTransientMirror()
        {
            // Called before editing to take the baseline that transientDataChanged and
            // labTargetsChanged compare against.
            m_transientValue = (UnitBoundValues_p)clone(false, TreeID);
        }

        public bool transientDataChanged()
        {
            // m_transientValue is read without a null check, so generateTransientMirror must have
            // run first. Doubles are compared exactly and InkName by string value; ISOTargetSetID
            // and the scalar targets are not part of this test.
            bool changed = false ||
                TreeID != m_transientValue.TreeID ||
                InkID != m_transientValue.InkID ||
                ColorbarStripNumber != m_transientValue.ColorbarStripNumber ||
                InkName != m_transientValue.InkName ||
                DotGainLight != m_transientValue.DotGainLight ||
                DotGainMid != m_transientValue.DotGainMid ||
                DotGainDeep != m_transientValue.DotGainDeep ||
                DensityTolerance != m_transientValue.DensityTolerance ||
                DeltaETolerance != m_transientValue.DeltaETolerance ||
                DotGainToleranceLight != m_transientValue.DotGainToleranceLight ||
                DotGainToleranceMid != m_transientValue.DotGainToleranceMid ||
                DotGainToleranceDeep != m_transientValue.DotGainToleranceDeep ||
                AssignedTargetSetID != m_transientValue.AssignedTargetSetID;

            // Any difference in the target lists returns true at once, before the scalar result is
            // used.
            if ( m_densityTargets.Equals(m_transientValue.DensityTargets) == false )
                return true;
            if ( m_LValueTargets.Equals(m_transientValue.LValueTargets) == false )
                return true;
            if ( m_aValueTargets.Equals(m_transientValue.aValueTargets ) == false)
                return true;
            if ( m_bValueTargets.Equals(m_transientValue.bValueTargets) == false)
                return true;

            return changed;
        }

        public bool labTargetsChanged()
        {
            // Without a snapshot there is nothing to compare against, so no change is reported.
            if (m_transientValue == null)
            {
                return false;
            }

            bool changed = false;
            // Only the L, a and b lists are compared; a change limited to DensityTargets does not
            // count here.
            changed = changed 
                || !m_LValueTargets.Equals(m_transientValue.LValueTargets) 
                || !m_aValueTargets.Equals(m_transientValue.aValueTargets)
                || !m_bValueTargets.Equals(m_transientValue.bValueTargets);

            return changed;
        }
        #endregion
    }
}
