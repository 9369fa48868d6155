using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Components.UI.Controls
{
    /// <summary>
    /// A text entry for a Popup: its Tag is the hosting Popup, which Enter and Escape close so
    /// that the caller's Closed handler reads the text.
    /// </summary>
    public class TextBoxPopup : UserControl
    {
        public TextBox txtbx = new TextBox { MinWidth = 120 };

        public TextBoxPopup()
        {
            Content = txtbx;
            Loaded += (s, e) => { txtbx.Focus(); txtbx.SelectAll(); };
            txtbx.KeyDown += (s, e) =>
            {
                if ((e.Key == Key.Enter || e.Key == Key.Escape) && Tag is Popup popup)
                {
                    popup.IsOpen = false;
                }
            };
        }
    }
}
