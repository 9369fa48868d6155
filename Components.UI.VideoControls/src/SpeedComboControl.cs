using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Components.UI.VideoControls
{
    /// <summary>
    /// The choice of how long a move to a preset takes, in seconds; 0 is a cut.
    /// </summary>
    public class SpeedComboControl : UserControl
    {
        public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register("Speed", typeof(double), typeof(SpeedComboControl),
            new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SpeedComboControl)d).ShowSpeed()));

        private static readonly double[] ms_speeds = { 0, 0.5, 1, 2, 3, 5, 10 };

        private readonly ComboBox m_combo = new ComboBox { MinWidth = 80 };

        public SpeedComboControl()
        {
            foreach (double speed in ms_speeds)
            {
                m_combo.Items.Add(new ComboBoxItem { Content = speed == 0 ? "Cut" : speed.ToString(CultureInfo.CurrentCulture) + " s", Tag = speed });
            }
            m_combo.SelectionChanged += (s, e) =>
            {
                if (m_combo.SelectedItem is ComboBoxItem item) Speed = (double)item.Tag;
            };
            ShowSpeed();
            Content = m_combo;
        }

        public double Speed
        {
            get { return (double)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }

        private void ShowSpeed()
        {
            m_combo.SelectedItem = m_combo.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (double)item.Tag == Speed);
        }
    }
}
