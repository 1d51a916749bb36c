using Valnelix.UI.Controls;

namespace Valnelix.UI.Special
{
    /// <summary>
    /// Tree of the objects by level (main meters, rooms, groups, appliances, networks). A popup
    /// set to read-only makes the settings popups that its trees open read-only too.
    /// </summary>
    public class PWLevelTreeView : PWTreeView
    {
        /// <summary>
        /// Settings popups opened from this tree are read-only.
        /// </summary>
        public bool ReadOnlyPopups { get; set; }
    }
}
