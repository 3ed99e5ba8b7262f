using PersistentData;

namespace PersistentDataAccess
{
    /// <summary>
    /// A target of a target set: the targets of one ink (Lab, density, tolerances, dot gain table)
    /// in the nodes of its container.
    /// </summary>
    public class Target : DataItem
    {
        public Target() : base(new DataContainer_p("Target"))
        {
        }

        internal Target(DataContainer_p container) : base(container)
        {
        }

        /// <summary>The local id of the target's ink.</summary>
        public int TargetInkID
        {
            get { return Get("TargetInkID", 0); }
        }
    }
}
