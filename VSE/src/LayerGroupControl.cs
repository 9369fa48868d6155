/*
 * Shows one LayerGroup as a row in a layer tree, with its name, an enable toggle, a style picker
 * and a panel of children that slides open and shut. SetLayer must run first: it stores the group,
 * adds the caller's notify and fade handlers, lists the sub-groups flagged IsStyle in the style
 * combo, and binds the name and enable toggle to the group. Flipping the enable toggle or picking
 * a style forwards to parentnotify, and hovering the header highlights the layer and raises
 * needredraw. The attached RootExpand property animates the AllChildren panel open or closed over
 * 150 ms, with completion handlers setting the final height, while RootVisibility animates the
 * same panel over 5 s.
 */
namespace VSE
{
    using Components.LiveSet.Preview.CLR;
    using Framework.UI;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class LayerGroupControl : UserControl
    {
        #region   VARIABLES
        /// <summary>
        /// Attached properties owned by this control; a change of RootExpand runs
        /// OnRootExpandCallback and a change of RootVisibility runs OnRootVisibilityCallback, while
        /// TabMargin only stores a margin.
        /// </summary>
        public static readonly DependencyProperty RootExpandProperty = DependencyProperty.RegisterAttached("RootExpand", typeof(bool), typeof(LayerGroupControl), new UIPropertyMetadata(false, new PropertyChangedCallback(OnRootExpandCallback)));
        public static readonly DependencyProperty RootVisibilityProperty = DependencyProperty.RegisterAttached("RootVisibility", typeof(bool), typeof(LayerGroupControl), new UIPropertyMetadata(true, new PropertyChangedCallback(OnRootVisibilityCallback)));
        public static readonly DependencyProperty TabMarginProperty = DependencyProperty.RegisterAttached("TabMargin", typeof(Thickness), typeof(LayerGroupControl), new UIPropertyMetadata(new Thickness(0.0, 0.0, 0.0, 0.0)));
        /// <summary>
        /// Nesting depth of this row; it is only changed through Indent, which also updates
        /// TabMargin.
        /// </summary>
        int m_indent = 0;

        public LayerGroup MyLayer;

        /// <summary>
        /// Called without a null check by both the enable toggle handler and the style handler, so
        /// SetLayer must have been given a handler before either can fire.
        /// </summary>
        public RoutedEventHandler parentnotify;
        public EventHandler needredraw;
        public EventHandler FadeIn;
        public EventHandler FadeOut;

        /// <summary>
        /// Names of the direct sub-groups flagged IsStyle, shown as the items of StylesCombo.
        /// </summary>
        public ObservableCollection<string> stylelist = new ObservableCollection<string>();

        /// <summary>
        /// Decides whether a double-click on the header flips Parent_Expander_Toggle.
        /// </summary>
        bool m_haschildren = false;

        public bool RootExpand
        {
            get { return (bool)GetValue(RootExpandProperty); }
            set { SetValue(RootExpandProperty, value); }
        }

        public bool RootVisibility
        {
            get { return (bool)GetValue(RootVisibilityProperty); }
            set { SetValue(RootVisibilityProperty, value); }
        }

        /// <summary>
        /// Held false while SetLayer runs, so that setting StylesCombo.SelectedItem there is not
        /// handled as if the user had picked a style.
        /// </summary>
        private bool eventson = true;
        /// <summary>
        /// Holds the style that was selected before the latest combo change, so the parentnotify
        /// handler can compare the old style with the new one.
        /// </summary>
        public string PreviousStyle = string.Empty;
        #endregion Variables


        #region    OBJECTS
        public Thickness TabMargin
        {
            get { return (Thickness)GetValue(TabMarginProperty); }
            set { SetValue(TabMarginProperty, value); }
        }

        public int Indent
        {
            get { return m_indent; }
            set
            {
                m_indent = value;
                // The depth is scaled by 10 into a left margin; a depth that converts to 2.0 gives
                // Thickness(20, 0, 0, 0).
                TabMargin = new Thickness(10 * FixedConvert.ToDouble(m_indent), 0.0, 0.0, 0.0);
            }
        }

        /// <summary>
        /// Reads and writes MyLayer directly, so it throws until SetLayer has stored a LayerGroup.
        /// </summary>
        public bool Enabled
        {
            get { return MyLayer.Enabled; }
            set { MyLayer.Enabled = value; }
        }
        #endregion Objects


        #region    CONSTRUCTION / INIT
        public LayerGroupControl()
        {
            InitializeComponent();
        }
        #endregion Construction / Init


        #region    EVENTS
        /// <summary>
        /// Hovering lights the layer at 0.2 and leaving resets it to 0; needredraw is raised in
        /// both cases so the host repaints the change.
        /// </summary>
        private void Property_Item_Header_MouseEnter(object sender, MouseEventArgs e)
        {
            MyLayer.Highlight(0.2);
            if (needredraw != null)
                needredraw(this, EventArgs.Empty);
        }

        private void Property_Item_Header_MouseExit(object sender, MouseEventArgs e)
        {
            MyLayer.Highlight(0);
            if (needredraw != null)
                needredraw(this, EventArgs.Empty);
        }
        #endregion Events


        #region    PUBLIC METHODS
        /// <summary>
        /// The angle is used as an index into usedangles, so it must lie within that array.
        /// </summary>
        public bool IsUsed(int angle)
        {
            return MyLayer.usedangles[angle];
        }

        /// <summary>
        /// Groups with a hidden header and style groups always count as having children, whatever
        /// onoff says, which matches the forced expansion in SetLayer.
        /// </summary>
        public void haschildren(bool onoff)
        {
            if (MyLayer.HideHeader || MyLayer.IsStyle)
                m_haschildren = true;
            else
                m_haschildren = onoff;
        }

        /// <summary>
        /// The handlers are added with +=, so calling this twice on one control registers them
        /// twice. The handlers are added and stylelist is cleared even when layer is not a
        /// LayerGroup.
        /// </summary>
        public void SetLayer(object layer, RoutedEventHandler parentevent, EventHandler FadeInEventHandler, EventHandler FadeOutEventHandler)
        {
            eventson = false;
            parentnotify += parentevent;
            FadeIn += FadeInEventHandler;
            FadeOut += FadeOutEventHandler;

            stylelist.Clear();

            // This is an exact type test, so a subclass of LayerGroup is not accepted here.
            if (layer.GetType() == typeof(LayerGroup))
            {
                LayerGroup lg = layer as LayerGroup;
                MyLayer = lg;
                if (MyLayer.UserVisible)
                    this.Visibility = Visibility.Visible;
                else
                    this.Visibility = Visibility.Hidden;

                // Only direct children are scanned; style groups nested deeper are not listed.
                foreach (Layer l in MyLayer.Layers)
                {
                    if (l.GetType() == typeof(LayerGroup))
                    {
                        LayerGroup subgroup = (l as LayerGroup);
                        if (subgroup.IsStyle)
                            stylelist.Add(subgroup.Name);
                    }
                }

                // While eventson is false, setting SelectedItem here does not reach
                // StylesCombo_SelectionChanged. Having styles makes the row expandable by
                // double-click.
                if (stylelist.Count > 0)
                {
                    m_haschildren = true;
                    StyleGrid.Visibility = Visibility.Visible;
                    StylesCombo.ItemsSource = stylelist;
                    StylesCombo.SelectedItem = MyLayer.SelectedStyle;
                }

                Binding binding = new Binding("DisplayName")
                {
                    Source = lg
                };
                LayerName.SetBinding(TextBox.TextProperty, binding);

                // The binding is two-way, so clicking the toggle writes the group's Enabled, and
                // the toggle follows later changes made to the group.
                binding = new Binding("Enabled")
                {
                    Source = lg,
                    Mode = BindingMode.TwoWay,
                    NotifyOnTargetUpdated = true,
                    NotifyOnSourceUpdated = true
                };
                // Lets code that receives the toggle as sender reach this control.
                Hide_Group_Toggle.Tag = this;
                Hide_Group_Toggle.SetBinding(ToggleButton.IsCheckedProperty, binding);
                // Only optional groups can be switched off. On other groups the toggle is disabled
                // and Hidden, so it still keeps its space in the row.
                Hide_Group_Toggle.IsEnabled = lg.Optional;
                if(lg.Optional)
                    Hide_Group_Toggle.Visibility = Visibility.Visible;
                else
                    Hide_Group_Toggle.Visibility = Visibility.Hidden;

                // A header-less or style group shows only its children: the header is collapsed,
                // the children are forced open, and the toggle is disabled even when the group is
                // optional.
                if ((MyLayer.HideHeader) || (MyLayer.IsStyle))
                {
                    m_haschildren = true;
                    Parent_Expander_Toggle.IsChecked = true;
                    Hide_Group_Toggle.IsEnabled = false;
                    Property_Item_Header.Visibility = Visibility.Collapsed;
                }
            }
            eventson = true;
        }

        /// <summary>
        /// The parent is told first. Unchecking the toggle then folds the children away, but
        /// checking it leaves the expansion as it was. Header-less and style groups are always kept
        /// expanded.
        /// </summary>
        private void Hide_Group_Toggle_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton t = sender as ToggleButton;
            if (t == null)
                return;

            parentnotify(t, e);

            if (MyLayer.HideHeader || MyLayer.IsStyle)
                Parent_Expander_Toggle.IsChecked = true;
            else
            {
                if(t.IsChecked == false)
                    Parent_Expander_Toggle.IsChecked = false;
            }
        }

