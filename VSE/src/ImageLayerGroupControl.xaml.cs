using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using Components.LiveSet.Preview.CLR;

namespace VSE
{
    /// <summary>
    /// The row of an ImageLayerGroup: its name and its enabled toggle, bound to the model.
    /// </summary>
    public partial class ImageLayerGroupControl : UserControl
    {
        public ImageLayerGroup MyLayer;

        public ImageLayerGroupControl()
        {
            InitializeComponent();
        }

        public void SetLayer(object layer)
        {
            MyLayer = layer as ImageLayerGroup;
            // Any object that is not an ImageLayerGroup leaves MyLayer null and the control with
            // no bindings.
            if (MyLayer == null) return;

            LayerName.SetBinding(TextBlock.TextProperty, new Binding("DisplayName") { Source = MyLayer });
            Hide_Group_Toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Enabled")
            {
                Source = MyLayer,
                Mode = BindingMode.TwoWay,
                NotifyOnTargetUpdated = true,
                NotifyOnSourceUpdated = true
            });
            // Only optional groups let the user flip Enabled; for others the toggle still shows
            // the state but cannot change it.
            Hide_Group_Toggle.IsEnabled = MyLayer.Optional;
        }
    }
}
