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
        private double FlareHeight = 240d;
        public static readonly DependencyProperty RootExpandProperty = DependencyProperty.Register("RootExpand", typeof(bool), typeof(FlareControl), new PropertyMetadata(false, new PropertyChangedCallback(FlareControl.OnRootExpandCallback)));

        public static readonly DependencyProperty FlareStyleProperty = DependencyProperty.Register("FlareStyle", typeof(FlareFile), typeof(FlareControl), new PropertyMetadata(null, new PropertyChangedCallback(FlareControl.OnFlareStyleChanged)));

        public FlareLayer MyLayer;

        public RoutedEventHandler parentnotify;

        public EventHandler needredraw;

        public EventHandler removeEvent;

        public EventHandler cloneEvent;

        private ObservableCollection<string> MRUflares;

        private double _defPosX;

        private double _defPosY;

        private double _defTransparency = 1.0;

        private double _defScale = 100.0;

        private double _defFadeOffscreen = 100.0;

        private string _defFilename = string.Empty;

        private bool _defMasked = true;

        public bool standalone;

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
            set {
                FlareFile flareFile = value;
                // The layer's Filename is written here only when both the layer and the new value
                // are non-null, so assigning null leaves the layer pointing at its previous file.
                if (this.MyLayer != null && flareFile != null) {
                    this.MyLayer.Filename = flareFile.FilePath;
                    if (this.FlareStyle != null) {
                        // Underscores are doubled because WPF menu headers treat a single
                        // underscore as an access-key marker; "my_flare" would otherwise show as
                        // "myflare". This header is set from the old FlareStyle, before SetValue
                        // below stores the new one, and OnFlareStyleChanged sets it again
                        // afterwards.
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
        /// Attaches this panel to a layer and wires the parent's callbacks. Handlers are combined
        /// rather than replaced, so calling this twice fires each parent callback twice. The MRU
        /// list is kept from an earlier call when null is passed, but RecentMenu_SubmenuOpened
        /// reads it without a check, so at least one call must supply it.
        /// </summary>
        public void SetLayer(object layer, ObservableCollection<string> MRUlist, RoutedEventHandler parentevent, EventHandler RemoveFlareEvent, EventHandler FlareCloneEvent) {
            this.parentnotify = (RoutedEventHandler)Delegate.Combine(this.parentnotify, parentevent);
            this.removeEvent = (EventHandler)Delegate.Combine(this.removeEvent, RemoveFlareEvent);
            this.cloneEvent = (EventHandler)Delegate.Combine(this.cloneEvent, FlareCloneEvent);
            if (MRUlist != null) {
                this.MRUflares = MRUlist;
            }
            // The exact type is compared, so a subclass of FlareLayer is ignored and the panel
            // stays unbound.
            if (layer.GetType() == typeof(FlareLayer)) {
                FlareLayer flareLayer = layer as FlareLayer;
                this.MyLayer = flareLayer;
                base.Visibility = Visibility.Visible;
                // The defaults for position and brightness are captured from the layer as it is
                // when attached, scaled by 100 to match the percentage converter (0.25 becomes
                // 25). Scale and offscreen fade instead keep the fixed 100 and 100, so Reset
                // returns those two to full value rather than to their loaded values.
                this._defPosX = this.MyLayer.PositionX * 100.0;
                this._defPosY = this.MyLayer.PositionY * 100.0;
                this._defTransparency = this.MyLayer.Transparency * 100.0;
                // _defFilename is captured here but Reset does not restore the file.
                this._defFilename = this.MyLayer.Filename;
                this._defMasked = this.MyLayer.Masked;
                Binding binding = new Binding("DisplayName");
                binding.Source = flareLayer;
                binding.NotifyOnSourceUpdated = true;
                binding.NotifyOnTargetUpdated = true;
                this.LayerName.SetBinding(TextBox.TextProperty, binding);
                Binding binding2 = new Binding("Enabled");
                binding2.Source = this.MyLayer;
                binding2.Mode = BindingMode.TwoWay;
                binding2.NotifyOnTargetUpdated = true;
                binding2.NotifyOnSourceUpdated = true;
                // The Masked binding is left in the default mode, which for IsChecked is two-way,
                // so the checkbox still writes back to the layer.
                Binding binding3 = new Binding("Masked");
                binding3.Source = this.MyLayer;
                binding3.NotifyOnSourceUpdated = true;
                binding3.NotifyOnTargetUpdated = true;
                this.MaskedByVideo.SetBinding(ToggleButton.IsCheckedProperty, binding3);
                Binding binding4 = new Binding("Scale");
                binding4.Source = this.MyLayer;
                binding4.Mode = BindingMode.TwoWay;
                binding4.NotifyOnTargetUpdated = true;
                binding4.NotifyOnSourceUpdated = true;
                binding4.Converter = new FloatToPercentageConverter();
                this.ScaleSlider.SetBinding(TextSlider.ValueProperty, binding4);
                this.ScaleSlider.ChangeDefault(this._defScale);
                Binding binding5 = new Binding("FadeOffscreen");
                binding5.Source = this.MyLayer;
                binding5.Mode = BindingMode.TwoWay;
                binding5.NotifyOnTargetUpdated = true;
                binding5.NotifyOnSourceUpdated = true;
                binding5.Converter = new FloatToPercentageConverter();
                this.FadeSlider.SetBinding(TextSlider.ValueProperty, binding5);
                this.FadeSlider.ChangeDefault(this._defFadeOffscreen);
                Binding binding6 = new Binding("Transparency");
                binding6.Source = this.MyLayer;
                binding6.Mode = BindingMode.TwoWay;
                binding6.NotifyOnTargetUpdated = true;
                binding6.NotifyOnSourceUpdated = true;
                binding6.Converter = new FloatToPercentageConverter();
                this.BrightnessSlider.SetBinding(TextSlider.ValueProperty, binding6);
                this.BrightnessSlider.ChangeDefault(this._defTransparency);
                Binding binding7 = new Binding("PositionX");
                binding7.Source = this.MyLayer;
                binding7.Mode = BindingMode.TwoWay;
                binding7.NotifyOnTargetUpdated = true;
                binding7.NotifyOnSourceUpdated = true;
                binding7.Converter = new FloatToPercentageConverter();
                this.PosXSlider.SetBinding(TextSlider.ValueProperty, binding7);
                this.PosXSlider.ChangeDefault(this._defPosX);
                Binding binding8 = new Binding("PositionY");
                binding8.Source = this.MyLayer;
                binding8.Mode = BindingMode.TwoWay;
                binding8.NotifyOnTargetUpdated = true;
                binding8.NotifyOnSourceUpdated = true;
                binding8.Converter = new FloatToPercentageConverter();
                this.PosYSlider.SetBinding(TextSlider.ValueProperty, binding8);
                this.PosYSlider.ChangeDefault(this._defPosY);
                this.Position_Spinner.ChangeDefault(this._defPosX, QuadSpinner.XValueProperty);
                this.Position_Spinner.ChangeDefault(this._defPosY, QuadSpinner.YValueProperty);
                // Binding2 is attached only here, after Tag is set. Enabled therefore drives the
                // visibility toggle both ways, and the toggle's Checked and Unchecked handlers
                // fire once the binding pushes the initial value.
                this.Hide_Group_Toggle.Tag = this;
                this.Hide_Group_Toggle.SetBinding(ToggleButton.IsCheckedProperty, binding2);
                this.Hide_Group_Toggle.IsEnabled = true;
                this.Hide_Group_Toggle.Visibility = Visibility.Visible;
                FlareFile flareStyle = null;
                string filename = this.MyLayer.Filename;
                if (!string.IsNullOrEmpty(filename)) {
                    try {
                        flareStyle = new FlareFile(filename);
                    } catch {
                        flareStyle = null;
                    }
                }
                this.FlareStyle = flareStyle;
                if (this.FlareStyle != null) {
                    this.ComboSourceSelected.Header = this.FlareStyle.BaseName.Replace("_", "__");
                }
            }
        }

        /// <summary>
        /// Handles both Checked and Unchecked. Turning the layer off also folds the panel shut, and
        /// an indeterminate (null) state is left alone.
        /// </summary>
        private void Hide_Group_Toggle_Checked(object sender, RoutedEventArgs e) {
            ToggleButton toggleButton = sender as ToggleButton;
            if (toggleButton == null) {
                return;
            }
            // This call precedes the null-state test so the parent is told about every change of
            // state.
            this.parentnotify(this, e);
            bool? isChecked = toggleButton.IsChecked;
            bool flag = false;
            if (isChecked.GetValueOrDefault() == flag & isChecked != null) {
                this.Parent_Expander_Toggle.IsChecked = new bool?(false);
            }
        }

        public void Expand(bool b) {
            this.Parent_Expander_Toggle.IsChecked = new bool?(b);
        }

        private void Remove_Clicked(object sender, RoutedEventArgs e) {
            // The layer is switched off before the remove callback runs, so the parent sees it
            // disabled first.
            this.Hide_Group_Toggle.IsChecked = new bool?(false);
            if (this.removeEvent != null) {
                this.removeEvent(this, EventArgs.Empty);
            }
        }

        private void Clone_Clicked(object sender, RoutedEventArgs e) {
            if (this.cloneEvent != null) {
                this.cloneEvent(this, EventArgs.Empty);
            }
        }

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
            // The popup closes on any outside click because StaysOpen is false. Escape held at the
            // moment of closing, or an empty name, cancels the rename, and the old name is kept.
            myTargPop.Closed += delegate(object zender, EventArgs ee) {
                if (Keyboard.IsKeyDown(Key.Escape)) {
                    return;
                }
                if (string.IsNullOrEmpty(((TextBoxPopup)((Popup)zender).Child).txtbx.Text)) {
                    return;
                }
                string text = tbpp.txtbx.Text;
                this.LayerName.Text = text;
                this.MyLayer.DisplayName = text;
            };
        }

        /// <summary>
        /// This runs for every real change of FlareStyle, including changes to null, and always
        /// ends by calling parentnotify. The FlareStyle setter is therefore not the only path that
        /// updates the header; binding or SetValue callers also reach it.
        /// </summary>
        private static void OnFlareStyleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            FlareControl flareControl = sender as FlareControl;
            if (flareControl == null) {
                return;
            }
            if (flareControl.MyLayer != null && flareControl.FlareStyle != null) {
                flareControl.MyLayer.Filename = flareControl.FlareStyle.FilePath;
            }
            if (flareControl.FlareStyle == null || string.IsNullOrEmpty(flareControl.FlareStyle.BaseName)) {
                flareControl.ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("SelectFlare");
            } else {
                flareControl.ComboSourceSelected.Header = flareControl.FlareStyle.BaseName.Replace("_", "__");
            }
            // parentnotify is invoked without a null check, so SetLayer must have supplied a
            // handler before FlareStyle changes. SetLayer itself assigns FlareStyle, which makes
            // the handler passed there a requirement.
            flareControl.parentnotify(sender, null);
        }

        /// <summary>
        /// Expanding starts the grid at 0 and animates it to FlareHeight. Collapsing starts from
        /// the current rendered height. FillBehavior.Stop drops the animated value when the run
        /// ends, so the completed handlers set the final Height. The handler names are swapped
        /// relative to what they finish: CollapseComplete ends an expand, and ExpandComplete ends a
        /// collapse.
        /// </summary>
        private static void OnRootExpandCallback(object sender, DependencyPropertyChangedEventArgs e) {
            FlareControl flareControl = sender as FlareControl;
            if (flareControl != null) {
                if (flareControl.RootExpand) {
                    flareControl.Flare_Control_Grid.Height = 0.0;
                    flareControl.Flare_Control_Grid.Visibility = Visibility.Visible;
                    DoubleAnimation doubleAnimation = new DoubleAnimation();
                    doubleAnimation.To = new double?(flareControl.FlareHeight);
                    doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.15));
                    doubleAnimation.Completed += new EventHandler(flareControl.CollapseComplete);
                    doubleAnimation.FillBehavior = FillBehavior.Stop;
                    flareControl.Flare_Control_Grid.BeginAnimation(FrameworkElement.HeightProperty, doubleAnimation);
                    return;
                }
                // The height is pinned to ActualHeight first so the collapse animation starts from
                // the visible size and not from a stale value.
                flareControl.Flare_Control_Grid.Height = flareControl.Flare_Control_Grid.ActualHeight;
                DoubleAnimation doubleAnimation2 = new DoubleAnimation();
                doubleAnimation2.To = new double?(0.0);
                doubleAnimation2.Duration = new Duration(TimeSpan.FromSeconds(0.15));
                doubleAnimation2.Completed += new EventHandler(flareControl.ExpandComplete);
                doubleAnimation2.FillBehavior = FillBehavior.Stop;
                flareControl.Flare_Control_Grid.BeginAnimation(FrameworkElement.HeightProperty, doubleAnimation2);
            }
        }

        private void CollapseComplete(object sender, EventArgs e) {
            this.Flare_Control_Grid.Height = this.FlareHeight;
        }

        private void ExpandComplete(object sender, EventArgs e) {
            this.Flare_Control_Grid.Height = 0.0;
            this.Flare_Control_Grid.Visibility = Visibility.Collapsed;
        }

        private void OnFoldoutDoubleClick(object sender, MouseButtonEventArgs e) {
            ToggleButton parent_Expander_Toggle = this.Parent_Expander_Toggle;
            bool? isChecked = this.Parent_Expander_Toggle.IsChecked;
            // An indeterminate state stays null instead of toggling.
            parent_Expander_Toggle.IsChecked = ((isChecked != null) ? new bool?(!isChecked.GetValueOrDefault()) : null);
        }

        /// <summary>
        /// This callback is not registered with any property shown here.
        /// </summary>
        private static void OnRootVisibilityCallback(object sender, DependencyPropertyChangedEventArgs e) {
            FlareControl flareControl = sender as FlareControl;
            if (flareControl != null) {
                if (flareControl.RootExpand) {
                    flareControl.Flare_Control_Grid.Visibility = Visibility.Visible;
                    DoubleAnimation doubleAnimation = new DoubleAnimation();
                    doubleAnimation.To = new double?(flareControl.Flare_Control_Grid.Height);
                    doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(5.0));
                    flareControl.Flare_Control_Grid.BeginAnimation(FrameworkElement.HeightProperty, doubleAnimation);
                    return;
                }
                flareControl.Flare_Control_Grid.Visibility = Visibility.Collapsed;
                DoubleAnimation doubleAnimation2 = new DoubleAnimation();
                doubleAnimation2.To = new double?(0.0);
                doubleAnimation2.Duration = new Duration(TimeSpan.FromSeconds(5.0));
                flareControl.Flare_Control_Grid.BeginAnimation(FrameworkElement.HeightProperty, doubleAnimation2);
            }
        }

        /// <summary>
        /// Setting the sliders pushes the values through their two-way bindings into the layer. The
        /// flare file is not touched, so "Default" in the source menu only resets the numeric
        /// settings.
        /// </summary>
        private void Reset() {
            this.PosXSlider.Value = this._defPosX;
            this.PosYSlider.Value = this._defPosY;
            this.BrightnessSlider.Value = this._defTransparency;
            this.FadeSlider.Value = this._defFadeOffscreen;
            this.ScaleSlider.Value = this._defScale;
            this.MaskedByVideo.IsChecked = new bool?(this._defMasked);
            this.parentnotify(this, new RoutedEventArgs());
        }

        private void Reset_Click(object sender, RoutedEventArgs e) {
            this.Reset();
        }

        private void DefaultMenuClick(object sender, RoutedEventArgs e) {
            this.Reset();
        }

        private void Browse_Click(object sender, RoutedEventArgs e) {
            if (this.standalone) {
                string filter = "VSE Lens Flare|*.flare";
                Action<List<string>> onDialogClosed = delegate(List<string> openfiles) {
                    if (openfiles.Count > 0) {
                        string item = openfiles.First<string>();
                        // A path under FlaresLocation is made relative by cutting off the prefix,
                        // using a case-insensitive test. For example, with FlaresLocation
                        // "C:\Flares\", "c:\flares\a.flare" becomes "a.flare". The MRU list still
                        // receives the full path. FlaresLocation must be non-null before browsing.
                        if (item.ToLower().StartsWith(this.FlaresLocation.ToLower())) {
                            item = item.Remove(0, this.FlaresLocation.Length);
                        }
                        try {
                            this.FlareStyle = new FlareFile(item);
                            this.ComboSourceSelected.Header = this.FlareStyle.BaseName.Replace("_", "__");
                        } catch {
                            this.FlareStyle = null;
                        }
                        // The layer is enabled even when loading failed and FlareStyle was set to
                        // null.
                        this.Hide_Group_Toggle.IsChecked = new bool?(true);
                        this.parentnotify(this, new RoutedEventArgs());
                        MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
                        if (mainWindow != null) {
                            mainWindow.AddMRUflare(openfiles.First<string>());
                        }
                    }
                    Mouse.OverrideCursor = null;
                };
                // The dialog is asynchronous, so the work is done in onDialogClosed. This branch
                // returns early, and the cursor is reset inside the callback.
                Win32OpenFileDialogUtil.ShowOpenFileDialog("Select Image", this.FlaresLocation, filter, false, onDialogClosed, null, Application.Current.MainWindow);
                return;
            }
            // Only the first file the browser returns is used; both branches below break after it.
            using (List<string>.Enumerator enumerator = FileBrowserHelper.XDFileBrowserController.StartFileBrowser(this, SelectionMode.Single, DirectoryProperties.ShortcutType.shortcut_static_flare, DirectoryProperties.ShortcutType.shortcut_static_flare).GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    string item2 = enumerator.Current;
                    string item = item2;
                    if (item.ToLower().StartsWith(this.FlaresLocation.ToLower())) {
                        item = item.Remove(0, this.FlaresLocation.Length);
                    }
                    try {
                        this.FlareStyle = new FlareFile(item);
                        this.ComboSourceSelected.Header = this.FlareStyle.BaseName.Replace("_", "__");
                    } catch {
                        this.FlareStyle = null;
                    }
                    this.Hide_Group_Toggle.IsChecked = new bool?(true);
                    this.parentnotify(this, new RoutedEventArgs());
                    MainWindow mainWindow2 = Window.GetWindow(this) as MainWindow;
                    if (mainWindow2 != null) {
                        mainWindow2.AddMRUflare(item2);
                        break;
                    }
                    break;
                }
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// The submenu is rebuilt each time it opens, so the list always reflects the current MRU
        /// contents. If the list is empty, a single disabled placeholder is shown.
        /// </summary>
        private void RecentMenu_SubmenuOpened(object sender, RoutedEventArgs e) {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) {
                return;
            }
            menuItem.Items.Clear();
            if (this.MRUflares.Count < 1) {
                MenuItem menuItem2 = new MenuItem();
                menuItem2.Header = Framework.UI.Localization.LocalizedString.GetStringResource("NoRecentItems");
                menuItem2.IsEnabled = false;
                menuItem.Items.Add(menuItem2);
                return;
            }
            foreach (string text in this.MRUflares) {
                MenuItem menuItem3 = new MenuItem();
                TextBlock textBlock = new TextBlock();
                textBlock.Text = Path.GetFileNameWithoutExtension(text);
                menuItem3.Header = textBlock;
                menuItem3.Tag = text;
                menuItem3.Click += new RoutedEventHandler(this.RecentMenu_Click);
                menuItem.Items.Add(menuItem3);
            }
        }

        /// <summary>
        /// OriginalSource is used because this handler sits both on the Recent parent and on each
        /// entry. The parent has no string Tag, so clicks that bubble up to it are ignored.
        /// e.Handled stops the parent from handling the same click a second time.
        /// </summary>
        private void RecentMenu_Click(object sender, RoutedEventArgs e) {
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
            e.Handled = true;
            try {
                string str = text;
                if (str.ToLower().StartsWith(this.FlaresLocation.ToLower())) {
                    str = str.Remove(0, this.FlaresLocation.Length);
                }
                this.FlareStyle = new FlareFile(str);
                this.ComboSourceSelected.Header = this.FlareStyle.BaseName.Replace("_", "__");
                // Unlike Browse, a load failure here leaves the Enabled state unchanged.
                this.Hide_Group_Toggle.IsChecked = new bool?(true);
            } catch {
                this.FlareStyle = null;
            }
            this.parentnotify(this, new RoutedEventArgs());
            MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null) {
                mainWindow.AddMRUflare(text);
            }
        }
    }
}