        private static void OnRootExpandCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            LayerGroupControl control = sender as LayerGroupControl;
            if(control != null)
            { 
                if (control.RootExpand)
                {
                    // The panel is measured at Auto height first, because its ActualHeight is 0
                    // while it is collapsed. Height is then pinned to 0 before the next render, so
                    // the panel opens from a closed state instead of flashing at full size for one
                    // frame.
                    control.AllChildren.Height = double.NaN;
                    control.AllChildren.Visibility = Visibility.Visible;
                    control.AllChildren.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    control.AllChildren.Height = 0;
                    // FillBehavior.Stop drops the animated value when the animation ends, and
                    // ExpandComplete then sets the final height.
                    DoubleAnimation da = new DoubleAnimation()
                    {
                        To = control.AllChildren.DesiredSize.Height,
                        Duration = new Duration(new TimeSpan(0, 0, 0, 0, 150)),
                        FillBehavior = FillBehavior.Stop
                    };
                    da.Completed += control.ExpandComplete;
                    control.AllChildren.BeginAnimation(StackPanel.HeightProperty, da);
                }
                else
                {
                    // Collapse starts from the height now on screen. Because FillBehavior.Stop
                    // snaps the panel back to that height when the animation ends,
                    // CollapseComplete then sets 0 and collapses the panel.
                    control.AllChildren.Height = control.AllChildren.ActualHeight;
                    DoubleAnimation da = new DoubleAnimation()
                    {
                        To = 0,
                        Duration = new Duration(new TimeSpan(0, 0, 0, 0, 150)),
                        FillBehavior = FillBehavior.Stop
                    };
                    da.Completed += control.CollapseComplete;
                    control.AllChildren.BeginAnimation(StackPanel.HeightProperty, da);
                }
            }
        }

        /// <summary>
        /// Restores Auto height, so the opened panel keeps sizing itself to its children after
        /// later changes.
        /// </summary>
        void ExpandComplete(object sender, EventArgs e)
        {
            AllChildren.Height = double.NaN;
        }

        void CollapseComplete(object sender, EventArgs e)
        {
            AllChildren.Height = 0;
            AllChildren.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Both animations use a 5 second duration and leave FillBehavior at its HoldEnd default,
        /// so the final animated height stays in force over the local Height. Hiding collapses the
        /// panel at once, while showing animates back up to the pinned base Height.
        /// </summary>
        private static void OnRootVisibilityCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            LayerGroupControl control = sender as LayerGroupControl;
            if(control != null)
            { 
                // An animation can neither start from nor run to the Auto (NaN) height that a
                // finished expand leaves, so the rendered height is pinned first.
                if (double.IsNaN(control.AllChildren.Height))
                    control.AllChildren.Height = control.AllChildren.ActualHeight;
                if (control.RootVisibility)
                {
                    control.AllChildren.Visibility = Visibility.Visible;
                    DoubleAnimation da = new DoubleAnimation()
                    {
                        To = control.AllChildren.Height,
                        Duration = new Duration(new TimeSpan(0, 0, 0, 5))
                    };
                    control.AllChildren.BeginAnimation(StackPanel.HeightProperty, da);
                }
                else
                {
                    control.AllChildren.Visibility = Visibility.Collapsed;
                    DoubleAnimation da = new DoubleAnimation()
                    {
                        To = 0,
                        Duration = new Duration(new TimeSpan(0, 0, 0, 5))
                    };
                    control.AllChildren.BeginAnimation(StackPanel.HeightProperty, da);
                }
            }
        }

        /// <summary>
        /// Picking a style also switches the group on. The previous style is saved before it is
        /// overwritten, and the wait cursor covers the synchronous parentnotify call.
        /// </summary>
        private void StylesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (eventson)
            {
                ComboBox t = sender as ComboBox;
                if (t != null)
                {
                    Enabled = true;
                    Mouse.OverrideCursor = Cursors.Wait;
                    PreviousStyle = MyLayer.SelectedStyle;
                    MyLayer.SelectedStyle = t.SelectedItem.ToString();
                    t.Tag = this;
                    parentnotify(this, new RoutedEventArgs());
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Rows without children ignore the double-click.
        /// </summary>
        private void OnFoldoutDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (m_haschildren)
                Parent_Expander_Toggle.IsChecked = !Parent_Expander_Toggle.IsChecked;
        }
        #endregion Public Methods
    }
}
