using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Components.UI.LiveSetControls
{
    /// <summary>
    /// The list of presets, whose selected item is a LiveSetItem.
    /// </summary>
    public class LiveSetList : ListBox
    {
        public new LiveSetItem SelectedItem
        {
            get { return base.SelectedItem as LiveSetItem; }
        }
    }

    /// <summary>
    /// The camera preset picker: a button showing the current preset that opens the list of
    /// presets, each with the angle's thumbnail. Picking one shows its title in the button and
    /// raises SelectionChanged; a preset copied from one slot and pasted onto another raises
    /// ItemPasted.
    /// </summary>
    public class Onyx_LiveSetCombo : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(Onyx_LiveSetCombo),
            new PropertyMetadata(null, (d, e) => ((Onyx_LiveSetCombo)d).LiveSetsList.ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty ThumbnailSourceProperty = DependencyProperty.Register("ThumbnailSource", typeof(ImageSource), typeof(Onyx_LiveSetCombo));

        public static readonly DependencyProperty IsAnimatingProperty = DependencyProperty.Register("IsAnimating", typeof(bool), typeof(Onyx_LiveSetCombo),
            new PropertyMetadata(false, (d, e) => ((Onyx_LiveSetCombo)d).m_header.BorderBrush = (bool)e.NewValue ? Brushes.Orange : Brushes.Gray));

        private readonly Button m_header = new Button { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(2), HorizontalContentAlignment = HorizontalAlignment.Stretch };
        private readonly Popup m_popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };
        private LiveSetItem m_copied;

        public event EventHandler SelectionChanged;
        public event EventHandler<LiveSetPresetItemEventArgs> ItemPasted;

        public Onyx_LiveSetCombo()
        {
            Preset = new LiveSetItem();
            LiveSetsList = new LiveSetList { ItemTemplate = PresetTemplate(), MaxHeight = 400 };

            m_header.Content = Preset;
            m_header.ContentTemplate = LiveSetsList.ItemTemplate;
            m_header.Click += (s, e) => m_popup.IsOpen = true;
            m_popup.PlacementTarget = m_header;
            m_popup.Child = LiveSetsList;

            LiveSetsList.PreviewMouseLeftButtonUp += (s, e) =>
            {
                if (ItemsControl.ContainerFromElement(LiveSetsList, (DependencyObject)e.OriginalSource) == null) return;
                m_popup.IsOpen = false;
                if (LiveSetsList.SelectedItem != null) Preset.Title = LiveSetsList.SelectedItem.Title;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            };

            var copy = new MenuItem { Header = "Copy" };
            var paste = new MenuItem { Header = "Paste" };
            copy.Click += (s, e) => m_copied = LiveSetsList.SelectedItem;
            paste.Click += (s, e) => PasteOnto(LiveSetsList.SelectedIndex);
            LiveSetsList.ContextMenu = new ContextMenu();
            LiveSetsList.ContextMenu.Items.Add(copy);
            LiveSetsList.ContextMenu.Items.Add(paste);
            LiveSetsList.ContextMenuOpening += (s, e) => paste.IsEnabled = m_copied != null && LiveSetsList.SelectedItem != null;

            Content = m_header;
        }

        /// <summary>The preset the view shows now.</summary>
        public LiveSetItem Preset { get; private set; }

        public LiveSetList LiveSetsList { get; private set; }

        /// <summary>The presets, one a slot.</summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The angle's thumbnail, shown in every preset.</summary>
        public ImageSource ThumbnailSource
        {
            get { return (ImageSource)GetValue(ThumbnailSourceProperty); }
            set { SetValue(ThumbnailSourceProperty, value); }
        }

        /// <summary>Whether the view is moving to a preset now.</summary>
        public bool IsAnimating
        {
            get { return (bool)GetValue(IsAnimatingProperty); }
            set { SetValue(IsAnimatingProperty, value); }
        }

        private void PasteOnto(int index)
        {
            LiveSetItem target = LiveSetsList.SelectedItem;
            if (m_copied == null || target == null) return;
            target.Scale = m_copied.Scale;
            target.Offset = m_copied.Offset;
            ItemPasted?.Invoke(this, new LiveSetPresetItemEventArgs(index, target));
        }

        private DataTemplate PresetTemplate()
        {
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetValue(WidthProperty, 80.0);
            image.SetValue(HeightProperty, 45.0);
            image.SetBinding(Image.SourceProperty, new Binding("ThumbnailSource") { Source = this });
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetValue(MarginProperty, new Thickness(5, 0, 0, 0));
            text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            text.SetBinding(TextBlock.TextProperty, new Binding("Title"));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(image);
            panel.AppendChild(text);
            return new DataTemplate { VisualTree = panel };
        }
    }
}
