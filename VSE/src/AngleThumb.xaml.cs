/*
 * A selectable, renamable thumbnail control: changing the Selected dependency property triggers a
 * callback that recolours the border, and the rename menu item opens an editable popup over the
 * thumbnail. When that popup closes with non-empty text and Escape not held, the text becomes
 * Title, which also updates TitleTextBox, and then the Renamed delegate is raised. On unload
 * outside the designer, cEventHelper.RemoveAllEventHandlers is called on the control.
 */
using Components.UI.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;



namespace VSE
{
    public partial class AngleThumb : UserControl
    {
        /// <summary>
        /// A public delegate field rather than an event, invoked with EventArgs.Empty only after
        /// Title has been updated, so handlers can read the new name from the sender.
        /// </summary>
        public EventHandler Renamed;

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        /// <summary>
        /// Held in m_title rather than a dependency property, so it cannot be bound; the setter
        /// pushes the value straight into TitleTextBox.
        /// </summary>
        public string Title
        {
            get { return m_title; }
            set
            {
                m_title = value;
                TitleTextBox.Text = value;
            }
        }

        private string m_title = string.Empty;
        private ImageBrush thumbbrush = new ImageBrush();

        public AngleThumb()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every change of Selected on any AngleThumb and reads the new value back through
        /// the instance property instead of e.NewValue.
        /// </summary>
        private static void SelectionChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            AngleThumb thumb = sender as AngleThumb;
            if (thumb == null)
            {
                return;
            }

            BrushConverter bc = new BrushConverter();

            // Selected gets a solid blue brush converted from the hex colour, unselected a
            // transparent one, so the border keeps its thickness but shows nothing.
            thumb.border.BorderBrush = thumb.Selected ? (Brush)bc.ConvertFrom("#FF0089FF") : Brushes.Transparent;
        }

        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected",
                typeof(bool),
                typeof(AngleThumb),
                new PropertyMetadata(false, new PropertyChangedCallback(SelectionChangedCallback)));

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // In the designer the handler removal is skipped.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            cEventHelper.RemoveAllEventHandlers(this);
        }

        #region Menu Handlers

        /// <summary>
        /// The code climbs from the clicked MenuItem to the Popup hosting it and uses that popup's
        /// PlacementTarget, the Border it was opened on, to find the TextBlock whose text seeds the
        /// editor.
        /// </summary>
        private void RenameMenu_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBlock tblk = null;
            System.Windows.Controls.Border theborder = null;

            // Get the popup from the MenuItem

            ControlsHelper.FindSpecificParentOrTemplatedParentAndDoAction<System.Windows.Controls.Primitives.Popup>((MenuItem)sender, (pop) =>
            {
                theborder = pop.PlacementTarget as System.Windows.Controls.Border;
                if (theborder != null)
                {
                    // Get the TextBlock element from the border

                    ControlsHelper.FindAllCntrlsOfTypeTAndDoAction<TextBlock>(theborder, (tb) =>
                    {
                        // If the border holds several TextBlocks, the last one visited is the one
                        // kept.
                        tblk = tb;
                    });
                }
            });

            //I won't proceed if the elements are null
            if (tblk == null || theborder == null)
            {
                //Problem, no element to adjust
                return;
            }

            // Create a TextBoxPopup control and set the text of its TextBox 
            var tbpp = new TextBoxPopup();
            tbpp.txtbx.Text = tblk.Text;

            // Create a Popup.  Set the Tag property to the popup so it can be referenced later. Set other Popup properties.
            var popup = new System.Windows.Controls.Primitives.Popup();
            tbpp.Tag = popup;
            popup.PlacementTarget = theborder;
            popup.Child = tbpp;

            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            popup.AllowsTransparency = true;
            popup.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Scroll;
            //So it doesn't remain open when you click on another window
            popup.StaysOpen = false;
            // Clicking elsewhere closes the popup, and that is the normal way to commit: the
            // Closed handler below decides whether the edit is applied.
            popup.IsOpen = true;

            // Set an event handler for the closed event.
            popup.Closed += (zender, ee) =>
            {
                // Closing while Escape is held discards the edit, leaving Title unchanged.
                if (Keyboard.IsKeyDown(Key.Escape))
                {
                    return;
                }
                // An empty entry is treated as a cancel, so this menu can never rename a thumbnail
                // to an empty title.
                if (string.IsNullOrEmpty(((TextBoxPopup)((System.Windows.Controls.Primitives.Popup)zender).Child).txtbx.Text))
                {
                    return;
                }

                var name = tbpp.txtbx.Text;
                // Setting Title writes TitleTextBox; the TextBlock found above is not changed
                // here.
                this.Title = name;
                if (Renamed != null)
                {
                    Renamed(this, EventArgs.Empty);
                }
            };
        }
        #endregion Menu Handlers
    }
}
