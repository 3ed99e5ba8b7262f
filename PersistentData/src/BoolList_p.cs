/*
 * Wraps a list of booleans as a persistent object for the Telerik OpenAccess object scope, exposed
 * both as a typed list and as the untyped PersistentValue. Instances start empty or from an array,
 * can be copied with clone and render as semicolon-separated text. Deletion runs inside a
 * transaction that is rolled back on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.Core;
using Telerik.OpenAccess;

namespace PersistentData
{
  [Persistent]
  public class BoolList_p : IPersistable_p
  {
    /// <summary>
    /// Stays -1 until a tree id is assigned, for example by clone.
    /// </summary>
    private int m_TreeID = -1;
   public int TreeID
    {
      get { return m_TreeID; }
      set { m_TreeID = value; }
    }
    private IList<bool> m_list = new List<bool>();
    
    public IList<bool> List
    {
      get { return m_list; }
      set { m_list = value; }
    }

    public BoolList_p()
    {

    }
    
    public BoolList_p(bool[] valueArray)
    {
      
      foreach(bool b in valueArray)
      {
        m_list.Add(b);
      }

    }

    public void add(bool item)
    {
      m_list.Add(item);
    }


    public void removeAll()
    {
      m_list.Clear();
    }

    public override string ToString()
    {
      // Stays "null" only when the list itself is null; an empty list yields an empty string.
      string toReturn = "null";
      if (m_list != null)
      {
        toReturn = "";
        foreach (bool b in m_list)
          toReturn += b.ToString() + ";";
        if (toReturn.Length > 0)
        {
          // Drops the trailing separator, so [true, false] gives "True;False".
          toReturn = toReturn.Substring(0, toReturn.Length - 1);
        }
      }
      return toReturn;
    }

    /// <summary>
    /// cloneChildren is not used; the copy gets its own list with the same values and the given
    /// tree id, so later changes to one list don't reach the other.
    /// </summary>
    public IPersistable_p clone(bool cloneChildren, int treeID)
    {
      BoolList_p toReturn = new BoolList_p();
      toReturn.TreeID = treeID;
      foreach(bool d in m_list)
        toReturn.m_list.Add(d);
      return toReturn;
    }

    public object PersistentValue
    {
      get
      {
        return m_list;
      }
      set
      {
        // A value that is not an IList<bool> throws InvalidCastException here.
        m_list = (IList<bool>)value;
      }
    }

    public bool removeFromDataBase()
    {
      ObjectScopeProvider.BeginTransaction();
      try
      {
        ObjectScopeProvider.ObjectScope().Remove(this);
        ObjectScopeProvider.CommitTransaction();
      }
      catch (Exception ex)
      {
        LoggingService.Error("Error while removing BoolList_p from database!\n"+ex.StackTrace);
        // The error is logged and rolled back rather than rethrown, and false reports the failure
        // to the caller.
        ObjectScopeProvider.ObjectScope().Transaction.Rollback();
        return false;
      }
      return true;
    }
  }
}
