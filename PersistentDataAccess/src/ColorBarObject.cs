using System.Linq;

namespace PersistentDataAccess
{
    /// <summary>The patches of a colour bar.</summary>
    public class ColorBarObject
    {
        private readonly ColorBar m_colorBar;

        public ColorBarObject(ColorBar colorBar)
        {
            m_colorBar = colorBar;
        }

        /// <summary>The patches, each as its text, in their order on the bar.</summary>
        public string[] PatchStringArray
        {
            get { return m_colorBar.Patches.List.ToArray(); }
        }
    }
}
