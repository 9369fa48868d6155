using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Components.UI.Controls
{
    public class TextSliderValueChangedEventArgs : EventArgs
    {
        public TextSliderValueChangedEventArgs(double oldValue, double newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public double OldValue { get; private set; }
        public double NewValue { get; private set; }
    }

    /// <summary>
    /// A number that the user drags left and right or types; a double-click on the bar returns
    /// it to its default.
    /// </summary>
    public class TextSlider : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(TextSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>How much the value moves for each pixel the mouse is dragged.</summary>
        private const double StepPerPixel = 0.5;

        private readonly Border m_bar = new Border { Background = Brushes.Transparent, Cursor = Cursors.SizeWE, MinWidth = 60 };
        private readonly TextBox m_text = new TextBox { Width = 60, HorizontalContentAlignment = HorizontalAlignment.Right };
        private double m_default;
        private Point? m_dragStart;
        private double m_dragValue;

        public event EventHandler<TextSliderValueChangedEventArgs> ValueChanged;

        public TextSlider()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(m_text, Dock.Right);
            panel.Children.Add(m_text);
            panel.Children.Add(m_bar);
            Content = panel;
            ShowValue();

            m_bar.MouseLeftButtonDown += OnBarMouseDown;
            m_bar.MouseMove += OnBarMouseMove;
            m_bar.MouseLeftButtonUp += (s, e) => { m_dragStart = null; m_bar.ReleaseMouseCapture(); };
            m_text.KeyDown += (s, e) => { if (e.Key == Key.Enter) TakeText(); };
            m_text.LostKeyboardFocus += (s, e) => TakeText();
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Sets the value a reset returns to.
        /// </summary>
        public void ChangeDefault(double value)
        {
            m_default = value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (TextSlider)d;
            slider.ShowValue();
            slider.ValueChanged?.Invoke(slider, new TextSliderValueChangedEventArgs((double)e.OldValue, (double)e.NewValue));
        }

        private void ShowValue()
        {
            m_text.Text = Value.ToString("0.##", CultureInfo.CurrentCulture);
        }

        private void TakeText()
        {
            if (double.TryParse(m_text.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double typed)) Value = typed;
            else ShowValue();
        }

        private void OnBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Value = m_default;
                return;
            }
            m_dragStart = e.GetPosition(this);
            m_dragValue = Value;
            m_bar.CaptureMouse();
        }

        private void OnBarMouseMove(object sender, MouseEventArgs e)
        {
            if (m_dragStart == null) return;
            Value = m_dragValue + (e.GetPosition(this).X - m_dragStart.Value.X) * StepPerPixel;
        }
    }
}
