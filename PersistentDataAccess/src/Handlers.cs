using System.Collections.Generic;
using System.Linq;
using PersistentData;

namespace PersistentDataAccess
{
    /// <summary>The local inks: the entries of the ink catalogue "InkList".</summary>
    public static class InkHandler
    {
        private static InkList_p Inks
        {
            get { return (InkList_p)PersistentDataHandler.getDataNodeByName("InkList").PersistentData; }
        }

        public static List<Ink> getInkList()
        {
            return Inks.getInkIDList().Cast<int>().Select(id => new Ink(Inks.getByID(id))).ToList();
        }

        /// <summary>Stores the ink under the name; a new ink is added to the catalogue.</summary>
        public static void saveInk(Ink ink, string name)
        {
            ink.Name = name;
            DataItem.Store(ink, Inks.Inks, "Ink", Inks.addInk);
        }

        /// <summary>The ink of the local id; null when there is none.</summary>
        public static Ink loadInk(int inkID)
        {
            DataContainer_p container = Inks.getByID(inkID);
            return container == null ? null : new Ink(container);
        }

        public static Ink loadInkByIdentifier(string identifier)
        {
            return loadInk(Inks.getIDOfIdentifier(identifier));
        }
    }

    /// <summary>The local presses: the entries of the press catalogue "PressList".</summary>
    public static class PressHandler
    {
        private static PressList_p Presses
        {
            get { return (PressList_p)PersistentDataHandler.getDataNodeByName("PressList").PersistentData; }
        }

        public static List<Press> getPressList()
        {
            return Presses.Presses.OrderBy(p => p.Key).Select(p => new Press(p.Value)).ToList();
        }

        public static void savePress(Press press, string name)
        {
            press.Name = name;
            DataItem.Store(press, Presses.Presses, "Press", Presses.addPress);
        }
    }

    /// <summary>The local colour bars: the entries of the colour bar catalogue "ColorBarList".</summary>
    public static class ColorBarHandler
    {
        private static ColorBarList_p ColorBars
        {
            get { return (ColorBarList_p)PersistentDataHandler.getDataNodeByName("ColorBarList").PersistentData; }
        }

        public static List<ColorBar> getColorBarList()
        {
            return ColorBars.ColorBars.OrderBy(c => c.Key).Select(c => new ColorBar(c.Value)).ToList();
        }

        public static void saveColorBar(ColorBar colorBar, string name)
        {
            colorBar.Name = name;
            DataItem.Store(colorBar, ColorBars.ColorBars, "ColorBar", ColorBars.addColorBar);
        }

        /// <summary>The colour bar of the name; null when there is none.</summary>
        internal static ColorBar loadColorBarByName(string colorBarName)
        {
            DataContainer_p container = ColorBars.getByID(ColorBars.getIDofName(colorBarName));
            return container == null ? null : new ColorBar(container);
        }

        /// <summary>Whether the colour bar of the name has slur and doubling patches (SD0, SD90).</summary>
        public static bool colorBarHasSlurDoubling(string colorBarName)
        {
            ColorBar colorBar = loadColorBarByName(colorBarName);
            return colorBar != null && colorBar.Patches.List.Any(p => p.StartsWith("SD0") || p.StartsWith("SD90"));
        }
    }

    /// <summary>The local target sets.</summary>
    public static class TargetsHandler
    {
        public static TargetSets_p TargetSetList
        {
            get { return (TargetSets_p)PersistentDataHandler.getDataNodeByName("TargetSets").PersistentData; }
        }
    }
}
