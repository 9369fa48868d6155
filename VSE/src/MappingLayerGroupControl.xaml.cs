/*
 * Edits one MappingLayerGroup through a WPF user control. SetLayer binds the sliders, check boxes
 * and spinners to the layer's properties, records the layer's starting values as reset defaults,
 * and decides which source entries and panels show. The menu handlers switch the layer's source
 * between the four video inputs, a browsed image and a recent image. Each switch sets ProxyName
 * and VideoInput, calls ReloadProxy and then invokes the handler given to SetLayer. The def*
 * fields, sizeratio and updateson are filled by SetLayer and ResetPosition and read by the size
 * and lock handlers, so SetLayer with a non-null layer has to run before the menus or sliders are
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Components.LiveSet.Preview.CLR;
using Framework.UI.Localization;
using Components.UI.Controls;
using Framework.UI;

namespace VSE
{
    /// <summary>
    /// Interaction logic for MappingLayerGroupControl.xaml
    /// </summary>
    public partial class MappingLayerGroupControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Backing value for Indent; only its setter changes it, and that setter also recomputes
        /// TabMargin.
        /// </summary>
        private int m_indent;

        /// <summary>
        /// The layer this control edits, set by SetLayer; Enabled, LayerIndex and every source and
        /// reset handler read or write it directly.
        /// </summary>
        public Components.LiveSet.Preview.CLR.MappingLayerGroup MyLayer;

        /// <summary>
        /// Handler supplied to SetLayer and invoked with this control as sender after each source
        /// change, keyable change and position reset.
        /// </summary>
        private System.Windows.RoutedEventHandler parentnotify;
        /// <summary>
        /// While false, SizeSlider_ValueChanged and Lock_Scale_Checked do nothing, so SetLayer and
        /// ResetPosition can set size values without the locked-aspect logic rewriting the other
        /// dimension.
        /// </summary>
        private bool updateson;
        /// <summary>
        /// Recent image paths used to build the Recent submenu; SetLayer keeps the previous list
        /// when it is passed null.
        /// </summary>
        private ObservableCollection<string> MRUimages;

        /// <summary>
        /// Selects how Browse asks for a file: true uses the Win32 open-file dialog with a
        /// callback, false uses the application's file browser, which returns its result directly.
        /// </summary>
        public bool standalone = false;

        /// <summary>
        /// Boolean registered as an attached property with a default of false; changes go through
        /// OnLogoExpandCallback.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LogoExpandProperty =
                     System.Windows.DependencyProperty.RegisterAttached("LogoExpand",
                     typeof(bool), typeof(MappingLayerGroupControl),
                     new System.Windows.UIPropertyMetadata(false, OnLogoExpandCallback));
        public bool LogoExpand
        {
            get
            {
                return (bool)base.GetValue(LogoExpandProperty);
            }
            set
            {
                base.SetValue(LogoExpandProperty, value);
            }
        }

        /// <summary>
        /// Left inset for the tab, defaulting to zero on all sides; the Indent setter is the only
        /// code here that writes it.
        /// </summary>
        public static readonly DependencyProperty TabMarginProperty =
                    DependencyProperty.RegisterAttached("TabMargin",
                    typeof(Thickness), typeof(MappingLayerGroupControl),
                    new UIPropertyMetadata((new Thickness(0, 0, 0, 0))));
        public Thickness TabMargin
        {
            get
            {
                return (Thickness)base.GetValue(TabMarginProperty);
            }
            set
            {
                base.SetValue(TabMarginProperty, value);
            }
        }

        /// <summary>
        /// Nesting depth of the group. Each level adds 20 to the left of TabMargin, so Indent 2
        /// gives a left margin of 40 and Indent 0 gives none.
        /// </summary>
        public int Indent {
            get
            {
                return m_indent;
            }
            set
            {
                m_indent = value;
                this.TabMargin = new Thickness(20*FixedConvert.ToDouble( m_indent), 0,0,0 );
            }
        }


        /// <summary>
        /// Passes straight through to MyLayer, so reading or writing it before SetLayer has stored
        /// a layer fails.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return MyLayer.Enabled;
            }
            set
            {
                MyLayer.Enabled = value;
            }
        }

        /// <summary>
        /// Reads and writes MyLayer.Index directly, with no range check in this control.
        /// </summary>
        public Int32 LayerIndex
        {
            get { return MyLayer.Index; }
            set { MyLayer.Index = value; } 
        }

        /// <summary>
        /// Number of video inputs offered. SetLayer only checks for exactly 2, which collapses
        /// inputs C and D; any other value leaves all four shown.
        /// </summary>
        public int MaxVideoSources
        {
            get { return m_maxVideoSources; }
            set { m_maxVideoSources = value; }
        }
        private int m_maxVideoSources = 4;

        public MappingLayerGroupControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the input count before InitializeComponent so it is in place before SetLayer reads
        /// it.
        /// </summary>
        public MappingLayerGroupControl(int maxSources)
        {
            m_maxVideoSources = maxSources;
            
            InitializeComponent();
        }

        /// <summary>
        /// Width divided by height of the layer, kept so that locked scaling changes both
        /// dimensions together. SetLayer, ResetPosition and Lock_Scale_Checked set it.
        /// </summary>
        private double sizeratio = 1;
        /// <summary>
        /// Reset targets for position, size and rotation. SetLayer overwrites them from the layer.
        /// Position and size are multiplied by 100 there, while the rotations are copied unscaled.
        /// </summary>
        private double defPosX = 100;
        private double defPosY = 100;
        private double defSizeX = 100;
        private double defSizeY = 100;
        private bool  defLockAspect = true;
        private double defRotX = 0;
        private double defRotY = 0;
        private double defRotZ = 0;

        /// <summary>
        /// Reset targets for the color panel. Of these, SetLayer reads only alpha and shadow
        /// opacity from the layer. Brightness, contrast, hue and saturation keep these initial
        /// values, so a color reset always returns them to 100, 100, 0 and 100.
        /// </summary>
        private double defAlpha = 100;
        private double defBrightness = 100;
        private double defContrast = 100;
        private double defHue = 0;
        private double defSaturation = 100;
        private double defShadowOpacity = 60;
        private bool defKeyable = false;

        private void ToggleRoot()
        {

        }

        
        /// <summary>
        /// Connects every control to targetlayer and records defaults, returning without changes
        /// when targetlayer is null. Size bindings are made with updateson off so the initial
        /// values don't trigger proportional resizing. The method also chooses the source header,
        /// keyable state and DefaultProxy from VideoInput, and shows the shadow and color panels
        /// only for the child layer types it finds.
        /// </summary>
        public void SetLayer(Components.LiveSet.Preview.CLR.MappingLayerGroup targetlayer, ObservableCollection<string> MRUlist, RoutedEventHandler parentevent)
        {
            System.Windows.Visibility secondaryVideoVis = Visibility.Visible;
            if (m_maxVideoSources == 2)
            {
                // Hide video sources C & D
                secondaryVideoVis = Visibility.Collapsed;
            }
            this.parentnotify = parentevent;
            // A null list keeps whatever recent list was stored before, so calling SetLayer again
            // with null does not clear the Recent menu.
            if (MRUlist != null)
            {
                MRUimages = MRUlist;
            }

            if (targetlayer != null)
            {
                MyLayer = targetlayer;
				if (targetlayer.UserVisible)
                {
					this.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					this.Visibility = System.Windows.Visibility.Collapsed;
				}
                
                ComboSourceSelected.Header = targetlayer.ProxyName;

                Binding keyBinding = new Binding("Keyable") { Source = targetlayer, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
                KeyableCheckBox.SetBinding(CheckBox.IsCheckedProperty, keyBinding);
                // Removing the handlers before adding them keeps one subscription each when
                // SetLayer runs more than once on the same control; otherwise KeyableChanged would
                // fire, and notify the parent, once per call.
                KeyableCheckBox.Checked -= new RoutedEventHandler(this.KeyableChanged);
                KeyableCheckBox.Unchecked -= new RoutedEventHandler(this.KeyableChanged);
                KeyableCheckBox.Checked += new RoutedEventHandler(this.KeyableChanged);
                KeyableCheckBox.Unchecked += new RoutedEventHandler(this.KeyableChanged);
                // defKeyable is what DefaultMenuClick restores to the layer and the check box.
                defKeyable = MyLayer.Keyable;
                MyLayer.Keyable = defKeyable;
                
                Binding nameBind = new Binding("DisplayName") { Source = targetlayer };
                NameHeader.SetBinding(ContentControl.ContentProperty, nameBind);

                // Defaults are the layer values times 100. For example, PositionX 0.5 becomes a
                // default of 50, on the same scale as the percentage-converted bindings below.
                defPosX = MyLayer.PositionX * 100;
                defPosY = MyLayer.PositionY * 100;
                defSizeX = MyLayer.SizeX * 100;
                defSizeY = MyLayer.SizeY * 100;
                defRotX = MyLayer.RotationX;
                defRotY = MyLayer.RotationY;
                defRotZ = MyLayer.RotationZ;
                defAlpha = MyLayer.Alpha * 100;
                defShadowOpacity = MyLayer.ShadowOpacity * 100;

                Binding posXBinding = new Binding("PositionX") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true, Converter = new FloatToPercentageConverter() };
                PosXSlider.SetBinding(TextSlider.ValueProperty, posXBinding);
                PosXSlider.ChangeDefault(defPosX);

                Binding posYBinding = new Binding("PositionY") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true, Converter = new FloatToPercentageConverter() };
                PosYSlider.SetBinding(TextSlider.ValueProperty, posYBinding);
                PosYSlider.ChangeDefault(defPosY);

                // The quad spinners get the same X and Y defaults as the matching single sliders,
                // so both reset to one value.
                Position_Spinner.ChangeDefault(defPosX, Components.UI.Controls.QuadSpinner.XValueProperty);
                Position_Spinner.ChangeDefault(defPosY, Components.UI.Controls.QuadSpinner.YValueProperty);

                updateson = false;
                // A zero height would make sizeratio infinite or NaN. The layer itself is changed
                // to a tiny height, not just the local copy, and so is the height a reset restores.
                if (targetlayer.SizeY == 0)
                {
                    targetlayer.SizeY = 0.0001;
                    defSizeY = targetlayer.SizeY * 100;
                }
				// For example, SizeX 0.5 and SizeY 0.25 give a ratio of 2. The ratio is unit-free,
				// so it applies unchanged to the ×100 slider values.
				sizeratio = targetlayer.SizeX / targetlayer.SizeY;
                    
                Binding sizeXBinding = new Binding("SizeX") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true, Converter = new FloatToPercentageConverter() };
                SizeXSlider.SetBinding(TextSlider.ValueProperty, sizeXBinding);
                SizeXSlider.ChangeDefault(defSizeX);

                Binding sizeYBinding = new Binding("SizeY") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true, Converter = new FloatToPercentageConverter() };
                SizeYSlider.SetBinding(TextSlider.ValueProperty, sizeYBinding);
                SizeYSlider.ChangeDefault(defSizeY);

                Size_Spinner.ChangeDefault(defSizeX, Components.UI.Controls.QuadSpinner.XValueProperty);
                Size_Spinner.ChangeDefault(defSizeY, Components.UI.Controls.QuadSpinner.YValueProperty);

                // Recorded so ResetPosition can restore the lock state as well as the sizes.
                defLockAspect = targetlayer.LockAspect;
                
                Binding lockAspectBinding = new Binding("LockAspect") { Source = targetlayer, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
                Lock_Scale.SetBinding(ToggleButton.IsCheckedProperty, lockAspectBinding);

                // Turned back on only after the lock binding exists, so binding IsChecked does not
                // make Lock_Scale_Checked recompute the ratio from half-bound sliders.
                updateson = true;


                // Rotation bindings have no converter, which is why defRotX, defRotY and defRotZ
                // are taken from the layer without the ×100 scaling.
                Binding rotZBinding = new Binding("RotationZ") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true };
                RotZSlider.SetBinding(TextSlider.ValueProperty, rotZBinding);
                RotZSlider.ChangeDefault(defRotZ);

                Binding rotXBinding = new Binding("RotationX") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true };
                RotXSlider.SetBinding(TextSlider.ValueProperty, rotXBinding);
                RotXSlider.ChangeDefault(defRotX);

                Binding rotYBinding = new Binding("RotationY") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true };
                RotYSlider.SetBinding(TextSlider.ValueProperty, rotYBinding);
                RotYSlider.ChangeDefault(defRotY);

                Rotation_Spinner.ChangeDefault(defRotX, Components.UI.Controls.QuadSpinner.XValueProperty);
                Rotation_Spinner.ChangeDefault(defRotY, Components.UI.Controls.QuadSpinner.YValueProperty);
                Rotation_Spinner.ChangeDefault(defRotZ, Components.UI.Controls.QuadSpinner.ZValueProperty);

                Binding alphaBinding = new Binding("Alpha") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true, Converter = new FloatToPercentageConverter() };
                AlphaSlider.SetBinding(TextSlider.ValueProperty, alphaBinding);
                AlphaSlider.ChangeDefault(defAlpha);

                Binding contrastBinding = new Binding("Contrast") { Converter = new FloatToPercentageConverter(), Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true };
                ContrastSlider.SetBinding(TextSlider.ValueProperty, contrastBinding);
                ContrastSlider.ChangeDefault(defContrast);

                Binding hueBinding = new Binding("Hue") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true };
                HueSlider.SetBinding(TextSlider.ValueProperty, hueBinding);
                HueSlider.ChangeDefault(defHue);

                Binding brightnessBinding = new Binding("Brightness") { Converter = new FloatToPercentageConverter(), Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true };
                BrightnessSlider.SetBinding(TextSlider.ValueProperty, brightnessBinding);
                BrightnessSlider.ChangeDefault(defBrightness);

                Binding saturationBinding = new Binding("Saturation") { Converter = new FloatToPercentageConverter(), Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true };
                SaturationSlider.SetBinding(TextSlider.ValueProperty, saturationBinding);
                SaturationSlider.ChangeDefault(defSaturation);

                // Only the on/off state is bound here; there is no stored default for it, and
                // neither reset handler changes it.
                Binding shadowEnabledBinding = new Binding("ShadowEnabled") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true };
                ShadowEnabledButton.SetBinding(CheckBox.IsCheckedProperty, shadowEnabledBinding);

                Binding shadowOpacityBinding = new Binding("ShadowOpacity") { Source = targetlayer, Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnTargetUpdated = true, NotifyOnSourceUpdated = true, Converter = new FloatToPercentageConverter() };
                ShadowOpacitySlider.SetBinding(TextSlider.ValueProperty, shadowOpacityBinding);
                ShadowOpacitySlider.ChangeDefault(defShadowOpacity);

                                 
                // Build Source Combo
                this.InputA.Visibility = System.Windows.Visibility.Visible;
                // Inputs A and B start visible, and C and D follow MaxVideoSources. The
                // image-source branch below can still collapse all four.
                this.InputB.Visibility = System.Windows.Visibility.Visible;
                this.InputC.Visibility = secondaryVideoVis;
                this.InputD.Visibility = secondaryVideoVis;
                // Hidden, unlike Collapsed, keeps the check box's layout space when the layer has
                // no optional key.
                if (MyLayer.KeyOptional)
                {
                    this.KeyableCheckBox.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.KeyableCheckBox.Visibility = System.Windows.Visibility.Hidden;
                }

                // VideoInput 0 to 3 selects input A to D. The header shows the localized input
                // name, DefaultProxy gets the matching marker string that DefaultMenuClick
                // recognises, and keying is enabled. Any other value is treated as an image
                // source.
                if (MyLayer.VideoInput == 0)
                {
                    ComboSourceSelected.Header = LocalizedString.GetStringResource("InputA");
                    MyLayer.DefaultProxy = "###inputa###";
                    KeyableCheckBox.IsEnabled = true;
                }
                else if (MyLayer.VideoInput == 1)
                {
                    ComboSourceSelected.Header = LocalizedString.GetStringResource("InputB");
                    MyLayer.DefaultProxy = "###inputb###";
                    KeyableCheckBox.IsEnabled = true;
                }
                else if (MyLayer.VideoInput == 2)
                {
                    ComboSourceSelected.Header = LocalizedString.GetStringResource("InputC");
                    MyLayer.DefaultProxy = "###inputc###";
                    KeyableCheckBox.IsEnabled = true;
                }
                else if (MyLayer.VideoInput == 3)
                {
                    ComboSourceSelected.Header = LocalizedString.GetStringResource("InputD");
                    MyLayer.DefaultProxy = "###inputd###";
                    KeyableCheckBox.IsEnabled = true;
                }
                else
                {
                    // Both branches show the proxy name. When video is not allowed, all four input
                    // entries are also collapsed, leaving only image sources in the menu.
                    if (MyLayer.AllowVideo)
                    {
                        ComboSourceSelected.Header = MyLayer.ProxyName;
                    }
                    else
                    {
                        ComboSourceSelected.Header = MyLayer.ProxyName;
                        InputA.Visibility = System.Windows.Visibility.Collapsed;
                        InputB.Visibility = System.Windows.Visibility.Collapsed;
                        InputC.Visibility = System.Windows.Visibility.Collapsed;
                        InputD.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    KeyableCheckBox.IsEnabled = false;
                    // For an image source, the current proxy path itself becomes what a default
                    // reset returns to.
                    MyLayer.DefaultProxy = MyLayer.ProxyName;
                }

                bool gotmixedlayer = false;
                bool gotshadowlayer = false;

                // The types are compared exactly, so subclasses of MappingLayerEx or
                // ShadowMappingLayer do not set the flags.
                foreach (Components.LiveSet.Preview.CLR.Layer l in MyLayer.Layers)
                {
                    if (typeof(Components.LiveSet.Preview.CLR.MappingLayerEx) == l.GetType())
                    {
                        gotmixedlayer = true;
                    }
                    else if (typeof(Components.LiveSet.Preview.CLR.ShadowMappingLayer) == l.GetType())
                    {
                        gotshadowlayer = true;
                    }
                }

                // The shadow panel gets its own margin only when the color panel will be
                // collapsed; with both present, the margin from the markup is left as it is.
                if (gotshadowlayer)
                {
                    ShadowControl_grid.Visibility = Visibility.Visible;
                    if (!gotmixedlayer)
                    {
                        ShadowControl_grid.Margin = new Thickness(14, 21, 0, 0);
                    }
                }
                else
                {
                    ShadowControl_grid.Visibility = Visibility.Collapsed;
                }

                if (gotmixedlayer)
                {
                    
                    Color_Control_grid.Visibility = Visibility.Visible;
                }
                else
                {
                    Color_Control_grid.Visibility = Visibility.Collapsed;
                }
            }
        }
         
        /// <summary>
        /// When Lock_Scale is checked, changing one size slider sets the other from sizeratio.
        /// Height is width divided by the ratio, and width is height times it, so with ratio 2,
        /// setting width to 80 sets height to 40. A zero ratio is first replaced by 0.0001. Any
        /// slider other than SizeXSlider is treated as the height slider.
        /// </summary>
        private void SizeSlider_ValueChanged(object sender, TextSliderValueChangedEventArgs e)
        {
            if (!updateson)
            {
                return;
            }
            TextSlider target = sender as TextSlider;
            if (target != null)
            {
                if (Lock_Scale.IsChecked == true)
                {
                    if (sizeratio == 0)
                    {
                        // don't div by zero
                        sizeratio = 0.0001;
                    }
                    // The slider is identified by its XAML name, so renaming SizeXSlider in the
                    // markup would route its changes through the height branch.
                    if (target.Name == "SizeXSlider")
                    {
                        SizeYSlider.Value = SizeXSlider.Value / sizeratio;
                    }
                    else 
                    {
                        SizeXSlider.Value = SizeYSlider.Value * sizeratio;
                    }
                }
            }
        }

        private static void OnLogoExpandCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
           
            
        }

        private void SourceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        /// <summary>
        /// Keyable is bound to the layer, so by the time this runs the layer holds the new value,
        /// and ReloadProxy rebuilds the source with it. Calls made before SetLayer stored a layer
        /// are ignored.
        /// </summary>
        private void KeyableChanged(object sender, RoutedEventArgs e)
        {
            if (MyLayer == null)
            {
                return;
            }
            MyLayer.ReloadProxy();
            this.parentnotify(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Restores the keyable flag, then the source recorded in DefaultProxy by SetLayer. Each
        /// input marker maps back to its header, graphic file and VideoInput 0 to 3. Any other
        /// value is taken as an image path, with VideoInput -1 and keying disabled. An empty
        /// DefaultProxy resets only the keyable flag and skips ReloadProxy and the parent
        /// notification.
        /// </summary>
        private void DefaultMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem s = sender as MenuItem;
            if (s == null)
            {
                return;
            }
            
            MyLayer.Keyable = defKeyable;        
            KeyableCheckBox.IsChecked = defKeyable;

            if (string.IsNullOrEmpty(MyLayer.DefaultProxy))
            {
                return;
            }
            if (MyLayer.DefaultProxy == "###inputa###")
            {
                ComboSourceSelected.Header = LocalizedString.GetStringResource("InputA");
                MyLayer.ProxyName = "A_Graphic.png";
                MyLayer.VideoInput = 0;
                KeyableCheckBox.IsEnabled = true;
                MyLayer.ReloadProxy();
                parentnotify(this, new RoutedEventArgs());
                return;
            }
            if (MyLayer.DefaultProxy == "###inputb###")
            {
                ComboSourceSelected.Header = LocalizedString.GetStringResource("InputB");
                MyLayer.ProxyName = "B_Graphic.png";
                MyLayer.VideoInput = 1;
                KeyableCheckBox.IsEnabled = true;
                MyLayer.ReloadProxy();
                parentnotify(this, new RoutedEventArgs());
                return;
            } 
            if (MyLayer.DefaultProxy == "###inputc###")
            {
                ComboSourceSelected.Header = LocalizedString.GetStringResource("InputC");
                MyLayer.ProxyName = "C_Graphic.png";
                MyLayer.VideoInput = 2;
                KeyableCheckBox.IsEnabled = true;
                MyLayer.ReloadProxy();
                parentnotify(this, new RoutedEventArgs());
                return;
            } 
            if (MyLayer.DefaultProxy == "###inputd###")
            {
                ComboSourceSelected.Header = LocalizedString.GetStringResource("InputD");
                MyLayer.ProxyName = "D_Graphic.png";
                MyLayer.VideoInput = 3;
                KeyableCheckBox.IsEnabled = true;
                MyLayer.ReloadProxy();
                parentnotify(this, new RoutedEventArgs());
                return;
            }
            MyLayer.VideoInput = -1;
            MyLayer.ProxyName = MyLayer.DefaultProxy;
            // The header shows only the file name, while ProxyName keeps the full path.
            ComboSourceSelected.Header = Path.GetFileName(MyLayer.DefaultProxy);
            KeyableCheckBox.IsEnabled = false;
            MyLayer.ReloadProxy();
            parentnotify(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Dispatches on the clicked menu item's XAML name. The four input cases pair each input
        /// with its graphic file and VideoInput index. Browse picks an image file and switches the
        /// layer to it with VideoInput -1 and keying disabled. Names that match no case do nothing.
        /// </summary>
        private void InputClick(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem s = sender as System.Windows.Controls.MenuItem;
            if (s == null)
            {
                return;
            }
            switch (s.Name)
            {
                case "InputA":
                    ComboSourceSelected.Header = LocalizedString.GetStringResource("InputA");
                    MyLayer.ProxyName = "A_Graphic.png";
                    MyLayer.VideoInput = 0;
                    KeyableCheckBox.IsEnabled = true;
                    MyLayer.ReloadProxy();
                    parentnotify(this, new RoutedEventArgs());
                    break;


                case "InputB":
                    ComboSourceSelected.Header = LocalizedString.GetStringResource("InputB");
                    MyLayer.ProxyName = "B_Graphic.png";
                    MyLayer.VideoInput = 1;
                    KeyableCheckBox.IsEnabled = true;
                    MyLayer.ReloadProxy();
                    parentnotify(this, new RoutedEventArgs());
                    break;

                case "InputC":
                    ComboSourceSelected.Header = LocalizedString.GetStringResource("InputC");
                    MyLayer.ProxyName = "C_Graphic.png";
                    MyLayer.VideoInput = 2;
                    KeyableCheckBox.IsEnabled = true;
                    MyLayer.ReloadProxy();
                    parentnotify(this, new RoutedEventArgs());
                    break;

                case "InputD":
                    ComboSourceSelected.Header = LocalizedString.GetStringResource("InputD");
                    MyLayer.ProxyName = "D_Graphic.png";
                    MyLayer.VideoInput = 3;
                    KeyableCheckBox.IsEnabled = true;
                    MyLayer.ReloadProxy();
                    parentnotify(this, new RoutedEventArgs());
                    break;

                case "Browse":
                    if (standalone)
                    {
                        var filter = "VSE Images|*.BMP;*.JPG;*.PNG|All Files|*.*";

                        // Runs when the dialog returns. Only the first chosen file is used, and
                        // with no files the layer is left unchanged. Either way the cursor
                        // override is cleared at the end.
                        Action<System.Collections.Generic.List<System.String>> openfileaction = new Action<System.Collections.Generic.List<System.String>>(delegate (System.Collections.Generic.List<System.String> openfiles)
                        {
                            if (openfiles.Count > 0)
                            {
                                MyLayer.VideoInput = -1;
                                MyLayer.ProxyName = openfiles.First();
                                ComboSourceSelected.Header = System.IO.Path.GetFileName(openfiles.First());
                                KeyableCheckBox.IsEnabled = false;
                                MyLayer.ReloadProxy();
                                parentnotify(this, new RoutedEventArgs());
                                // The recent list is updated only when the hosting window is a
                                // MainWindow; otherwise the new source still applies but is not
                                // recorded.
                                MainWindow m = System.Windows.Window.GetWindow(this) as MainWindow;
                                if (m != null)
                                {
                                    m.AddMRUimage(openfiles.First());
                                }
                            }
                            Mouse.OverrideCursor = null;
                        });

                        Components.UI.Config.Win32OpenFileDialogUtil.ShowOpenFileDialog(@"Select Image", null, filter, false, openfileaction, null, Application.Current.MainWindow);
                    }
                    else
                    {
                        System.Collections.Generic.List<string> results;
                        // The browser returns its selection as a list. The loop breaks after the
                        // first entry, so an empty list changes nothing and extra entries are
                        // ignored.
                        results = Components.UI.FileBrowsers.FileBrowserHelper.XDFileBrowserController.StartFileBrowser(this, System.Windows.Controls.SelectionMode.Single, Components.UI.Config.DirectoryProperties.ShortcutType.Graphics, Components.UI.Config.DirectoryProperties.ShortcutType.Local);
                        foreach (string result in results)
                        {
                            System.Diagnostics.Debug.WriteLine("File Browser returned: " + result);
                            MyLayer.VideoInput = -1;
                            MyLayer.ProxyName = result;
                            ComboSourceSelected.Header = System.IO.Path.GetFileName(result);
                            KeyableCheckBox.IsEnabled = false;
                            MyLayer.ReloadProxy();
                            parentnotify(this, new RoutedEventArgs());
                            MainWindow m = System.Windows.Window.GetWindow(this) as MainWindow;
                            if (m != null)
                            {
                                m.AddMRUimage(result);
                            }
                            else
                            {
                                System.Diagnostics.Debug.WriteLine("RecentAssetClicked: Couldn't get MainWindow");
                            }
                            break;
                        }
                        Mouse.OverrideCursor = null;
                    }
                    break;
            }

        }

        /// <summary>
        /// Attached to each item built in RecentMenu_SubmenuOpened, with the full path in Tag.
        /// Items without a header or a string Tag, such as the disabled placeholder, are ignored.
        /// The chosen path then becomes an image source, as with Browse.
        /// </summary>
        private void RecentMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem s = e.OriginalSource as System.Windows.Controls.MenuItem;

            if (s == null)
            {
                return;
            }
            if (s.Header == null)
            {
                return;
            }
            string path = s.Tag as string;
            if (path == null)
            {
                return;
            }

            // Marking the event handled keeps the click from being processed again by handlers
            // further up the menu.
            e.Handled = true;
            MyLayer.VideoInput = -1;
            KeyableCheckBox.IsEnabled = false;
            MyLayer.ProxyName = path;
            ComboSourceSelected.Header = System.IO.Path.GetFileName(path);
            MyLayer.ReloadProxy();
            parentnotify(this, new RoutedEventArgs());

            MainWindow m = System.Windows.Window.GetWindow(this) as MainWindow;
            if (m != null)
            {
                // Adding the path again passes the reused image to MainWindow.AddMRUimage, just as
                // a newly browsed one is.
                m.AddMRUimage(path);
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("RecentAssetClicked: Couldn't get MainWindow");
            }

        }

        /// <summary>
        /// Writes the stored defaults back into the position, rotation and size sliders, and their
        /// bindings carry them to the layer. updateson is off meanwhile, so neither size change
        /// rescales the other and the lock toggle does not recompute the ratio. The ratio is then
        /// rebuilt from the restored sizes; for example, defaults of 50 and 25 give 2.
        /// </summary>
        private void ResetPosition()
        {
            updateson = false;
            PosXSlider.Value = defPosX;
            PosYSlider.Value = defPosY;
            RotZSlider.Value = defRotZ;
            RotXSlider.Value = defRotX;
            RotYSlider.Value = defRotY;
            SizeYSlider.Value = defSizeY;
            SizeXSlider.Value = defSizeX;
            Lock_Scale.IsChecked = defLockAspect;
            // Computed after both sizes are restored. With the class defaults of 100 and 100,
            // before SetLayer has run, this gives 1.
            sizeratio = SizeXSlider.Value / SizeYSlider.Value;

            updateson = true;
            parentnotify(this, new RoutedEventArgs());
        }

        
        private void OnResetPositionClick(object sender, RoutedEventArgs e)
        {
            ResetPosition();
        }

        /// <summary>
        /// Unlike ResetPosition, this neither suspends updateson nor invokes the parent handler.
        /// The values reach the layer only through the two-way bindings. As noted on the fields,
        /// only alpha and shadow opacity return to values read from the layer.
        /// </summary>
        private void OnResetColorClick(object sender, RoutedEventArgs e)
        {
            AlphaSlider.Value = defAlpha;
            ContrastSlider.Value = defContrast;
            BrightnessSlider.Value = defBrightness;
            HueSlider.Value = defHue;
            SaturationSlider.Value = defSaturation;
            ShadowOpacitySlider.Value = defShadowOpacity;
        }
        /// <summary>
        /// Rebuilds the submenu each time it opens, so it reflects the current contents of
        /// MRUimages. Each entry shows just the file name and keeps the full path in Tag for
        /// RecentMenu_Click. An empty list yields one disabled localized placeholder.
        /// </summary>
        private void RecentMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem s = sender as MenuItem;
            if (s == null)
            {
                return;
            }
            s.Items.Clear();

                if (MRUimages.Count < 1)
                {
                    MenuItem m = new System.Windows.Controls.MenuItem();
                    m.Header = LocalizedString.GetStringResource("NoRecentItems");
                    m.IsEnabled = false;

                    s.Items.Add(m);
                }
                else
                {
                    foreach (string file in MRUimages)
                    {
                        System.Windows.Controls.MenuItem m = new System.Windows.Controls.MenuItem();
                        System.Windows.Controls.TextBlock t = new System.Windows.Controls.TextBlock();
                        t.Text = System.IO.Path.GetFileName(file);
                        m.Header = t;
                        m.Tag = file;

                        m.Click += new RoutedEventHandler(this.RecentMenu_Click);

                        s.Items.Add(m);
                    }
                }
        }

        /// <summary>
        /// Fixes the proportion at the moment the lock is turned on. For example, sliders at 60 and
        /// 20 give a ratio of 3 for later locked edits. While updateson is off, SetLayer and
        /// ResetPosition set the ratio themselves, so nothing is done here.
        /// </summary>
        private void Lock_Scale_Checked(object sender, RoutedEventArgs e)
        {
            if (updateson)
            {
                sizeratio = SizeXSlider.Value / SizeYSlider.Value;
            }
        }


    }
}
