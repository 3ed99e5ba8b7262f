using System;
using System.Runtime;
using Telerik.OpenAccess;
using System.Collections.Generic;
#pragma warning disable 1591

namespace PersistentData
{
	[Persistent]
	public class DataContainer_p : PersistentData.IPersistable_p
	{
		#region Fields

		private IPersistable_p m_persistentData = null;
		private string m_name = "";
		private int m_TreeID = -1;
		private DataContainer_p m_parent = null;
		private IList<DataContainer_p> m_children = new List<DataContainer_p>();

		#endregion
		#region Constructor

		public DataContainer_p() {}
		
		public DataContainer_p(string dataName)
		{
			Name = dataName;
		}

		#endregion
		#region Properties

		public IPersistable_p PersistentData 
		{
			get{return m_persistentData;} 
			set{m_persistentData = value;}
		}

		public string Name 
		{
			get{return m_name;}
			set{m_name = value;}
		}
		
		public int TreeID 
		{
			get{return m_TreeID;}
			set{m_TreeID = value;}
		}
		

		public DataContainer_p Parent 
		{
			get{return m_parent;}
			set{m_parent = value;}
		}

		public IList<DataContainer_p> Children 
		{
			get { return m_children; }
		}

		#endregion
		#region Methods

		public void addChild(DataContainer_p childdata)
		{
			Children.Add(childdata);
		}


		public bool makePersistent()
		{
            // Adding only this node is enough when the ORM reaches the children, parent and value
            // through the persistent references; nothing here adds them one by one.
            IObjectContext ctx = (IObjectContext)ObjectScopeProvider.ObjectScope();
            ctx.Add(this);
			return true;
		}


		/// <summary>
		/// Remove the Datacontainer with the underlying Hierarchy <see cref="removeFromDataBase()"/>
		/// <para>Implementation of the interface <see cref="IPersistable_p.removeFromDataBase()"/></para>
		/// </summary>
		public bool removeFromDataBase()
		{
			// Each child's removeFromDataBase takes it out of this list, so index 0 always moves
			// on to the next child; a foreach here would fail as the list changes during the loop.
			while(Children.Count > 0)
				Children[0].removeFromDataBase();
			
			if(PersistentData != null)
				PersistentData.removeFromDataBase();

			// Detaching from the parent keeps the in-memory tree consistent, so the parent's own
			// removal loop above shrinks and ends.
			if(Parent != null)
				Parent.Children.Remove(this);
			// DB work distributed in each specialice Type of Datacontainer
            IObjectContext ctx = (IObjectContext)ObjectScopeProvider.ObjectScope();
            ctx.Remove(this);
			return true;
		}

        /// <summary>
        /// Test if the current node contains a Child Node with this name
        /// </summary>
        /// <param name="name">The node name to find</param>
        /// <returns></returns>
        public bool containsNamedItem(string name)
        {
            foreach (DataContainer_p child in Children)
            {
                if(child.Name == name)
                    return true;
            }
            return false;
        }



		public override string ToString()
		{
            string ParentName = "null";
            string s = "";
            if (Parent != null)
                ParentName = Parent.Name;
            // The text is empty when the name is null; children are printed depth-first after
            // their parent.
            if (Name != null && Children != null)
			{
                s += "Name   : " + Name + Environment.NewLine + "Parent : " + ParentName + Environment.NewLine;
                if (PersistentData != null)
                    s += "Value  : " + PersistentData.ToString() + Environment.NewLine + Environment.NewLine;
                else
                    s += "Value  : null" + Environment.NewLine + Environment.NewLine;

                if (Children.Count > 0)
                {
                    foreach (DataContainer_p child in Children)
                        s += child.ToString();
                }
            }
            return s;
		}
        #endregion
        #region IPersistable_p Members

       /// <summary>
       /// Creates a copy of this container with the given tree id, optionally together with all of its children
       /// <para>Implementation far the interface <see cref="IPersistable_p.clone(bool, int)"/></para>
       /// </summary>
        public IPersistable_p clone(bool cloneChildren, int treeID)
        {
            // The clone gets only this node's name; the parent is not copied, so a clone of a
            // subtree root stays detached until the caller attaches it.
            DataContainer_p clone = new DataContainer_p(this.Name);
            clone.TreeID = treeID;

            if (PersistentData != null)
                clone.PersistentData = this.PersistentData.clone(false, treeID);
                        
            // So wie es jetzt ist, wird ein Node und alle seine Kinde, und deren Kinderkinder usw. Kopiert
            if (cloneChildren == true)
            {
                foreach (DataContainer_p Child in Children)
                {
                    // Every descendant is cloned with the same tree id, so the whole copied
                    // subtree carries one id.
                    DataContainer_p ChildClone = Child.clone(true, treeID) as DataContainer_p;
                    // Setting the parent before adding the child keeps both directions of the link
                    // in step, as addChild does not set it.
                    ChildClone.Parent = clone;
                    clone.addChild(ChildClone);
                }
            }

            return clone;
        }

        /// <summary>
        /// <para>Implementation far the interface <see cref="IPersistable_p.PersistentValue"/></para>
        /// </summary>
        public object PersistentValue
        {
            // A container has no value of its own, so reads give null and writes are ignored.
            get { return null; }
            set { }
        }

        #endregion
	}
}
