// Stand-in for the 3D preview renderer. A renderer is not rebuilt here: this control holds the
// project's model (see Model.cs and ProjectFile.cs), keeps the camera, moves it between presets,
// and draws only the current angle's name and camera with the overlays that are turned on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace Components.LiveSet.Preview.CLR
{
    public class PreviewControl : UserControl
    {
        public delegate void ExportProgressEventHandler(object sender, ProgressArgs e);
        public delegate void LoadProgressEventHandler(object sender, ProgressArgs e);

        private const int ThumbWidth = 160;
        private const int ThumbHeight = 90;

        private readonly List<VSEAngle> m_angles = new List<VSEAngle>();
        private LayerGroup m_layers = new LayerGroup { HideHeader = true };
        private string m_projectPath = string.Empty;
        private int m_current;
        private int m_maxKeyframes = 9;
        private int m_maxSources = 4;

        private double m_zoom;
        private double m_fromZoom, m_fromX, m_fromY, m_toZoom, m_toX, m_toY;
        private bool m_animating;
        private Point? m_drag;

        private bool m_actionSafe, m_titleSafe, m_centerCross, m_registered, m_alt;

        public event ExportProgressEventHandler ExportProgressCallback;
        public event LoadProgressEventHandler LoadProgressCallback;
        public event EventHandler PreviewZoomChanged;
        public event EventHandler AnimatingChanged;

        public PreviewControl()
        {
            AngleThumbs = new List<ImageSource> { BlankThumb() };
            ClipToBounds = true;
        }

        /// <summary>One thumbnail an angle, blank in this stand-in.</summary>
        public List<ImageSource> AngleThumbs { get; private set; }

        public string FlaresDirectory
        {
            set { FlareFile.FlaresDirectory = value ?? string.Empty; }
        }

        /// <summary>
        /// The camera's zoom, 0 for the whole set to 1 for the closest; a zoom the program sets is
        /// reported as PreviewZoomChanged, as one from the wheel is.
        /// </summary>
        public double ZoomLevel
        {
            get { return m_zoom; }
            set { m_zoom = value; ViewChanged(); }
        }

        public double PosX { get; private set; }

        public double PosY { get; private set; }

        /// <summary>Whether the preview failed to start: never, since it needs no graphics device.</summary>
        public bool Error()
        {
            return false;
        }

        public void maxKeyframes(int count)
        {
            m_maxKeyframes = count;
        }

        public void maxSources(int count)
        {
            m_maxSources = count;
        }

        #region Project

        /// <summary>
        /// Reads a project (.lsproj), or builds one from a Photoshop file's layers (.psd);
        /// reports progress while it reads and a completion at the end, Failed when the file is
        /// missing or unreadable.
        /// </summary>
        public bool LoadProject(string path)
        {
            var angles = new List<VSEAngle>();
            LayerGroup layers;
            try
            {
                if (string.Equals(Path.GetExtension(path), ".psd", StringComparison.OrdinalIgnoreCase))
                {
                    layers = FromPhotoshop(path, angles);
                }
                else
                {
                    ProjectFile.Read(XElement.Load(path), angles, out layers);
                }
            }
            catch (Exception ex)
            {
                LoadProgressCallback?.Invoke(this, new ProgressArgs { Complete = true, Failed = true, Progress = -1, Message = ex.Message });
                return false;
            }

            m_angles.Clear();
            m_layers = layers;
            m_projectPath = path;
            m_current = 0;
            var thumbs = new List<ImageSource>();
            ApplyLimits(angles, layers);
            for (int i = 0; i < angles.Count; i++)
            {
                m_angles.Add(angles[i]);
                thumbs.Add(BlankThumb());
                LoadProgressCallback?.Invoke(this, new ProgressArgs { Progress = (i + 1) * 100 / angles.Count });
            }
            AngleThumbs = thumbs.Count > 0 ? thumbs : new List<ImageSource> { BlankThumb() };
            LoadProgressCallback?.Invoke(this, new ProgressArgs { Complete = true, Progress = 100 });
            RequestRefresh();
            return true;
        }

        /// <summary>
        /// Writes the project; with overwrite false an existing file is kept and false returned.
        /// With setAsProjectPath, the project is from then on the file written.
        /// </summary>
        public bool SaveProjectAs(string path, bool overwrite, bool setAsProjectPath)
        {
            try
            {
                if (!overwrite && File.Exists(path)) return false;
                ProjectFile.Write(m_angles, m_layers).Save(path);
                if (setAsProjectPath) m_projectPath = path;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void FreeProject()
        {
            StopAnimate();
            foreach (FlareLayer flare in m_angles.SelectMany(angle => angle.LensFlares)) flare.Dispose();
            m_angles.Clear();
            m_layers = new LayerGroup { HideHeader = true };
            m_projectPath = string.Empty;
            m_current = 0;
            AngleThumbs = new List<ImageSource> { BlankThumb() };
            RequestRefresh();
        }

        public int NumAngles()
        {
            return m_angles.Count;
        }

        public VSEAngle Angle(int index)
        {
            return index >= 0 && index < m_angles.Count ? m_angles[index] : null;
        }

        public VSEAngle CurrentAngle()
        {
            return Angle(m_current);
        }

        /// <summary>Makes that angle the current one, with the camera at its first preset.</summary>
        public void SelectAngle(int index)
        {
            m_current = index;
            PositionKey key = CurrentAngle()?.CameraKeyframes.FirstOrDefault();
            if (key != null)
            {
                m_zoom = key.UseDefaultZoom ? key.DefaultZoomLevel : key.ZoomLevel;
                PosX = key.UseDefaultZoom ? key.DefaultZoomX : key.ZoomX;
                PosY = key.UseDefaultZoom ? key.DefaultZoomY : key.ZoomY;
            }
            RequestRefresh();
        }

        public LayerGroup ProjectLayers()
        {
            return m_layers;
        }

        private LayerGroup FromPhotoshop(string path, List<VSEAngle> angles)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            var angle = new VSEAngle { DisplayName = name, Alias = name, DefaultAngle = true };
            for (int i = 0; i < m_maxKeyframes; i++) angle.CameraKeyframes.Add(new PositionKey());
            angles.Add(angle);

            var root = new LayerGroup { HideHeader = true, Name = name, DisplayName = name };
            root.usedangles.Add(true);
            List<string> names = ProjectFile.PhotoshopLayerNames(path);
            for (int i = 0; i < names.Count; i++)
            {
                var group = new LayerGroup { Name = names[i], DisplayName = names[i], Index = i };
                group.usedangles.Add(true);
                root.Layers.Add(group);
            }
            return root;
        }

        /// <summary>
        /// Keeps the angles within the keyframe limit, and the layers within the video inputs there are.
        /// </summary>
        private void ApplyLimits(List<VSEAngle> angles, LayerGroup layers)
        {
            foreach (VSEAngle angle in angles.Where(a => a.CameraKeyframes.Count > m_maxKeyframes))
            {
                angle.CameraKeyframes.RemoveRange(m_maxKeyframes, angle.CameraKeyframes.Count - m_maxKeyframes);
            }
            foreach (Layer layer in AllLayers(layers))
            {
                if (layer is BoxLayer box && box.VideoInput >= m_maxSources) box.VideoInput = m_maxSources - 1;
                if (layer is MappingLayerGroup mapping && mapping.VideoInput >= m_maxSources) mapping.VideoInput = m_maxSources - 1;
            }
        }

        private static IEnumerable<Layer> AllLayers(LayerGroup group)
        {
            foreach (Layer layer in group.Layers)
            {
                yield return layer;
                if (layer is LayerGroup inner)
                {
                    foreach (Layer child in AllLayers(inner)) yield return child;
                }
            }
        }

        #endregion

        #region Layers

        public void ToggleGroup(Layer layer, bool enabled)
        {
            layer.Enabled = enabled;
            RequestRefresh();
        }

        public void FadeGroup(LayerGroup group, bool fadeIn)
        {
            group.Enabled = fadeIn;
            RequestRefresh();
        }

        public void RemoveFlareLayer(FlareLayer flare)
        {
            CurrentAngle()?.LensFlares.Remove(flare);
            RequestRefresh();
        }

        #endregion

        #region Export

        /// <summary>
        /// Writes the angle as &lt;name&gt;.LiveSet, &lt;name&gt;.png and a folder &lt;name&gt; with the image
        /// files its layers use, into the folder given or, when it is empty, beside the project;
        /// the name is the angle's alias, or the project's file name for a single-angle project.
        /// </summary>
        public void ExportLiveSet(int angleIndex, string folder)
        {
            try
            {
                VSEAngle angle = m_angles[angleIndex];
                string name = m_angles.Count == 1 ? Path.GetFileNameWithoutExtension(m_projectPath)
                    : (string.IsNullOrEmpty(angle.Alias) ? angle.DisplayName : angle.Alias);
                string target = string.IsNullOrEmpty(folder) ? Path.GetDirectoryName(m_projectPath) : folder;

                ExportProgressCallback?.Invoke(this, new ProgressArgs { Progress = -1, Message = "Writing " + name + ".LiveSet" });
                ProjectFile.Write(new List<VSEAngle> { angle }, m_layers).Save(Path.Combine(target, name + ".LiveSet"));
                ExportProgressCallback?.Invoke(this, new ProgressArgs { Progress = 40 });

                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create((BitmapSource)AngleThumbs[Math.Min(angleIndex, AngleThumbs.Count - 1)]));
                using (FileStream png = File.Create(Path.Combine(target, name + ".png"))) encoder.Save(png);
                ExportProgressCallback?.Invoke(this, new ProgressArgs { Progress = 60 });

                string images = Path.Combine(target, name);
                Directory.CreateDirectory(images);
                foreach (string image in ImagesUsed())
                {
                    File.Copy(image, Path.Combine(images, Path.GetFileName(image)), true);
                }
                ExportProgressCallback?.Invoke(this, new ProgressArgs { Progress = 100 });
                ExportProgressCallback?.Invoke(this, new ProgressArgs { Complete = true, Progress = 100 });
            }
            catch (Exception ex)
            {
                ExportProgressCallback?.Invoke(this, new ProgressArgs { Complete = true, Failed = true, Progress = -1, Message = ex.Message });
            }
        }

        /// <summary>Ends the export; this stand-in keeps no compiler to free.</summary>
        public void FreeCompilers()
        {
        }

        /// <summary>
        /// The image files the layers show: an image source (VideoInput -1), a frame or a back.
        /// </summary>
        private IEnumerable<string> ImagesUsed()
        {
            var files = new List<string>();
            foreach (Layer layer in AllLayers(m_layers))
            {
                if (layer is BoxLayer box)
                {
                    if (box.VideoInput == -1) files.Add(box.ProxyName);
                    files.Add(box.FrameName);
                    files.Add(box.BackName);
                }
                if (layer is MappingLayerGroup mapping && mapping.VideoInput == -1) files.Add(mapping.ProxyName);
            }
            return files.Where(file => !string.IsNullOrEmpty(file) && Path.IsPathRooted(file) && File.Exists(file)).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        #region Camera

        /// <summary>Starts a move from the current view to that one; TBarPos then runs it.</summary>
        public void AnimateTo(double x, double y, double scale)
        {
            m_fromZoom = ZoomLevel;
            m_fromX = PosX;
            m_fromY = PosY;
            m_toZoom = scale;
            m_toX = x;
            m_toY = y;
            SetAnimating(true);
        }

        /// <summary>Puts the camera at that fraction of the move; at 1 the move ends.</summary>
        public void TBarPos(double t)
        {
            if (!m_animating) return;
            t = Math.Max(0.0, Math.Min(1.0, t));
            m_zoom = m_fromZoom + (m_toZoom - m_fromZoom) * t;
            PosX = m_fromX + (m_toX - m_fromX) * t;
            PosY = m_fromY + (m_toY - m_fromY) * t;
            if (t >= 1.0) SetAnimating(false);
            RequestRefresh();
        }

        public void StopAnimate()
        {
            SetAnimating(false);
        }

        public void CutToZoom(float scale, float x, float y)
        {
            SetAnimating(false);
            m_zoom = scale;
            PosX = x;
            PosY = y;
            RequestRefresh();
        }

        public bool IsAnimating()
        {
            return m_animating;
        }

        private void SetAnimating(bool animating)
        {
            if (m_animating == animating) return;
            m_animating = animating;
            AnimatingChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            m_drag = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_drag == null || ActualWidth <= 0 || ActualHeight <= 0) return;
            Point now = e.GetPosition(this);
            PosX -= (now.X - m_drag.Value.X) / ActualWidth;
            PosY += (now.Y - m_drag.Value.Y) / ActualHeight;
            m_drag = now;
            ViewChanged();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            m_drag = null;
            ReleaseMouseCapture();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            ZoomLevel = Math.Max(0.0, Math.Min(1.0, ZoomLevel + e.Delta / 2000.0));
        }

        private void ViewChanged()
        {
            SetAnimating(false);
            RequestRefresh();
            PreviewZoomChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Drawing

        public void SetOverlays(bool actionSafe, bool titleSafe, bool centerCross)
        {
            m_actionSafe = actionSafe;
            m_titleSafe = titleSafe;
            m_centerCross = centerCross;
            RequestRefresh();
        }

        /// <summary>Whether the product is registered; an unregistered preview says so.</summary>
        public void SetKey(bool registered)
        {
            m_registered = registered;
            RequestRefresh();
        }

        /// <summary>While Alt is held the preview lists the current angle's enabled layers.</summary>
        public void AltKey(bool pressed)
        {
            m_alt = pressed;
            RequestRefresh();
        }

        /// <summary>Keeps a thumbnail for the angle; blank in this stand-in.</summary>
        public void UpdateAngleThumb(int angle, bool force)
        {
            while (AngleThumbs.Count <= angle) AngleThumbs.Add(BlankThumb());
            if (force) AngleThumbs[angle] = BlankThumb();
        }

        public void UpdateZoomThumb()
        {
            RequestRefresh();
        }

        public void RefreshZoom()
        {
            RequestRefresh();
        }

        public void RequestZoomRefresh()
        {
            RequestRefresh();
        }

        public void RequestRefresh()
        {
            Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            dc.DrawRectangle(Brushes.Black, null, new Rect(RenderSize));
            Framework.UI.Graphics.SafeAreaOverlays.Draw(dc, RenderSize, m_actionSafe, m_titleSafe, m_centerCross);

            VSEAngle angle = CurrentAngle();
            var lines = new List<string>
            {
                angle == null ? "No project" : (string.IsNullOrEmpty(angle.Alias) ? angle.DisplayName : angle.Alias),
                string.Format(CultureInfo.CurrentCulture, "Zoom {0:0.00}  X {1:0.00}  Y {2:0.00}", ZoomLevel, PosX, PosY),
            };
            if (!m_registered) lines.Add("Not registered");
            if (m_alt) lines.AddRange(AllLayers(m_layers).Where(layer => layer.Enabled).Select(layer => layer.DisplayName));
            var text = new FormattedText(string.Join("\n", lines), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 14, Brushes.White, 1.0);
            dc.DrawText(text, new Point(10, 10));
        }

        private static ImageSource BlankThumb()
        {
            var pixels = new byte[ThumbWidth * ThumbHeight * 4];
            BitmapSource bitmap = BitmapSource.Create(ThumbWidth, ThumbHeight, 96, 96, PixelFormats.Bgra32, null, pixels, ThumbWidth * 4);
            bitmap.Freeze();
            return bitmap;
        }

        #endregion
    }
}
