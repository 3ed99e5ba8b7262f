/*
 * Stores one scan measurement tied to a tree: a tree ID, a measuring time, a position value kept
 * only in memory, and a list of per-zone measurements. The PersistentValue setter refills this
 * object's zone list from another measurement, while clone builds a new measurement for a given
 * tree ID with cloned zones. removeFromDataBase removes every zone first and then the measurement
 * itself from the object scope.
 */
namespace PersistentData
{
    using System;
    using System.Collections;
    using Telerik.OpenAccess;
    using Telerik.OpenAccess.Metadata;

#pragma warning disable 1591

    [Persistent]
    public class ScanMeasurement_p : PersistentData.IPersistable_p
    {

     /// <summary>
     /// Stays -1 until it is set; clone sets it from its treeID argument.
     /// </summary>
     private int m_TreeID = -1;
     public int TreeID
     {
      get
      {
       return this.m_TreeID;
      }
      set
      {
       this.m_TreeID = value;
      }
     }

     private DateTime m_measuringTime = new DateTime();
     public DateTime MeasuringTime
     {
      get
      {
       return this.m_measuringTime;
      }
      set
      {
       this.m_measuringTime = value;
      }
     }

     /// <summary>
     /// Transient, so OpenAccess does not store it: a loaded object holds 55.0 again, though clone
     /// copies the current value.
     /// </summary>
     [Transient]
     private double m_firstPatchPosition = 55.0;
     public double FirstPatchPosition
     {
      get
      {
       return this.m_firstPatchPosition;
      }
      set
      {
       this.m_firstPatchPosition = value;
      }
     }

     [Depend]
     private System.Collections.Generic.IList<PersistentData.ScanMeasurementZone_p> m_zonalMeasurementValues = new System.Collections.Generic.List<PersistentData.ScanMeasurementZone_p>();
     public System.Collections.Generic.IList<PersistentData.ScanMeasurementZone_p> ZonalMeasurementValues
     {
      get
      {
       return this.m_zonalMeasurementValues;
      }
      set
      {
       this.m_zonalMeasurementValues = value;
      }
     }


     public System.Object PersistentValue
     {
      get
      {
       return this;
      }
      // Only the zone list is taken over, and it holds the same zone objects rather than copies;
      // TreeID and MeasuringTime stay unchanged, and a value that is not a ScanMeasurement_p is
      // ignored.
      set
      {
       if (value as PersistentData.ScanMeasurement_p != null)
       {
        var measurement = value as PersistentData.ScanMeasurement_p;
        this.ZonalMeasurementValues.Clear();
        foreach (var zone in measurement.ZonalMeasurementValues)
        {
         ZonalMeasurementValues.Add(zone);
        }
       }
      }
    }

     public PersistentData.IPersistable_p clone(System.Boolean cloneChildren, Int32 treeID)
     {
      ScanMeasurement_p retVal = new ScanMeasurement_p();
      retVal.TreeID = treeID;
      retVal.MeasuringTime = MeasuringTime;
      retVal.FirstPatchPosition = FirstPatchPosition;

      foreach (var item in ZonalMeasurementValues)
      {
       // Each zone is cloned without its children and gets the new tree ID.
       retVal.ZonalMeasurementValues.Add((ScanMeasurementZone_p)item.clone(false,treeID));
      }
      return retVal;
     }
    
     public System.Boolean removeFromDataBase()
     {
      // Zones go first and the measurement last; the method returns true no matter what the zone
      // calls return.
      foreach (var zone in ZonalMeasurementValues)
      {
       zone.removeFromDataBase();
      }
      ObjectScopeProvider.ObjectScope().Remove(this);
      return true;
     }
    }
}
