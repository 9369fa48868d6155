/*
 * Edits one BoxLayer through a panel of sliders, spinners, checkboxes and menus. SetLayer must run
 * first: it stores the layer, the parent's change callback and the shared recent-images list,
 * binds each slider two-way to a layer property and records the layer's starting values as reset
 * defaults. Menu handlers then change the layer's video input, image proxy, frame or background,
 * call ReloadProxy on the layer and invoke the parent callback. The updateson flag and sizeratio
 * are shared by the size sliders, the aspect-lock checkbox and the position reset, so a locked
 * aspect keeps width and height in step.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Media.Media3D;

using System.IO;
using Media = System.Windows.Media;

using Framework.UI;

using Components.UI.Config;
using Components.UI.FileBrowsers;
using Components.UI.Styles;
using Components.UI.VideoControls;
using Components.UI.Holoset;
using Components.UI.Controls;

using Components.LiveSet;
using Components.LiveSet.Preview.CLR;

namespace VSE
{
	public partial class BoxLayerControl : UserControl
	{
		#region Public properties

		public bool LogoExpand
		{
			get { return (bool)GetValue(LogoExpandProperty); }
			set { SetValue(LogoExpandProperty, value); }
		}
		public static readonly DependencyProperty LogoExpandProperty = DependencyProperty.RegisterAttached("LogoExpand", typeof(bool), typeof(BoxLayerControl), new UIPropertyMetadata(false, OnLogoExpandCallback));


		/// <summary>
		/// Holds the left inset that Indent computes; because it is a dependency property, changes
		/// to it reach any binding on it.
		/// </summary>
		public Thickness TabMargin
		{
			get { return (Thickness)GetValue(TabMarginProperty); }
			set { SetValue(TabMarginProperty, value); }
		}
		public static readonly DependencyProperty TabMarginProperty = DependencyProperty.RegisterAttached("TabMargin", typeof(Thickness), typeof(BoxLayerControl), new UIPropertyMetadata(new Thickness(0, 0, 0, 0)));

		int m_indent = 0;

		/// <summary>
		/// Each indent level adds 20 units of left margin, so Indent = 3 gives TabMargin (60, 0, 0,
		/// 0); the top, right and bottom sides stay 0.
		/// </summary>
		public int Indent
		{
			get { return m_indent; }
			set
			{
				// update the thickness property
				m_indent = value;
				TabMargin = new Thickness(20 * FixedConvert.ToDouble(m_indent), 0, 0, 0);
			}
		}



		/// <summary>
		/// The layer that every binding and handler here acts on; it is null until SetLayer
		/// receives a non-null layer, and the handlers use it without checking.
		/// </summary>
		public BoxLayer MyLayer;
		/// <summary>
		/// Callback stored by SetLayer and invoked after each change to the layer's source, frame,
		/// background or keyable state and after a position or crop reset; it is called without a
		/// null check, so SetLayer must be given a non-null handler before any of those can run.
		/// </summary>
		RoutedEventHandler parentnotify;

		// used to reset values:
		double defRotX;
		/// <summary>
		/// Rotations are stored unscaled because their bindings use no converter; brightness and
		/// hue are never assigned, so they stay at 0.
		/// </summary>
		double defRotY;
		double defRotZ;
		double defBrightness;
		double defHue;
		double defCropTop;
		double defCropLeft;
		bool defKeyable;
		/// <summary>
		/// While false, SizeSlider_ValueChanged and Lock_Scale_Checked do nothing; SetLayer and
		/// ResetPosition clear it while they set both sizes, so that neither slider's change
		/// rescales the other partway through.
		/// </summary>
		bool updateson;
		/// <summary>
		/// Recent image paths shared with the caller. SetLayer keeps the previous list when it is
		/// passed null, and RecentMenu_SubmenuOpened reads the list on every open, so it must be
		/// set before a recent menu opens.
		/// </summary>
		ObservableCollection<string> MRUimages;

		/// <summary>
		/// Forwards to the layer, so reading or writing it before SetLayer has assigned a layer
		/// throws NullReferenceException.
		/// </summary>
		public bool Enabled
		{
			get { return MyLayer.Enabled; }
			set { MyLayer.Enabled = value; }
		}

		/// <summary>
		/// Forwards to the layer's Index, with the same precondition as Enabled.
		/// </summary>
		public int LayerIndex
		{
			get { return MyLayer.Index; }
			set { MyLayer.Index = value; }
		}
		int m_maxVideoSources = 4;

		/// <summary>
		/// Read by SetLayer: a value of exactly 2 collapses the InputC and InputD menu items, and
		/// any value of 2 or less moves a layer on input 2 or 3 to input 1. Changing it after
		/// SetLayer has no effect until SetLayer runs again.
		/// </summary>
		public int MaxVideoSources
		{
			get { return m_maxVideoSources; }
			set { m_maxVideoSources = value; }
		}


		#endregion

		#region Default position variables
		// Default variables for reset:

		double defPosX = 100;
		double defPosY = 100;

		double defSizeX = 100;
		double defSizeY = 100;
		bool defLockAspect = true;
		double defContrast = 100;
		double defSaturation = 100;
		double defCropBottom = 100;
		double defCropRight = 100;

		#endregion


		/// <summary>
		/// This is for stand-alone versions; otherwise it's false. 
		/// for use with the Config file browser
		/// </summary>

		public bool standalone = false;

		/// <summary>
		/// Width divided by height, kept while the aspect lock is on; SizeX 1.6 and SizeY 0.9 give
		/// about 1.78. It is set in SetLayer, ResetPosition and Lock_Scale_Checked.
		/// </summary>
		double sizeratio = 1;
		/// <summary>
		/// Frame and background names captured by SetLayer and restored by the default menu items;
		/// an empty value disables those items.
		/// </summary>
		string DefaultFrame = String.Empty;
		string DefaultBack = String.Empty;
		/// <summary>
		/// Holds either a marker string for inputs A to D or the layer's proxy path, chosen in
		/// SetLayer from VideoInput; DefaultMenuClick compares it against the same marker strings.
		/// </summary>
		string DefaultProxy = String.Empty;

		public BoxLayerControl()
		{
			InitializeComponent();

		}

		/// <summary>
		/// Only a value of exactly 2 hides the C and D inputs here; InitializeComponent must run
		/// first because it creates those menu items.
		/// </summary>
		public BoxLayerControl(int maxSources)
		{
			m_maxVideoSources = maxSources;

			InitializeComponent();

			if (m_maxVideoSources == 2)
			{
				InputC.Visibility = Visibility.Collapsed;
				InputD.Visibility = Visibility.Collapsed;
			}

		}

		void ToggleRoot()
		{
		}

		/// <summary>
		/// With a null layer, only the callback and the recent list are updated and the controls
		/// stay unbound. Calling it again with another layer rebinds every control to the new layer
		/// and captures the defaults again.
		/// </summary>
		public void SetLayer(BoxLayer targetlayer, ObservableCollection<string> MRUlist, RoutedEventHandler parentevent)
		{
			Visibility maskMenuVisibility = Visibility.Visible;
			if (m_maxVideoSources == 2)
			{
				maskMenuVisibility = Visibility.Collapsed;
			}
			parentnotify = parentevent;
			if (MRUlist != null)
			{
				MRUimages = MRUlist;
			}
			if (targetlayer != null)
			{
				MyLayer = targetlayer;


				// Follows the layer's UserVisible flag only at bind time; nothing here watches
				// later changes to it.
				if (targetlayer.UserVisible)
				{
					this.Visibility = Visibility.Visible;
				}
				else
				{
					this.Visibility = Visibility.Collapsed;
				}
				ComboSourceSelected.Header = targetlayer.ProxyName;

				// layer keyable checkbox:

				Binding keyBinding = new Binding("Keyable");
				keyBinding.Source = targetlayer;
				keyBinding.NotifyOnSourceUpdated = true;
				keyBinding.NotifyOnTargetUpdated = true;
				KeyableCheckBox.SetBinding(CheckBox.IsCheckedProperty, keyBinding);
				// Removing the handlers before adding them keeps exactly one subscription of each
				// when SetLayer is called more than once. IsChecked binds two-way by default, so
				// the box also writes Keyable back to the layer.
				KeyableCheckBox.Checked -= KeyableChanged;
				KeyableCheckBox.Unchecked -= KeyableChanged;
				KeyableCheckBox.Checked += KeyableChanged;
				KeyableCheckBox.Unchecked += KeyableChanged;

				// layer name header:

				Binding nameBinding = new Binding("DisplayName");
				nameBinding.Source = targetlayer;
				NameHeader.SetBinding(ContentControl.ContentProperty, nameBinding);

				defKeyable = MyLayer.Keyable;

				// Defaults are multiplied by 100 to match the sliders, so a PositionX of 0.25
				// gives a default of 25.
				defPosX = MyLayer.PositionX * 100f;
				defPosY = MyLayer.PositionY * 100f;
				defSizeX = MyLayer.SizeX * 100;
				defSizeY = MyLayer.SizeY * 100;
				defRotX = MyLayer.RotationX;
				defRotY = MyLayer.RotationY;
				defRotZ = MyLayer.RotationZ;
				defCropTop = MyLayer.CropTop * 100;
				defCropLeft = MyLayer.CropLeft * 100;
				defCropRight = MyLayer.CropRight * 100;
				defCropBottom = MyLayer.CropBottom * 100;

				// position sliders:

				Binding PosXbinding = new Binding("PositionX");
				PosXbinding.Source = targetlayer;
				PosXbinding.Mode = BindingMode.TwoWay;
				PosXbinding.NotifyOnTargetUpdated = true;
				PosXbinding.NotifyOnSourceUpdated = true;
				PosXbinding.Converter = new FloatToPercentageConverter();
				PosXSlider.SetBinding(TextSlider.ValueProperty, PosXbinding);
				PosXSlider.ChangeDefault(defPosX);

				Binding PosYbinding = new Binding("PositionY");
				PosYbinding.Source = targetlayer;
				PosYbinding.Mode = BindingMode.TwoWay;
				PosYbinding.NotifyOnTargetUpdated = true;
				PosYbinding.NotifyOnSourceUpdated = true;
				PosYbinding.Converter = new FloatToPercentageConverter();
				PosYSlider.SetBinding(TextSlider.ValueProperty, PosYbinding);
				PosYSlider.ChangeDefault(defPosY);

				Position_Spinner.ChangeDefault(defPosX, QuadSpinner.XValueProperty);
				Position_Spinner.ChangeDefault(defPosY, QuadSpinner.YValueProperty);

				// resizing / scale:

				updateson = false;
				// Stops the ratio below from dividing by zero. The layer itself is changed to
				// 0.0001 here, not only the local value, and so is the height that a reset restores.
				if (targetlayer.SizeY == 0)
				{
					targetlayer.SizeY = 0.0001;
					defSizeY = targetlayer.SizeY * 100;
				}
				// The ratio is taken from the layer before the size bindings attach, so it
				// reflects the layer rather than whatever the sliders held before.
				sizeratio = (targetlayer.SizeX / targetlayer.SizeY);

				Binding SizeXbinding = new Binding("SizeX");
				SizeXbinding.Source = targetlayer;
				SizeXbinding.Mode = BindingMode.TwoWay;
				SizeXbinding.NotifyOnTargetUpdated = true;
				SizeXbinding.NotifyOnSourceUpdated = true;
				SizeXbinding.Converter = new FloatToPercentageConverter();
				SizeXSlider.SetBinding(TextSlider.ValueProperty, SizeXbinding);
				SizeXSlider.ChangeDefault(defSizeX);

				Binding SizeYbinding = new Binding("SizeY");
				SizeYbinding.Source = targetlayer;
				SizeYbinding.Mode = BindingMode.TwoWay;
				SizeYbinding.NotifyOnTargetUpdated = true;
				SizeYbinding.NotifyOnSourceUpdated = true;
				SizeYbinding.Converter = new FloatToPercentageConverter();
				SizeYSlider.SetBinding(TextSlider.ValueProperty, SizeYbinding);
				SizeYSlider.ChangeDefault(defSizeY);

				Size_Spinner.ChangeDefault(defSizeX, QuadSpinner.XValueProperty);
				Size_Spinner.ChangeDefault(defSizeY, QuadSpinner.YValueProperty);

				//lock aspect

				defLockAspect = targetlayer.LockAspect;
				// IsChecked binds two-way by default, so the checkbox and LockAspect stay in step.
				// It is bound while updateson is still false, so Lock_Scale_Checked does not
				// recompute the ratio from the sliders during binding.
				Binding LockAspectBinding = new Binding("LockAspect");
				LockAspectBinding.Source = targetlayer;
				LockAspectBinding.NotifyOnSourceUpdated = true;
				LockAspectBinding.NotifyOnTargetUpdated = true;
				Lock_Scale.SetBinding(CheckBox.IsCheckedProperty, LockAspectBinding);

				// The flag is turned back on only after both sizes and the lock are bound; the
				// rotation and color bindings below do not pass through the size handler.
				updateson = true;
				// rotation

				Binding RotZbinding = new Binding("RotationZ");
				RotZbinding.Source = targetlayer;
				RotZbinding.Mode = BindingMode.TwoWay;
				RotZbinding.NotifyOnTargetUpdated = true;
				RotZbinding.NotifyOnSourceUpdated = true;
				RotZSlider.SetBinding(TextSlider.ValueProperty, RotZbinding);
				RotZSlider.ChangeDefault(defRotZ);

				Binding RotXbinding = new Binding("RotationX");
				RotXbinding.Source = targetlayer;
				RotXbinding.Mode = BindingMode.TwoWay;
				RotXbinding.NotifyOnTargetUpdated = true;
				RotXbinding.NotifyOnSourceUpdated = true;
				RotXSlider.SetBinding(TextSlider.ValueProperty, RotXbinding);
				RotXSlider.ChangeDefault(defRotX);

				Binding RotYbinding = new Binding("RotationY");
				RotYbinding.Source = targetlayer;
				RotYbinding.Mode = BindingMode.TwoWay;
				RotYbinding.NotifyOnTargetUpdated = true;
				RotYbinding.NotifyOnSourceUpdated = true;
				RotYSlider.SetBinding(TextSlider.ValueProperty, RotYbinding);
				RotYSlider.ChangeDefault(defRotY);

				Rotation_Spinner.ChangeDefault(defRotX, QuadSpinner.XValueProperty);
				Rotation_Spinner.ChangeDefault(defRotY, QuadSpinner.YValueProperty);
				Rotation_Spinner.ChangeDefault(defRotZ, QuadSpinner.ZValueProperty);

				// color correction:
				Binding Contrastbinding = new Binding("Contrast");
				Contrastbinding.Converter = new FloatToPercentageConverter();
				Contrastbinding.Source = targetlayer;
				Contrastbinding.Mode = BindingMode.TwoWay;
				Contrastbinding.NotifyOnTargetUpdated = true;
				Contrastbinding.NotifyOnSourceUpdated = true;
				ContrastSlider.SetBinding(TextSlider.ValueProperty, Contrastbinding);
				ContrastSlider.ChangeDefault(defContrast);

				// Hue, like the rotations, is bound without a converter, so its slider shows the
				// layer value unscaled.
				Binding Huebinding = new Binding("Hue");
				Huebinding.Source = targetlayer;
				Huebinding.Mode = BindingMode.TwoWay;
				Huebinding.NotifyOnTargetUpdated = true;
				Huebinding.NotifyOnSourceUpdated = true;
				HueSlider.SetBinding(TextSlider.ValueProperty, Huebinding);
				HueSlider.ChangeDefault(defHue);

				Binding Brightnessbinding = new Binding("Brightness");
				Brightnessbinding.Converter = new FloatToPercentageConverter();
				Brightnessbinding.Source = targetlayer;
				Brightnessbinding.Mode = BindingMode.TwoWay;
				Brightnessbinding.NotifyOnTargetUpdated = true;
				Brightnessbinding.NotifyOnSourceUpdated = true;
				BrightnessSlider.SetBinding(TextSlider.ValueProperty, Brightnessbinding);
				BrightnessSlider.ChangeDefault(defBrightness);

				Binding Saturationbinding = new Binding("Saturation");
				Saturationbinding.Converter = new FloatToPercentageConverter();
				Saturationbinding.Source = targetlayer;
				Saturationbinding.Mode = BindingMode.TwoWay;
				Saturationbinding.NotifyOnTargetUpdated = true;
				Saturationbinding.NotifyOnSourceUpdated = true;
				SaturationSlider.SetBinding(TextSlider.ValueProperty, Saturationbinding);
				SaturationSlider.ChangeDefault(defSaturation);

				//crop

				Binding CropTopbinding = new Binding("CropTop");
				CropTopbinding.Source = targetlayer;
				CropTopbinding.Mode = BindingMode.TwoWay;
				CropTopbinding.NotifyOnTargetUpdated = true;
				CropTopbinding.NotifyOnSourceUpdated = true;
				CropTopbinding.Converter = new FloatToPercentageConverter();
				CropTopSlider.SetBinding(TextSlider.ValueProperty, CropTopbinding);
				CropTopSlider.ChangeDefault(defCropTop);

				Binding CropLeftbinding = new Binding("CropLeft");
				CropLeftbinding.Source = targetlayer;
				CropLeftbinding.Mode = BindingMode.TwoWay;
				CropLeftbinding.NotifyOnTargetUpdated = true;
				CropLeftbinding.NotifyOnSourceUpdated = true;
				CropLeftbinding.Converter = new FloatToPercentageConverter();
				CropLeftSlider.SetBinding(TextSlider.ValueProperty, CropLeftbinding);
				CropLeftSlider.ChangeDefault(defCropLeft);

				Binding CropBottombinding = new Binding("CropBottom");
				CropBottombinding.Source = targetlayer;
				CropBottombinding.Mode = BindingMode.TwoWay;
				CropBottombinding.NotifyOnTargetUpdated = true;
				CropBottombinding.NotifyOnSourceUpdated = true;
				CropBottombinding.Converter = new FloatToPercentageConverter();
				CropBottomSlider.SetBinding(TextSlider.ValueProperty, CropBottombinding);
				CropBottomSlider.ChangeDefault(defCropBottom);

				Binding CropRightbinding = new Binding("CropRight");
				CropRightbinding.Source = targetlayer;
				CropRightbinding.Mode = BindingMode.TwoWay;
				CropRightbinding.NotifyOnTargetUpdated = true;
				CropRightbinding.NotifyOnSourceUpdated = true;
				CropRightbinding.Converter = new FloatToPercentageConverter();
				CropRightSlider.SetBinding(TextSlider.ValueProperty, CropRightbinding);
				CropRightSlider.ChangeDefault(defCropRight);

				// VideoInput values 0 to 3 select inputs A to D and record a marker in
				// DefaultProxy. Any other value means the layer shows an image file, so its proxy
				// name becomes the default and the keyable checkbox is disabled.
				if (MyLayer.VideoInput == 0)
				{
					ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputA");
					DefaultProxy = "###inputa###";
					SourceCombo.Visibility = Visibility.Visible;
					KeyableCheckBox.IsEnabled = true;
				}
				else if (MyLayer.VideoInput == 1)
				{
					ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputB");
					DefaultProxy = "###inputb###";
					SourceCombo.Visibility = Visibility.Visible;
					KeyableCheckBox.IsEnabled = true;
				}
				else if (MyLayer.VideoInput == 2)
				{
					if (MaxVideoSources > 2)
					{
						ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputC");
						DefaultProxy = "###inputc###";
						SourceCombo.Visibility = Visibility.Visible;
						KeyableCheckBox.IsEnabled = true;
					}
					else
					{
						// With no more than two sources, input C is moved to input B on the layer
						// itself, so a later reset also returns to B.
						MyLayer.VideoInput = 1;
						ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputB");
						DefaultProxy = "###inputb###";
						SourceCombo.Visibility = Visibility.Visible;
						KeyableCheckBox.IsEnabled = true;
					}
				}
				else if (MyLayer.VideoInput == 3)
				{
					if (MaxVideoSources > 2)
					{
						ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputD");
						DefaultProxy = "###inputd###";
						SourceCombo.Visibility = Visibility.Visible;
						KeyableCheckBox.IsEnabled = true;
					}
					else
					{
						// Input D is moved to input B in the same way.
						MyLayer.VideoInput = 1;
						ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputB");
						DefaultProxy = "###inputb###";
						SourceCombo.Visibility = Visibility.Visible;
						KeyableCheckBox.IsEnabled = true;

					}
				}
				else
				{
					ComboSourceSelected.Header = MyLayer.ProxyName;
					DefaultProxy = MyLayer.ProxyName;
					SourceCombo.Visibility = Visibility.Visible;
					KeyableCheckBox.IsEnabled = false;
				}

				// A and B are always shown; C and D follow maskMenuVisibility, which is collapsed
				// only when MaxVideoSources is exactly 2.
				InputA.Visibility = Visibility.Visible;  // needed for stand-alone version
				InputB.Visibility = Visibility.Visible;
				InputC.Visibility = maskMenuVisibility;
				InputD.Visibility = maskMenuVisibility;


				// The header shows the stored frame name as it is, whereas the pick handlers show
				// only Path.GetFileName of it.
				ComboFrameSelected.Header = MyLayer.FrameName;
				DefaultFrame = MyLayer.FrameName;
				if (string.IsNullOrEmpty(MyLayer.FrameName))
				{
					DefaultFrameMenuItem.IsEnabled = false;
				}
				else
				{
					DefaultFrameMenuItem.IsEnabled = true;
				}

				ComboBackSelected.Header = MyLayer.BackName;
				DefaultBack = MyLayer.BackName;
				if (string.IsNullOrEmpty(MyLayer.BackName))
				{
					DefaultBackMenuItem.IsEnabled = false;
				}
				else
				{
					DefaultBackMenuItem.IsEnabled = true;
				}

			}
		}

		/// <summary>
		/// Restores the background captured by SetLayer. It does nothing when none was captured,
		/// and in that case SetLayer has disabled the item.
		/// </summary>
		void DefaultBackClick(object sender, RoutedEventArgs e)
		{

			MenuItem menuitem = sender as MenuItem;
			if (menuitem != null)
			{
				if (!string.IsNullOrEmpty(DefaultBack))
				{
					MyLayer.BackName = DefaultBack;
					ComboBackSelected.Header = Path.GetFileName(DefaultBack);
					MyLayer.ReloadProxy();
					parentnotify.Invoke(this, new RoutedEventArgs());
				}

			}
		}

		void DefaultFrameClick(object sender, RoutedEventArgs e)
		{

			MenuItem menuitem = sender as MenuItem;
			if (menuitem != null)
			{
				if (!string.IsNullOrEmpty(DefaultFrame))
				{
					MyLayer.FrameName = DefaultFrame;
					ComboFrameSelected.Header = Path.GetFileName(DefaultFrame);
					MyLayer.ReloadProxy();
					parentnotify.Invoke(this, new RoutedEventArgs());
				}

			}
		}

		/// <summary>
		/// Runs on both Checked and Unchecked; it reloads the layer's proxy and then tells the
		/// parent.
		/// </summary>
		void KeyableChanged(object sender, RoutedEventArgs e)
		{
			MyLayer.ReloadProxy();
			parentnotify.Invoke(this, new RoutedEventArgs());
		}

		/// <summary>
		/// Restores the keyable state first, then the source recorded in DefaultProxy. A marker
		/// selects input A to D with its fixed graphic name and enables the keyable box. Anything
		/// else is treated as a file path, which sets VideoInput to -1 and disables the box.
		/// </summary>
		void DefaultMenuClick(object sender, RoutedEventArgs e)
		{

			MenuItem menuitem = sender as MenuItem;
			if (menuitem != null)
			{

				MyLayer.Keyable = defKeyable;

				if (!string.IsNullOrEmpty(DefaultProxy))
				{
					if (DefaultProxy == "###inputa###")
					{
						ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputA");
						MyLayer.ProxyName = "A_Graphic.png";
						MyLayer.VideoInput = 0;
						KeyableCheckBox.IsEnabled = true;
						MyLayer.ReloadProxy();
						parentnotify.Invoke(this, new RoutedEventArgs());

					}
					else if (DefaultProxy == "###inputb###")
					{
						ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputB");
						MyLayer.ProxyName = "B_Graphic.png";
						MyLayer.VideoInput = 1;
						KeyableCheckBox.IsEnabled = true;
						MyLayer.ReloadProxy();
						parentnotify.Invoke(this, new RoutedEventArgs());
					}
					else if (DefaultProxy == "###inputc###")
					{
						ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputC");
						MyLayer.ProxyName = "C_Graphic.png";
						MyLayer.VideoInput = 2;
						KeyableCheckBox.IsEnabled = true;
						MyLayer.ReloadProxy();
						parentnotify.Invoke(this, new RoutedEventArgs());
					}
					else if (DefaultProxy == "###inputd###")
					{
						ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputD");
						MyLayer.ProxyName = "D_Graphic.png";
						MyLayer.VideoInput = 3;
						KeyableCheckBox.IsEnabled = true;
						MyLayer.ReloadProxy();
						parentnotify.Invoke(this, new RoutedEventArgs());
					}
					else
					{
						// A path default comes from a layer that was not on inputs 0 to 3; it gets
						// VideoInput -1, the same value the browse and recent handlers use for
						// image files.
						MyLayer.VideoInput = -1;
						MyLayer.ProxyName = DefaultProxy;
						ComboSourceSelected.Header = Path.GetFileName(DefaultProxy);
						KeyableCheckBox.IsEnabled = false;
						MyLayer.ReloadProxy();
						parentnotify.Invoke(this, new RoutedEventArgs());
					}
				}
			}
		}


		/// <summary>
		/// Keeps width and height in proportion while the lock is ticked. With sizeratio 2, moving
		/// width to 80 sets height to 40, and moving height to 40 sets width to 80. Only a slider
		/// named SizeXSlider counts as width; any other sender is handled as height.
		/// </summary>
		void SizeSlider_ValueChanged(object sender, TextSliderValueChangedEventArgs e)
		{
			if (updateson)
			{
				TextSlider updatedSlider = sender as TextSlider;

				if (updatedSlider != null)
				{
					// IsChecked is a nullable bool, so the indeterminate state counts as unlocked.
					if (Lock_Scale.IsChecked == true)
					{

						// A zero ratio, which comes from a zero width, is replaced so the division
						// below is never by zero.
						if (sizeratio == 0) sizeratio = .0001;
						if (updatedSlider.Name == "SizeXSlider")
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
		}



		private static void OnLogoExpandCallback(object sender, DependencyPropertyChangedEventArgs e)
		{
		}



		private void SourceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		/// <summary>
		/// Dispatches on the clicked item's Name. Items A to D set VideoInput 0 to 3 with a fixed
		/// graphic name and enable the keyable box; Browse picks an image file, sets VideoInput to
		/// -1 and disables the box. Each branch sets the layer before calling ReloadProxy and
		/// notifies the parent last.
		/// </summary>
		private void InputClick(object sender, RoutedEventArgs e)
		{
			MenuItem menuitem = sender as MenuItem;
			if (menuitem != null)
			{

				if (menuitem.Name == "InputA")
				{
					ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputA");
					MyLayer.ProxyName = "A_Graphic.png";
					MyLayer.VideoInput = 0;
					KeyableCheckBox.IsEnabled = true;
					MyLayer.ReloadProxy();
					parentnotify.Invoke(this, new RoutedEventArgs());
				}
				else if (menuitem.Name == "InputB")
				{
					ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputB");
					MyLayer.ProxyName = "B_Graphic.png";
					MyLayer.VideoInput = 1;
					KeyableCheckBox.IsEnabled = true;
					MyLayer.ReloadProxy();
					parentnotify.Invoke(this, new RoutedEventArgs());
				}
				else if (menuitem.Name == "InputC")
				{
					ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputC");
					MyLayer.ProxyName = "C_Graphic.png";
					MyLayer.VideoInput = 2;
					KeyableCheckBox.IsEnabled = true;
					MyLayer.ReloadProxy();
					parentnotify.Invoke(this, new RoutedEventArgs());
				}
				else if (menuitem.Name == "InputD")
				{
					ComboSourceSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("InputD");
					MyLayer.ProxyName = "D_Graphic.png";
					MyLayer.VideoInput = 3;
					KeyableCheckBox.IsEnabled = true;
					MyLayer.ReloadProxy();
					parentnotify.Invoke(this, new RoutedEventArgs());
				}
				else if (menuitem.Name == "Browse")
				{
					// Stand-alone builds use a callback-based Win32 open dialog, and the callback
					// applies the choice; otherwise the application's file browser returns the
					// selection directly.
					if (standalone == true)
					{
						var filter = "VSE Images|*.BMP;*.JPG;*.PNG|All Files|*.*";
						Action<List<string>> onBoxClosed = openfiles =>
						{
							// An empty list, as from a cancelled dialog, changes nothing but still
							// clears the cursor override.
							if (openfiles.Count > 0)

							{

								MyLayer.VideoInput = -1;
								MyLayer.ProxyName = openfiles.First();
								ComboSourceSelected.Header = Path.GetFileName(openfiles.First());
								KeyableCheckBox.IsEnabled = false;
								MyLayer.ReloadProxy();
								parentnotify.Invoke(this, new RoutedEventArgs());

								// The path is added to the recent list only when the window
								// hosting this control is a MainWindow.
								MainWindow curwindow = Window.GetWindow(this) as MainWindow;
								if (curwindow != null)
								{
									curwindow.AddMRUimage(openfiles.First());
								}
							}
							Mouse.OverrideCursor = null;
						};

						Win32OpenFileDialogUtil.ShowOpenFileDialog(
						"Select Image", null, filter, false, onBoxClosed, null, Application.Current.MainWindow);
					}
					else
					{
						// Because of the break, only the first returned path is used; an empty
						// result leaves the layer unchanged.
						foreach (var path in FileBrowserHelper.XDFileBrowserController.StartFileBrowser(this, SelectionMode.Single, DirectoryProperties.ShortcutType.imagesfolder, DirectoryProperties.ShortcutType.files))
						{
							MyLayer.VideoInput = -1;
							MyLayer.ProxyName = path;
							ComboSourceSelected.Header = Path.GetFileName(path);
							KeyableCheckBox.IsEnabled = false;
							MyLayer.ReloadProxy();
							parentnotify.Invoke(this, new RoutedEventArgs());

							MainWindow curwindow = Window.GetWindow(this) as MainWindow;
							if (curwindow != null)
							{
								curwindow.AddMRUimage(path);
							}
							break;
						}
						Mouse.OverrideCursor = null;
					}
				}

			}
		}

		/// <summary>
		/// Uses e.OriginalSource, the item that was actually clicked, and its Tag, which
		/// RecentMenu_SubmenuOpened sets to the full path. Items without a string Tag, such as the
		/// placeholder, are ignored.
		/// </summary>
		private void RecentMenu_Click(object sender, RoutedEventArgs e)
		{
			var clickedItem = e.OriginalSource as MenuItem;

			if (clickedItem != null && clickedItem.Header != null)
			{
				var mediaPath = clickedItem.Tag as string;
				if (mediaPath == null) return;
				// Marking the event handled stops the Click from bubbling on to the parent menu
				// items.
				e.Handled = true;

				MyLayer.VideoInput = -1;
				MyLayer.ProxyName = mediaPath;
				ComboSourceSelected.Header = Path.GetFileName(mediaPath);
				KeyableCheckBox.IsEnabled = false;
				MyLayer.ReloadProxy();
				parentnotify.Invoke(this, new RoutedEventArgs());

				MainWindow curwindow = Window.GetWindow(this) as MainWindow;
				if (curwindow != null)
				{
					curwindow.AddMRUimage(mediaPath);
				}
			}
		}


		/// <summary>
		/// Follows the same steps as RecentMenu_Click, but sets the frame image and leaves
		/// VideoInput and the keyable box alone.
		/// </summary>
		private void FrameRecentMenu_Click(object sender, RoutedEventArgs e)
		{
			var clickedItem = e.OriginalSource as MenuItem;

			if (clickedItem != null && clickedItem.Header != null)
			{
				var mediaPath = clickedItem.Tag as string;
				if (mediaPath == null) return;
				e.Handled = true;

				MyLayer.FrameName = mediaPath;
				ComboFrameSelected.Header = Path.GetFileName(mediaPath);
				MyLayer.ReloadProxy();
				parentnotify.Invoke(this, new RoutedEventArgs());

				MainWindow curwindow = Window.GetWindow(this) as MainWindow;
				if (curwindow != null)
				{
					curwindow.AddMRUimage(mediaPath);
				}
			}
		}

		/// <summary>
		/// Follows the same steps for the background image.
		/// </summary>
		private void BackRecentMenu_Click(object sender, RoutedEventArgs e)
		{
			var clickedItem = e.OriginalSource as MenuItem;

			if (clickedItem != null && clickedItem.Header != null)
			{
				var mediaPath = clickedItem.Tag as string;
				if (mediaPath == null) return;


				e.Handled = true;

				MyLayer.BackName = mediaPath;
				ComboBackSelected.Header = Path.GetFileName(mediaPath);
				MyLayer.ReloadProxy();
				parentnotify.Invoke(this, new RoutedEventArgs());

				MainWindow curwindow = Window.GetWindow(this) as MainWindow;
				if (curwindow != null)
				{
					curwindow.AddMRUimage(mediaPath);
				}
			}
		}

		/// <summary>
		/// Restores position, rotation, size and lock through the sliders, whose two-way bindings
		/// write the values to the layer. updateson is off so that restoring one size does not
		/// rescale the other through the aspect lock. The ratio is then recomputed from the
		/// restored sizes, so 160 and 90 give about 1.78.
		/// </summary>
		void ResetPosition()
		{
			updateson = false;
			PosXSlider.Value = defPosX;
			PosYSlider.Value = defPosY;
			RotZSlider.Value = defRotZ;
			RotXSlider.Value = defRotX;
			RotYSlider.Value = defRotY;
			SizeYSlider.Value = defSizeY;
			SizeXSlider.Value = defSizeX;
			// The lock is set while updateson is false, so Lock_Scale_Checked does not compute a
			// ratio before both sizes are in place.
			Lock_Scale.IsChecked = defLockAspect;
			sizeratio = SizeXSlider.Value / SizeYSlider.Value;
			updateson = true;
			parentnotify.Invoke(this, new RoutedEventArgs());
		}


		private void OnResetPositionClick(object sender, RoutedEventArgs e)
		{
			ResetPosition();
		}

		/// <summary>
		/// Crop defaults come from the layer at SetLayer time, multiplied by 100; before that, top
		/// and left are 0 and right and bottom are 100.
		/// </summary>
		void ResetCrop()
		{
			CropLeftSlider.Value = defCropLeft;
			CropTopSlider.Value = defCropTop;
			CropRightSlider.Value = defCropRight;
			CropBottomSlider.Value = defCropBottom;
			parentnotify.Invoke(this, new RoutedEventArgs());
		}

		private void OnResetCropClick(object sender, RoutedEventArgs e)
		{
			ResetCrop();
		}

		/// <summary>
		/// Contrast and saturation return to 100 and brightness and hue to 0, because SetLayer
		/// never reads these from the layer.
		/// </summary>
		private void OnResetColorClick(object sender, RoutedEventArgs e)
		{
			ContrastSlider.Value = defContrast;
			BrightnessSlider.Value = defBrightness;
			HueSlider.Value = defHue;
			SaturationSlider.Value = defSaturation;

		}

		/// <summary>
		/// Rebuilds the submenu from MRUimages each time it opens, so it reflects the current list,
		/// and an empty list shows one disabled placeholder. The submenu's Name decides which click
		/// handler the items get: FrameRecentMenu sets the frame, BackRecentMenu the background,
		/// and any other name the layer source.
		/// </summary>
		private void RecentMenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			var menu = sender as MenuItem;
			if (menu != null)
			{



				// Clearing first drops the items built on the previous open, along with their
				// handlers.
				menu.Items.Clear();

				if (this.MRUimages.Count < 1)
				{
					var placeholder = new MenuItem();
					placeholder.Header = Framework.UI.Localization.LocalizedString.GetStringResource("NoRecentItems");
					placeholder.IsEnabled = false;
					menu.Items.Add(placeholder);
				}
				else
				{
					foreach (var path in this.MRUimages)
					{
						var currentmenuitem = new MenuItem();
						var tb = new TextBlock();
						tb.Text = Path.GetFileName(path);



						// A TextBlock header, unlike a plain string, keeps WPF from reading an
						// underscore in a file name as an access-key marker.
						currentmenuitem.Header = tb;
						// Tag carries the full path that the click handlers read back, while the
						// header shows only the file name.
						currentmenuitem.Tag = path;

						if (menu.Name == "FrameRecentMenu")
						{
							currentmenuitem.Click += FrameRecentMenu_Click;
						}
						else if (menu.Name == "BackRecentMenu")
						{
							currentmenuitem.Click += BackRecentMenu_Click;
						}
						else
						{
							currentmenuitem.Click += RecentMenu_Click;
						}

						menu.Items.Add(currentmenuitem);
					}
				}

			}
		}

		/// <summary>
		/// NoneFrameItem stores the literal name None on the layer. FrameBrowse always uses the
		/// application's file browser, takes only the first returned path and adds it to the recent
		/// list.
		/// </summary>
		private void FrameClick(object sender, RoutedEventArgs e)
		{
			MenuItem menuitem = sender as MenuItem;

			if (menuitem != null)
			{
				if (menuitem.Name == "NoneFrameItem")
				{

					ComboFrameSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("None");
					MyLayer.FrameName = "None";
					MyLayer.ReloadProxy();
					parentnotify.Invoke(this, new RoutedEventArgs());
				}
				else if (menuitem.Name == "FrameBrowse")
				{
					foreach (var path in FileBrowserHelper.XDFileBrowserController.StartFileBrowser(this, SelectionMode.Single, DirectoryProperties.ShortcutType.imagesfolder, DirectoryProperties.ShortcutType.files))
					{
						MyLayer.FrameName = path;
						ComboFrameSelected.Header = Path.GetFileName(path);
						MyLayer.ReloadProxy();
						parentnotify.Invoke(this, new RoutedEventArgs());
						MainWindow curwindow = Window.GetWindow(this) as MainWindow;
						if (curwindow != null)
						{
							curwindow.AddMRUimage(path);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Works like FrameClick for the background, with an extra BlackBackItem that stores the
		/// literal name Black.
		/// </summary>
		private void BackClick(object sender, RoutedEventArgs e)
		{
			MenuItem menuitem = sender as MenuItem;

			if (menuitem != null)
			{
				if (menuitem.Name == "NoneBackItem")
				{
					ComboBackSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("None");
					MyLayer.BackName = "None";
					MyLayer.ReloadProxy();
					parentnotify.Invoke(this, new RoutedEventArgs());
				}
				else if (menuitem.Name == "BlackBackItem")
				{
					ComboBackSelected.Header = Framework.UI.Localization.LocalizedString.GetStringResource("Black001");
					MyLayer.BackName = "Black";
					MyLayer.ReloadProxy();
					parentnotify.Invoke(this, new RoutedEventArgs());
				}
				else if (menuitem.Name == "BackBrowse")
				{
					foreach (var path in FileBrowserHelper.XDFileBrowserController.StartFileBrowser(this, SelectionMode.Single, DirectoryProperties.ShortcutType.imagesfolder, DirectoryProperties.ShortcutType.files))
					{
						MyLayer.BackName = path;
						ComboBackSelected.Header = Path.GetFileName(path);
						MyLayer.ReloadProxy();
						parentnotify.Invoke(this, new RoutedEventArgs());
						MainWindow curwindow = Window.GetWindow(this) as MainWindow;
						if (curwindow != null)
						{
							curwindow.AddMRUimage(path);
						}
						break;
					}

				}
			}
		}

		/// <summary>
		/// When the lock is turned on, captures the current proportion from the sliders, so width
		/// 120 and height 60 give 2, and later size changes keep that shape.
		/// </summary>
		private void Lock_Scale_Checked(object sender, RoutedEventArgs e)
		{
			{
				if (updateson)
				{
					sizeratio = SizeXSlider.Value / SizeYSlider.Value;

				}
			}
		}
	}
}
