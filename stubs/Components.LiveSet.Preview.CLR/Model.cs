// Stand-in for the preview renderer's scene model: the layers, angles, camera keys and lens
// flares of a project, held as plain values with change notification. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Components.LiveSet.Preview.CLR
{
    /// <summary>
    /// A part of the model whose values are kept by property name, with change notification;
    /// the project file stores them under the same names.
    /// </summary>
    public abstract class ModelObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>(T fallback, [CallerMemberName] string name = null)
        {
            return m_values.TryGetValue(name, out object value) ? (T)value : fallback;
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            if (m_values.TryGetValue(name, out object old) && Equals(old, value)) return;
            m_values[name] = value;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class Layer : ModelObject
    {
        public string DisplayName { get => Get(string.Empty); set => Set(value); }
        public string Name { get => Get(string.Empty); set => Set(value); }
        public bool Enabled { get => Get(true); set => Set(value); }
        public bool UserVisible { get => Get(true); set => Set(value); }
        public int Index { get => Get(0); set => Set(value); }
    }

    public class LayerGroup : Layer
    {
        public List<Layer> Layers { get; } = new List<Layer>();

        /// <summary>Whether the group is used in each angle, by angle index.</summary>
        public List<bool> usedangles { get; } = new List<bool>();

        public bool HideHeader { get => Get(false); set => Set(value); }
        public bool IsStyle { get => Get(false); set => Set(value); }
        public bool Optional { get => Get(true); set => Set(value); }
        public string SelectedStyle { get => Get(string.Empty); set => Set(value); }

        /// <summary>How strongly the preview marks the group, 0 for not at all.</summary>
        public double Highlighted { get; private set; }

        public void Highlight(double amount)
        {
            Highlighted = amount;
        }
    }

    public class ImageLayerGroup : LayerGroup
    {
    }

    public class MappingLayerEx : Layer
    {
    }

    public class ShadowMappingLayer : Layer
    {
    }

    public class ShadowLayer : Layer
    {
    }

    /// <summary>
    /// A layer showing a video input (VideoInput 0-3 for inputs A-D) or, with VideoInput -1, the
    /// image file ProxyName names; every number bound in percent is a fraction.
    /// </summary>
    public class BoxLayer : Layer
    {
        public double PositionX { get => Get(0.0); set => Set(value); }
        public double PositionY { get => Get(0.0); set => Set(value); }
        public double SizeX { get => Get(1.0); set => Set(value); }
        public double SizeY { get => Get(1.0); set => Set(value); }
        public double RotationX { get => Get(0.0); set => Set(value); }
        public double RotationY { get => Get(0.0); set => Set(value); }
        public double RotationZ { get => Get(0.0); set => Set(value); }
        public double CropTop { get => Get(0.0); set => Set(value); }
        public double CropLeft { get => Get(0.0); set => Set(value); }
        public double CropRight { get => Get(0.0); set => Set(value); }
        public double CropBottom { get => Get(0.0); set => Set(value); }
        public double Contrast { get => Get(1.0); set => Set(value); }
        public double Hue { get => Get(0.0); set => Set(value); }
        public double Brightness { get => Get(0.0); set => Set(value); }
        public double Saturation { get => Get(1.0); set => Set(value); }
        public bool LockAspect { get => Get(true); set => Set(value); }
        public bool Keyable { get => Get(false); set => Set(value); }
        public int VideoInput { get => Get(0); set => Set(value); }
        public string ProxyName { get => Get("A_Graphic.png"); set => Set(value); }
        public string FrameName { get => Get("None"); set => Set(value); }
        public string BackName { get => Get("None"); set => Set(value); }

        /// <summary>Tells the preview that the layer's source changed.</summary>
        public void ReloadProxy()
        {
            OnPropertyChanged("ProxyName");
        }
    }

    /// <summary>
    /// A group mapped onto a surface of the set, showing a video input or an image like a BoxLayer.
    /// </summary>
    public class MappingLayerGroup : LayerGroup
    {
        public double PositionX { get => Get(0.0); set => Set(value); }
        public double PositionY { get => Get(0.0); set => Set(value); }
        public double SizeX { get => Get(1.0); set => Set(value); }
        public double SizeY { get => Get(1.0); set => Set(value); }
        public double RotationX { get => Get(0.0); set => Set(value); }
        public double RotationY { get => Get(0.0); set => Set(value); }
        public double RotationZ { get => Get(0.0); set => Set(value); }
        public double Alpha { get => Get(1.0); set => Set(value); }
        public double ShadowOpacity { get => Get(0.5); set => Set(value); }
        public bool ShadowEnabled { get => Get(false); set => Set(value); }
        public double Contrast { get => Get(1.0); set => Set(value); }
        public double Hue { get => Get(0.0); set => Set(value); }
        public double Brightness { get => Get(1.0); set => Set(value); }
        public double Saturation { get => Get(1.0); set => Set(value); }
        public bool LockAspect { get => Get(true); set => Set(value); }
        public bool Keyable { get => Get(false); set => Set(value); }
        public bool KeyOptional { get => Get(true); set => Set(value); }
        public bool AllowVideo { get => Get(true); set => Set(value); }
        public int VideoInput { get => Get(0); set => Set(value); }
        public string ProxyName { get => Get("A_Graphic.png"); set => Set(value); }
        public string DefaultProxy { get => Get(string.Empty); set => Set(value); }

        /// <summary>Tells the preview that the layer's source changed.</summary>
        public void ReloadProxy()
        {
            OnPropertyChanged("ProxyName");
        }
    }

    /// <summary>
    /// A lens flare of an angle: the flare file it draws and where and how strongly.
    /// </summary>
    public class FlareLayer : Layer, IDisposable
    {
        private object m_render;

        public double PositionX { get => Get(0.5); set => Set(value); }
        public double PositionY { get => Get(0.5); set => Set(value); }
        public double Transparency { get => Get(1.0); set => Set(value); }
        public double Scale { get => Get(1.0); set => Set(value); }
        public double FadeOffscreen { get => Get(1.0); set => Set(value); }
        public bool Masked { get => Get(false); set => Set(value); }
        public string Filename { get => Get(string.Empty); set => Set(value); }

        /// <summary>Sets what draws the flare; null for nothing.</summary>
        public void SetFlareRender(object render)
        {
            m_render = render;
        }

        public void Dispose()
        {
            m_render = null;
        }
    }

    /// <summary>
    /// A lens flare file: an XML file whose root is &lt;lensflare&gt;. A path relative to the
    /// flares folder resolves against PreviewControl.FlaresDirectory.
    /// </summary>
    public class FlareFile
    {
        internal static string FlaresDirectory = string.Empty;

        public FlareFile(string path)
        {
            string full = Path.IsPathRooted(path) ? path : Path.Combine(FlaresDirectory, path.TrimStart('\\', '/'));
            XElement root = XElement.Load(full);
            if (root.Name != "lensflare") throw new InvalidDataException(path + " is not a lens flare file.");
            FilePath = path;
            BaseName = Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>The path the flare was read from, as it was given.</summary>
        public string FilePath { get; private set; }

        public string BaseName { get; private set; }
    }

    /// <summary>
    /// A camera preset of an angle: the view it shows, or its default view while UseDefaultZoom is set.
    /// </summary>
    public class PositionKey : ModelObject
    {
        public double ZoomLevel { get => Get(0.0); set => Set(value); }
        public double ZoomX { get => Get(0.0); set => Set(value); }
        public double ZoomY { get => Get(0.0); set => Set(value); }
        public bool UseDefaultZoom { get => Get(true); set => Set(value); }
        public double DefaultZoomLevel { get => Get(0.0); set => Set(value); }
        public double DefaultZoomX { get => Get(0.0); set => Set(value); }
        public double DefaultZoomY { get => Get(0.0); set => Set(value); }
    }

    /// <summary>
    /// A camera angle of the set, with its presets and lens flares.
    /// </summary>
    public class VSEAngle : ModelObject
    {
        public string DisplayName { get => Get(string.Empty); set => Set(value); }
        public string Alias { get => Get(string.Empty); set => Set(value); }
        public bool DefaultAngle { get => Get(false); set => Set(value); }
        public List<PositionKey> CameraKeyframes { get; } = new List<PositionKey>();
        public List<FlareLayer> LensFlares { get; } = new List<FlareLayer>();
    }

    public class ProgressArgs : EventArgs
    {
        public bool Complete { get; set; }

        /// <summary>Percent done, a whole number, or -1 when Message tells the step.</summary>
        public double Progress { get; set; }

        public string Message { get; set; }
        public bool Canceled { get; set; }
        public bool Failed { get; set; }
    }
}
