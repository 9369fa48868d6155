/*
 * Lets the user edit a single flare layer. SetLayer binds the layer's name, enabled state, mask
 * flag and percentage sliders to it, and records the starting values that Reset restores later.
 * Choosing a flare file from the browser, the recent list or the layer's stored filename sets
 * FlareStyle. Its change callback writes the file path back to the layer, updates the source
 * header and calls parentnotify. The RootExpand property animates the settings grid open or
 * closed, and the rename popup, clone and remove actions report to the owner through the handlers
 * SetLayer attaches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Components.LiveSet.Preview.CLR;
using Components.UI.Config;
using Components.UI.Controls;
using Components.UI.FileBrowsers;
using Components.UI.Styles;
using Framework.UI.Localization;

namespace VSE {
    public partial class FlareControl : UserControl {
        /// <summary>
        /// Fixed height in pixels that the expand animation grows the settings grid to;
        /// ExpandComplete also pins the grid to it.
        /// </summary>
        private double FlareHeight = 240d;
        /// <summary>
        /// Changing RootExpand runs OnRootExpandCallback, which animates the grid; it starts false,
        /// so the grid starts without an expand animation.
        /// </summary>
        public static readonly DependencyProperty RootExpandProperty = DependencyProperty.Register("RootExpand", typeof(bool), typeof(FlareControl), new PropertyMetadata(false, new PropertyChangedCallback(FlareControl.OnRootExpandCallback)));

        /// <summary>
        /// Every change of FlareStyle, including one made by a binding that skips the CLR setter,
        /// runs OnFlareStyleChanged.
        /// </summary>
        public static readonly DependencyProperty FlareStyleProperty = DependencyProperty.Register("FlareStyle", typeof(FlareFile), typeof(FlareControl), new PropertyMetadata(null, new PropertyChangedCallback(FlareControl.OnFlareStyleChanged)));

        /// <summary>
        /// The layer this control edits; it stays null until SetLayer is given a layer whose exact
        /// type is FlareLayer.
        /// </summary>
        public FlareLayer MyLayer;

        /// <summary>
        /// Called without a null check from several handlers, so SetLayer must attach a handler
        /// before any of them can run.
        /// </summary>
        public RoutedEventHandler parentnotify;

        public EventHandler needredraw;

        public EventHandler removeEvent;

        public EventHandler cloneEvent;

        /// <summary>
        /// Recent flare paths shared with the owner; RecentMenu_SubmenuOpened reads its Count, so
        /// SetLayer must receive a non-null list at least once.
        /// </summary>
        private ObservableCollection<string> MRUflares;

        /// <summary>
        /// The position and transparency defaults hold slider values in percent, which is the layer
        /// value times 100.
        /// </summary>
        private double _defPosX;

        private double _defPosY;

        private double _defTransparency = 1.0;

        /// <summary>
        /// Scale and fade defaults stay at 100 percent whatever the layer holds, because SetLayer
        /// never reads them from it.
        /// </summary>
        private double _defScale = 100.0;

        private double _defFadeOffscreen = 100.0;

        private string _defFilename = string.Empty;

        private bool _defMasked = true;

        public bool standalone;

        /// <summary>
        /// Prefix removed from chosen paths before they reach FlareFile; it is compared
        /// case-insensitively and must be non-null before any browse or recent pick.
        /// </summary>
        public string FlaresLocation { get; set; }

        public bool RootExpand {
            get {
                return (bool)base.GetValue(FlareControl.RootExpandProperty);
            }
            set {
                base.SetValue(FlareControl.RootExpandProperty, value);
            }
        }

        public FlareFile FlareStyle {
            get {
                return (FlareFile)base.GetValue(FlareControl.FlareStyleProperty);
            }
            // Header and layer filename are written only when both a layer and a new value exist.
            // The header here comes from the style held before SetValue, and OnFlareStyleChanged
            // then sets it from the new one.
            set {
                if (this.MyLayer != null && value != null) {
                    this.MyLayer.Filename = value.FilePath;
                    if (this.FlareStyle != null) {
                        this.ComboSourceSelected.Header = this.FlareStyle.BaseName.Replace("_", "__");
                    }
                }
                base.SetValue(FlareControl.FlareStyleProperty, value);
            }
        }

        public FlareControl() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handlers are added with +=, so calling this twice on one control makes each event run
        /// every handler attached so far. layer must be non-null, because its type is read before
        /// any check.
        /// </summary>
        public void SetLayer(object layer, ObservableCollection<string> MRUlist, RoutedEventHandler parentevent, EventHandler RemoveFlareEvent, EventHandler FlareCloneEvent) {
            this.parentnotify += parentevent;
            this.removeEvent += RemoveFlareEvent;
            this.cloneEvent += FlareCloneEvent;
            // A null list keeps whatever list an earlier call supplied.
            if (MRUlist != null) {
                this.MRUflares = MRUlist;
            }
            // Exact type comparison: a subclass of FlareLayer is ignored and leaves the control
            // unbound, with only the handlers attached.
            if (layer.GetType() == typeof(FlareLayer)) {
                FlareLayer flareLayer = layer as FlareLayer;
                this.MyLayer = flareLayer;
                base.Visibility = Visibility.Visible;
                // Defaults are stored in percent to match the sliders, which show layer values
                // through FloatToPercentageConverter; a PositionX of 0.25 gives a default of 25.
                this._defPosX = this.MyLayer.PositionX * 100.0;
                this._defPosY = this.MyLayer.PositionY * 100.0;
                this._defTransparency = this.MyLayer.Transparency * 100.0;
                this._defFilename = this.MyLayer.Filename;
                this._defMasked = this.MyLayer.Masked;
                // TextBox.Text binds two-way by default, so edits in the name box reach
                // DisplayName when the box loses focus.
                Binding binding = new Binding("DisplayName");
                binding.Source = flareLayer;
                binding.NotifyOnSourceUpdated = true;
                binding.NotifyOnTargetUpdated = true;
                this.LayerName.SetBinding(TextBox.TextProperty, binding);
                Binding enabledBinding = new Binding("Enabled");
                enabledBinding.Source = this.MyLayer;
                enabledBinding.Mode = BindingMode.TwoWay;
                enabledBinding.NotifyOnTargetUpdated = true;
                enabledBinding.NotifyOnSourceUpdated = true;
                // No Mode is set here; ToggleButton.IsChecked binds two-way by default, so the
                // checkbox still writes Masked back.
                Binding maskedBinding = new Binding("Masked");
                maskedBinding.Source = this.MyLayer;
                maskedBinding.NotifyOnSourceUpdated = true;
                maskedBinding.NotifyOnTargetUpdated = true;
                this.MaskedByVideo.SetBinding(ToggleButton.IsCheckedProperty, maskedBinding);
                Binding scaleBinding = new Binding("Scale");
                scaleBinding.Source = this.MyLayer;
                scaleBinding.Mode = BindingMode.TwoWay;
                scaleBinding.NotifyOnTargetUpdated = true;
                scaleBinding.NotifyOnSourceUpdated = true;
                scaleBinding.Converter = new FloatToPercentageConverter();
                this.ScaleSlider.SetBinding(TextSlider.ValueProperty, scaleBinding);
                // ChangeDefault gives the slider the value it returns to, kept the same as what
                // Reset assigns.
                this.ScaleSlider.ChangeDefault(this._defScale);
                Binding fadeBinding = new Binding("FadeOffscreen");
                fadeBinding.Source = this.MyLayer;
                fadeBinding.Mode = BindingMode.TwoWay;
                fadeBinding.NotifyOnTargetUpdated = true;
                fadeBinding.NotifyOnSourceUpdated = true;
                fadeBinding.Converter = new FloatToPercentageConverter();
                this.FadeSlider.SetBinding(TextSlider.ValueProperty, fadeBinding);
                this.FadeSlider.ChangeDefault(this._defFadeOffscreen);
                Binding transparencyBinding = new Binding("Transparency");
                transparencyBinding.Source = this.MyLayer;
                transparencyBinding.Mode = BindingMode.TwoWay;
                transparencyBinding.NotifyOnTargetUpdated = true;
                transparencyBinding.NotifyOnSourceUpdated = true;
                transparencyBinding.Converter = new FloatToPercentageConverter();
                this.BrightnessSlider.SetBinding(TextSlider.ValueProperty, transparencyBinding);
                this.BrightnessSlider.ChangeDefault(this._defTransparency);
                Binding posXBinding = new Binding("PositionX");
                posXBinding.Source = this.MyLayer;
                posXBinding.Mode = BindingMode.TwoWay;
                posXBinding.NotifyOnTargetUpdated = true;
                posXBinding.NotifyOnSourceUpdated = true;
                posXBinding.Converter = new FloatToPercentageConverter();
                this.PosXSlider.SetBinding(TextSlider.ValueProperty, posXBinding);
                this.PosXSlider.ChangeDefault(this._defPosX);
                Binding posYBinding = new Binding("PositionY");
                posYBinding.Source = this.MyLayer;
                posYBinding.Mode = BindingMode.TwoWay;
                posYBinding.NotifyOnTargetUpdated = true;
                posYBinding.NotifyOnSourceUpdated = true;
                posYBinding.Converter = new FloatToPercentageConverter();
                this.PosYSlider.SetBinding(TextSlider.ValueProperty, posYBinding);
                this.PosYSlider.ChangeDefault(this._defPosY);
                // The quad spinner edits the same X and Y position and gets matching defaults.
                this.Position_Spinner.ChangeDefault(this._defPosX, QuadSpinner.XValueProperty);
                this.Position_Spinner.ChangeDefault(this._defPosY, QuadSpinner.YValueProperty);
                // enabledBinding is attached only here, after Tag is set. Enabled therefore drives the
                // visibility toggle both ways, and the toggle's Checked and Unchecked handlers
                // fire once the binding pushes the initial value.
                this.Hide_Group_Toggle.Tag = this;
                this.Hide_Group_Toggle.SetBinding(ToggleButton.IsCheckedProperty, enabledBinding);
                this.Hide_Group_Toggle.IsEnabled = true;
                this.Hide_Group_Toggle.Visibility = Visibility.Visible;
                // A missing or unreadable file gives a null style, and the change callback then
                // shows the localized "SelectFlare" prompt instead of a name.
                FlareFile flareStyle = null;
                string filename = this.MyLayer.Filename;
                if (!string.IsNullOrEmpty(filename)) {
                    try {
                        // Any exception from FlareFile is caught so that a stored path that is bad
                        // or moved cannot stop the layer from binding.
                        flareStyle = new FlareFile(filename);
                    } catch {
                        flareStyle = null;
                    }
                }
                // The layer's own filename is assigned back to it through the setter, and
                // parentnotify has already been attached above, so the change callback can call
                // it.
                this.FlareStyle = flareStyle;
                if (this.FlareStyle != null) {
                    this.ComboSourceSelected.Header = this.FlareStyle.BaseName.Replace("_", "__");
                }
            }
        }

        /// <summary>
        /// Because of the Enabled binding the toggle mirrors the layer's Enabled flag. The parent
        /// is notified on every change, and turning the layer off also folds the group closed.
        /// </summary>
        private void Hide_Group_Toggle_Checked(object sender, RoutedEventArgs e) {
            ToggleButton toggleButton = sender as ToggleButton;
            if (toggleButton == null) {
                return;
            }
            this.parentnotify(this, e);
            if (toggleButton.IsChecked == false) {
                this.Parent_Expander_Toggle.IsChecked = false;
            }
        }

        public void Expand(bool b) {
            this.Parent_Expander_Toggle.IsChecked = b;
        }

        /// <summary>
        /// Unchecking first turns the layer off through the Enabled binding and collapses the group
        /// before the owner is asked to remove it.
        /// </summary>
        private void Remove_Clicked(object sender, RoutedEventArgs e) {
            this.Hide_Group_Toggle.IsChecked = false;
            if (this.removeEvent != null) {
                this.removeEvent(this, EventArgs.Empty);
            }
        }

        private void Clone_Clicked(object sender, RoutedEventArgs e) {
            if (this.cloneEvent != null) {
                this.cloneEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The popup closes itself on an outside click because StaysOpen is false, and the new name
        /// is applied only when it closes.
        /// </summary>
        private void Rename_Click(object sender, RoutedEventArgs e) {
            TextBoxPopup tbpp = new TextBoxPopup();
            tbpp.txtbx.Text = this.MyLayer.DisplayName;
            Popup myTargPop = new Popup();
            tbpp.Tag = myTargPop;
            myTargPop.PlacementTarget = this.Property_Item_Header;
            myTargPop.Child = tbpp;
            myTargPop.Placement = PlacementMode.Center;
            myTargPop.AllowsTransparency = true;
            myTargPop.PopupAnimation = PopupAnimation.Scroll;
            myTargPop.StaysOpen = false;
            myTargPop.IsOpen = true;
            myTargPop.Closed += delegate(object zender, EventArgs ee) {
                // Escape being held at the moment of closing counts as cancel, so the old name is
                // kept.
                if (Keyboard.IsKeyDown(Key.Escape)) {
                    return;
                }
                // An empty entry is ignored, so a layer can never be renamed to an empty string.
                if (string.IsNullOrEmpty(((TextBoxPopup)((Popup)zender).Child).txtbx.Text)) {
                    return;
                }
                string text = tbpp.txtbx.Text;
                // Both the text box and the layer are set, so the shown name updates even before
                // the binding refreshes.
                this.LayerName.Text = text;
                this.MyLayer.DisplayName = text;
            };
        }

        private static void OnFlareStyleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            FlareControl flareControl = sender as FlareControl;
            if (flareControl == null) {
                return;
            }
            if (flareControl.MyLayer != null && flareControl.FlareStyle != null) {
                flareControl.MyLayer.Filename = flareControl.FlareStyle.FilePath;
            }
            // A style with an empty BaseName is treated like no style and shows the prompt.
            // Otherwise each underscore is doubled so an access-key-aware header shows it
            // literally; "red_sun" becomes "red__sun".
            if (flareControl.FlareStyle == null || string.IsNullOrEmpty(flareControl.FlareStyle.BaseName)) {
                flareControl.ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("SelectFlare");
            } else {
                flareControl.ComboSourceSelected.Header = flareControl.FlareStyle.BaseName.Replace("_", "__");
            }
            // Passes null as the event args, so a parentnotify handler must not depend on e.
            flareControl.parentnotify(sender, null);
        }

        /// <summary>
        /// Expanding starts the grid at 0 and animates it to FlareHeight. Collapsing starts from
        /// the current rendered height. FillBehavior.Stop drops the animated value when the run
        /// ends, so the completed handlers set the final Height.
        /// </summary>
        private static void OnRootExpandCallback(object sender, DependencyPropertyChangedEventArgs e) {
            FlareControl flareControl = sender as FlareControl;
            if (flareControl != null) {
                if (flareControl.RootExpand) {
                    // Starting from 0 and making the grid visible before the animation lets the
                    // user see it grow.
                    flareControl.Flare_Control_Grid.Height = 0.0;
                    flareControl.Flare_Control_Grid.Visibility = Visibility.Visible;
                    DoubleAnimation expandAnimation = new DoubleAnimation();
                    expandAnimation.To = flareControl.FlareHeight;
                    expandAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.15));
                    expandAnimation.Completed += new EventHandler(flareControl.ExpandComplete);
                    expandAnimation.FillBehavior = FillBehavior.Stop;
                    flareControl.Flare_Control_Grid.BeginAnimation(FrameworkElement.HeightProperty, expandAnimation);
                    return;
                }
                // Pinning Height to the rendered size gives the To-only animation a concrete start
                // value, since an Auto height (NaN) cannot be animated from.
                flareControl.Flare_Control_Grid.Height = flareControl.Flare_Control_Grid.ActualHeight;
                DoubleAnimation collapseAnimation = new DoubleAnimation();
                collapseAnimation.To = 0.0;
                collapseAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.15));
                collapseAnimation.Completed += new EventHandler(flareControl.CollapseComplete);
                collapseAnimation.FillBehavior = FillBehavior.Stop;
                flareControl.Flare_Control_Grid.BeginAnimation(FrameworkElement.HeightProperty, collapseAnimation);
            }
        }

        /// <summary>
        /// Needed because FillBehavior.Stop puts the property back to its base value once the
        /// animation ends.
        /// </summary>
        private void ExpandComplete(object sender, EventArgs e) {
            this.Flare_Control_Grid.Height = this.FlareHeight;
        }

        /// <summary>
        /// Collapsing as well as zeroing the height takes the grid out of layout, so it no longer
        /// takes space.
        /// </summary>
        private void CollapseComplete(object sender, EventArgs e) {
            this.Flare_Control_Grid.Height = 0.0;
            this.Flare_Control_Grid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Toggles the expander; when IsChecked is null, negating it leaves it null.
        /// </summary>
        private void OnFoldoutDoubleClick(object sender, MouseButtonEventArgs e) {
            this.Parent_Expander_Toggle.IsChecked = !this.Parent_Expander_Toggle.IsChecked;
        }

        /// <summary>
        /// Runs over five seconds with no completion handler, and FillBehavior defaults to HoldEnd,
        /// so the animated height remains in force afterward. Hiding collapses the grid before its
        /// height animates to 0.
        /// </summary>
        private static void OnRootVisibilityCallback(object sender, DependencyPropertyChangedEventArgs e) {
            FlareControl flareControl = sender as FlareControl;
            if (flareControl != null) {
                if (flareControl.RootExpand) {
                    flareControl.Flare_Control_Grid.Visibility = Visibility.Visible;
                    DoubleAnimation showAnimation = new DoubleAnimation();
                    showAnimation.To = flareControl.Flare_Control_Grid.Height;
                    showAnimation.Duration = new Duration(TimeSpan.FromSeconds(5.0));
                    flareControl.Flare_Control_Grid.BeginAnimation(FrameworkElement.HeightProperty, showAnimation);
                    return;
                }
                flareControl.Flare_Control_Grid.Visibility = Visibility.Collapsed;
                DoubleAnimation hideAnimation = new DoubleAnimation();
                hideAnimation.To = 0.0;
                hideAnimation.Duration = new Duration(TimeSpan.FromSeconds(5.0));
                flareControl.Flare_Control_Grid.BeginAnimation(FrameworkElement.HeightProperty, hideAnimation);
            }
        }

        /// <summary>
        /// Restores the percent values captured in SetLayer, and the two-way bindings push them
        /// back to the layer. The flare file and the layer name are left unchanged.
        /// </summary>
        private void Reset() {
            this.PosXSlider.Value = this._defPosX;
            this.PosYSlider.Value = this._defPosY;
            this.BrightnessSlider.Value = this._defTransparency;
            this.FadeSlider.Value = this._defFadeOffscreen;
            this.ScaleSlider.Value = this._defScale;
            this.MaskedByVideo.IsChecked = this._defMasked;
            this.parentnotify(this, new RoutedEventArgs());
        }

        private void Reset_Click(object sender, RoutedEventArgs e) {
            this.Reset();
        }

        private void DefaultMenuClick(object sender, RoutedEventArgs e) {
            this.Reset();
        }

        /// <summary>
        /// Both branches remove FlaresLocation from the chosen path before loading it. With
        /// FlaresLocation "lib\" and a pick of "LIB\sun.flare", FlareFile gets "sun.flare", while
        /// the recent list stores the full path.
        /// </summary>
        private void Browse_Click(object sender, RoutedEventArgs e) {
            if (this.standalone) {
                string filter = "VSE Lens Flare|*.flare";
                // The standalone dialog returns its selection through this callback, so all of the
                // handling happens once the dialog closes.
                Action<List<string>> onDialogClosed = delegate(List<string> openfiles) {
                    if (openfiles.Count > 0) {
                        string item = openfiles.First();
                        if (item.ToLower().StartsWith(this.FlaresLocation.ToLower())) {
                            item = item.Remove(0, this.FlaresLocation.Length);
                        }
                        try {
                            this.FlareStyle = new FlareFile(item);
                            this.ComboSourceSelected.Header = this.FlareStyle.BaseName.Replace("_", "__");
                        } catch {
                            this.FlareStyle = null;
                        }
                        // Checking the toggle enables the layer through the Enabled binding, so
                        // choosing a flare always makes it active.
                        this.Hide_Group_Toggle.IsChecked = true;
                        this.parentnotify(this, new RoutedEventArgs());
                        MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
                        if (mainWindow != null) {
                            mainWindow.AddMRUflare(openfiles.First());
                        }
                    }
                    // Clears any override cursor set elsewhere, whether or not a file was chosen.
                    Mouse.OverrideCursor = null;
                };
                Win32OpenFileDialogUtil.ShowOpenFileDialog("Select Image", this.FlaresLocation, filter, false, onDialogClosed, null, Application.Current.MainWindow);
                return;
            }
            // Only the first file the browser returns is used.
            foreach (string path in FileBrowserHelper.XDFileBrowserController.StartFileBrowser(this, SelectionMode.Single, DirectoryProperties.ShortcutType.shortcut_static_flare, DirectoryProperties.ShortcutType.shortcut_static_flare)) {
                string item = path;
                if (item.ToLower().StartsWith(this.FlaresLocation.ToLower())) {
                    item = item.Remove(0, this.FlaresLocation.Length);
                }
                try {
                    this.FlareStyle = new FlareFile(item);
                    this.ComboSourceSelected.Header = this.FlareStyle.BaseName.Replace("_", "__");
                } catch {
                    this.FlareStyle = null;
                }
                this.Hide_Group_Toggle.IsChecked = true;
                this.parentnotify(this, new RoutedEventArgs());
                MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null) {
                    mainWindow.AddMRUflare(path);
                }
                // Stops after the first returned path.
                break;
            }
            // Runs even when the browser returns nothing, so the cursor override is always
            // removed.
            Mouse.OverrideCursor = null;
        }

        private void RecentMenu_SubmenuOpened(object sender, RoutedEventArgs e) {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) {
                return;
            }
            // The submenu is rebuilt on every open, so it always reflects the current shared list.
            menuItem.Items.Clear();
            if (this.MRUflares.Count < 1) {
                // An empty list shows a single disabled entry, so the submenu is never empty.
                MenuItem placeholder = new MenuItem();
                placeholder.Header = Framework.UI.Localization.LocalizedString.GetStringResource("NoRecentItems");
                placeholder.IsEnabled = false;
                menuItem.Items.Add(placeholder);
                return;
            }
            foreach (string text in this.MRUflares) {
                MenuItem recentItem = new MenuItem();
                // A TextBlock header shows underscores as typed, with no access-key handling;
                // "x\red_sun.flare" is shown as "red_sun".
                TextBlock textBlock = new TextBlock();
                textBlock.Text = Path.GetFileNameWithoutExtension(text);
                recentItem.Header = textBlock;
                // The full path is kept in Tag; the header shows only the file name.
                recentItem.Tag = text;
                recentItem.Click += new RoutedEventHandler(this.RecentMenu_Click);
                menuItem.Items.Add(recentItem);
            }
        }

        private void RecentMenu_Click(object sender, RoutedEventArgs e) {
            // OriginalSource is used because the handler sits on each item, and only items
            // carrying a string Tag are handled.
            MenuItem menuItem = e.OriginalSource as MenuItem;
            if (menuItem == null) {
                return;
            }
            if (menuItem.Header == null) {
                return;
            }
            string text = menuItem.Tag as string;
            if (text == null) {
                return;
            }
            // Marking the click handled keeps it from bubbling to the parent menu's handlers.
            e.Handled = true;
            try {
                string item = text;
                if (item.ToLower().StartsWith(this.FlaresLocation.ToLower())) {
                    item = item.Remove(0, this.FlaresLocation.Length);
                }
                this.FlareStyle = new FlareFile(item);
                this.ComboSourceSelected.Header = this.FlareStyle.BaseName.Replace("_", "__");
                // Unlike Browse_Click, the layer is switched on only when the file loads
                // successfully.
                this.Hide_Group_Toggle.IsChecked = true;
            } catch {
                this.FlareStyle = null;
            }
            this.parentnotify(this, new RoutedEventArgs());
            MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null) {
                // Adding the chosen path again passes it to the main window's recent-flare
                // handling.
                mainWindow.AddMRUflare(text);
            }
        }
    }
}
