using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Components.UI.Controls
{
    /// <summary>
    /// A pad that moves two values at once: dragging moves X with the mouse's horizontal motion
    /// and Y with its vertical one (up is more); with Ctrl held the vertical motion moves Z.
    /// A double-click returns all three to their defaults.
    /// </summary>
    public class QuadSpinner : UserControl
    {
        public static readonly DependencyProperty XValueProperty = Register("XValue");
        public static readonly DependencyProperty YValueProperty = Register("YValue");
        public static readonly DependencyProperty ZValueProperty = Register("ZValue");

        private const double StepPerPixel = 0.5;

        private readonly System.Collections.Generic.Dictionary<DependencyProperty, double> m_defaults = new System.Collections.Generic.Dictionary<DependencyProperty, double>();
        private Point? m_last;

        public QuadSpinner()
        {
            Background = Brushes.Transparent;
            Cursor = Cursors.SizeAll;
            MinWidth = MinHeight = 20;
        }

        public double XValue
        {
            get { return (double)GetValue(XValueProperty); }
            set { SetValue(XValueProperty, value); }
        }

        public double YValue
        {
            get { return (double)GetValue(YValueProperty); }
            set { SetValue(YValueProperty, value); }
        }

        public double ZValue
        {
            get { return (double)GetValue(ZValueProperty); }
            set { SetValue(ZValueProperty, value); }
        }

        /// <summary>
        /// Sets the value a reset returns the axis of that property to.
        /// </summary>
        public void ChangeDefault(double value, DependencyProperty axis)
        {
            m_defaults[axis] = value;
        }

        private static DependencyProperty Register(string name)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(QuadSpinner),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 2)
            {
                foreach (var axis in m_defaults) SetValue(axis.Key, axis.Value);
                return;
            }
            m_last = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_last == null) return;
            Point now = e.GetPosition(this);
            double dx = (now.X - m_last.Value.X) * StepPerPixel;
            double dy = (m_last.Value.Y - now.Y) * StepPerPixel;
            m_last = now;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                ZValue += dy;
            }
            else
            {
                XValue += dx;
                YValue += dy;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            m_last = null;
            ReleaseMouseCapture();
        }
    }
}
