using System.Windows.Controls;

namespace Components.UI.Styles
{
    /// <summary>
    /// The program's button; it takes its look from the Onyx dictionaries the application loads.
    /// </summary>
    public class OnyxButton : Button
    {
    }

    /// <summary>
    /// The program's tab; it takes its look from the Onyx dictionaries the application loads.
    /// </summary>
    public class OnyxTabItem : TabItem
    {
    }
}
