using System;
using System.ComponentModel;
using System.Windows;

namespace Components.UI.LiveSetControls
{
    /// <summary>
    /// A camera preset: its title and the view it shows, a zoom Scale and an Offset.
    /// </summary>
    public class LiveSetItem : INotifyPropertyChanged
    {
        private string m_title;
        private Point m_offset;
        private double m_scale;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get { return m_title; }
            set { m_title = value; Changed("Title"); }
        }

        public Point Offset
        {
            get { return m_offset; }
            set { m_offset = value; Changed("Offset"); }
        }

        public double Scale
        {
            get { return m_scale; }
            set { m_scale = value; Changed("Scale"); }
        }

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class LiveSetPresetItemEventArgs : EventArgs
    {
        public LiveSetPresetItemEventArgs(int index, LiveSetItem item)
        {
            Index = index;
            Item = item;
        }

        public int Index { get; private set; }
        public LiveSetItem Item { get; private set; }
    }
}
