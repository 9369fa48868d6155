/*
 * Displays one ShadowLayer as a row with an enable checkbox, indented by its nesting level.
 * SetLayer must be called first. It stores the layer, hides the row when the layer is not
 * user-visible and binds the checkbox two-way to the layer's Enabled. Enabled and LayerIndex
 * simply forward to the stored layer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Framework.UI;

using Components.LiveSet.Preview.CLR;

namespace VSE
{
	/// <summary>
	/// Interaction logic for ShadowLayerControl.xaml
	/// </summary>
	public partial class ShadowLayerControl : UserControl
	{
		public static readonly DependencyProperty TabMarginProperty = DependencyProperty.RegisterAttached("TabMargin", typeof(Thickness), typeof(ShadowLayerControl),
			new UIPropertyMetadata(new Thickness(0,0,0,0)));
		public Thickness TabMargin
		{
			get { return (Thickness)GetValue(TabMarginProperty); }
			set { SetValue(TabMarginProperty, value); }
		}

		int m_indent;
		public int Indent
		{
			get { return m_indent; }
			set
			{
				this.m_indent = value;
				// Each indent level adds 20 units of left margin to TabMargin, after conversion
				// through FixedConvert.
				this.TabMargin = new Thickness(20*FixedConvert.ToDouble(m_indent), 0, 0, 0);
			}
		}
		
		/// <summary>
		/// Reads and writes go straight to MyLayer, so they throw until SetLayer has stored a
		/// layer.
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

		public int LayerIndex
		{
			get { return MyLayer.Index; }
			set { MyLayer.Index = value; }
		}

		public ShadowLayer MyLayer;


		public ShadowLayerControl()
		{
			this.InitializeComponent();
			
		}


		private void ToggleRoot()
		{
		}


		public void SetLayer(Object layer, RoutedEventHandler parentevent)
		{
			// The check is for the exact type, so an object of a ShadowLayer subclass or any other
			// type leaves the control unchanged.
			if (layer.GetType() == typeof(ShadowLayer))
			{
				ShadowLayer ll = layer as ShadowLayer;
				MyLayer = ll;
				this.Visibility = ll.UserVisible ? Visibility.Visible : Visibility.Collapsed;

				Binding enablebind = new Binding("Enabled");
				enablebind.Source = ll;
				enablebind.Mode = BindingMode.TwoWay;
				enablebind.NotifyOnTargetUpdated = true;
				enablebind.NotifyOnSourceUpdated = true;
				ShadowEnabledButton.SetBinding(CheckBox.IsCheckedProperty, enablebind);
				// parentevent fires for both states, so the handler has to read IsChecked or the
				// layer to learn which state it is.
				ShadowEnabledButton.Checked += parentevent;
				ShadowEnabledButton.Unchecked += parentevent;
			}

		}
	}
}
