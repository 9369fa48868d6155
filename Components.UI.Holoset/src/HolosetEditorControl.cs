using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Components.UI.Config;
using Framework.UI.Graphics;
using Framework.UI.Localization;
using Microsoft.Win32;

namespace Components.UI.Holoset
{
    /// <summary>
    /// The holoset editor: it shows a holoset's panorama flat (the 3D view is a renderer and is
    /// not here) with the safe-area and centre-cross overlays, under its own title bar and menu,
    /// whose commands reach the main window through ParentApp.
    /// </summary>
    public class HolosetEditorControl : UserControl
    {
        private readonly string m_productName;
        private readonly TextBlock m_title = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(8, 4, 8, 4), FontWeight = FontWeights.Bold };
        private readonly Image m_image = new Image { Stretch = Stretch.Uniform };
        private readonly Overlays m_overlays = new Overlays();
        private readonly MenuItem m_recent = new MenuItem { Header = LocalizedString.GetStringResource("Recent") };
        private readonly MenuItem m_actionSafe = Checkable("ActionSafe");
        private readonly MenuItem m_titleSafe = Checkable("TitleSafe");
        private readonly MenuItem m_centerCross = Checkable("CenterCross");
        private HolosetDocument m_holoset;

        /// <summary>
        /// The editor for the product of that name; it takes its look, of the palette named,
        /// from the application's resources.
        /// </summary>
        public HolosetEditorControl(string productName, string paletteName)
        {
            m_productName = productName;
            Background = Brushes.Black;

            var file = Menu("File",
                Item("New", (s, e) => ParentApp.OnFileNewClick(s, e)),
                Item("OpenEllipsis", (s, e) => ParentApp.OnOpenClick(s, e)),
                Item("Save", (s, e) => Save(false)),
                Item("SaveAsEllipsis", (s, e) => Save(true)),
                m_recent,
                new Separator(),
                Item("CreateInstallerEllipsis", (s, e) => CreateInstaller()),
                new Separator(),
                Item("Exit", (s, e) => ParentApp.OnCloseClick(s, e)));
            m_recent.SubmenuOpened += (s, e) => FillRecent();
            m_recent.Items.Add(new MenuItem());

            foreach (MenuItem overlay in new[] { m_actionSafe, m_titleSafe, m_centerCross })
            {
                overlay.Click += (s, e) =>
                {
                    SetOverlays(m_actionSafe.IsChecked, m_titleSafe.IsChecked, m_centerCross.IsChecked);
                    ParentApp.SetOverlays(m_actionSafe.IsChecked, m_titleSafe.IsChecked, m_centerCross.IsChecked);
                };
            }
            var view = Menu("View", m_actionSafe, m_titleSafe, m_centerCross);
            var help = Menu("Help",
                Item("CheckForUpdates", (s, e) => ParentApp.OnUpdateClicked(s, e)),
                Item("Help", (s, e) => ParentApp.OnOpenHelp(s, e)),
                Item("About", (s, e) => ParentApp.OnAboutBoxOpen(s, e)));

            var menu = new Menu();
            menu.Items.Add(file);
            menu.Items.Add(view);
            menu.Items.Add(help);

            var top = new DockPanel { Background = new SolidColorBrush(Color.FromRgb(0x2E, 0x2E, 0x2E)) };
            DockPanel.SetDock(menu, Dock.Left);
            top.Children.Add(menu);
            top.Children.Add(m_title);

            var picture = new Grid();
            picture.Children.Add(m_image);
            picture.Children.Add(m_overlays);

            var panel = new DockPanel();
            DockPanel.SetDock(top, Dock.Top);
            panel.Children.Add(top);
            panel.Children.Add(picture);
            Content = panel;

            CreateNewProject();
        }

        public IVSE_app ParentApp { get; set; }

        public bool IsStandalone { get; set; }

        public void SetOverlays(bool actionSafe, bool titleSafe, bool centerCross)
        {
            m_actionSafe.IsChecked = m_overlays.ActionSafe = actionSafe;
            m_titleSafe.IsChecked = m_overlays.TitleSafe = titleSafe;
            m_centerCross.IsChecked = m_overlays.CenterCross = centerCross;
            m_overlays.InvalidateVisual();
        }

        /// <summary>Starts an empty holoset.</summary>
        public void CreateNewProject()
        {
            Show(new HolosetDocument(LocalizedString.GetStringResource("Untitled"), string.Empty));
        }

        /// <summary>Starts a holoset of the panorama image, named after it.</summary>
        public void NewFromImage(string imagePath)
        {
            Show(new HolosetDocument(Path.GetFileNameWithoutExtension(imagePath), imagePath));
        }

        public void Open(string projectPath)
        {
            try
            {
                Show(HolosetDocument.Open(projectPath));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LocalizedString.GetStringResource("LoadFailed"));
            }
        }

        public void OnCloseClick(object sender, RoutedEventArgs e)
        {
            ParentApp.OnCloseClick(sender, e);
        }

        private void Show(HolosetDocument holoset)
        {
            m_holoset = holoset;
            m_title.Text = (m_productName ?? LocalizedString.GetStringResource("VirtualSetEditorAdvancedEdition")) + " - " + holoset.Name;
            m_image.Source = File.Exists(holoset.ImagePath) ? new BitmapImage(new Uri(Path.GetFullPath(holoset.ImagePath))) : null;
        }

        /// <summary>
        /// Saves the .hsproj; the first save, or Save As, asks for the file, in the shared
        /// documents folder when standalone, else in the LiveSets folder.
        /// </summary>
        private bool Save(bool saveAs)
        {
            string path = m_holoset.ProjectPath;
            if (saveAs || path == null)
            {
                var dialog = new SaveFileDialog
                {
                    Title = LocalizedString.GetStringResource("SaveProject"),
                    Filter = "Holoset Project (*.hsproj)|*.hsproj",
                    FileName = m_holoset.Name + ".hsproj",
                    InitialDirectory = IsStandalone ? ParentApp.GetCommonDocumentsFolder() : DirectoryProperties.GetFirstDirectory(DirectoryProperties.ShortcutType.LIVESETS),
                };
                if (dialog.ShowDialog(Window.GetWindow(this)) != true) return false;
                path = dialog.FileName;
            }
            try
            {
                m_holoset.SaveAs(path);
            }
            catch (Exception)
            {
                MessageBox.Show(LocalizedString.GetStringResource("FailedToSaveProperlyPeriod"), LocalizedString.GetStringResource("Error"));
                return false;
            }
            ParentApp.AddMRUproject(path);
            Show(m_holoset);
            return true;
        }

        /// <summary>
        /// Exports the holoset as an effect beside its .hsproj, with its thumbnail, and hands it
        /// to the main window's installer.
        /// </summary>
        private void CreateInstaller()
        {
            if (!File.Exists(m_holoset.ImagePath)) return;
            if (m_holoset.ProjectPath == null && !Save(false)) return;
            if (ParentApp.OpenInstallDialog(m_holoset.Name) == null) return;

            string liveset;
            try
            {
                liveset = m_holoset.ExportEffect();
                var thumbnail = new BitmapImage();
                thumbnail.BeginInit();
                thumbnail.UriSource = new Uri(Path.GetFullPath(m_holoset.ImagePath));
                thumbnail.DecodePixelWidth = 160;
                thumbnail.CacheOption = BitmapCacheOption.OnLoad;
                thumbnail.EndInit();
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(thumbnail));
                using (FileStream png = File.Create(Path.ChangeExtension(liveset, ".png"))) encoder.Save(png);
            }
            catch (Exception)
            {
                MessageBox.Show(LocalizedString.GetStringResource("VirtualSetGenerationFailedPeriod"), LocalizedString.GetStringResource("CreationFailed"));
                return;
            }
            ParentApp.CreateEffectInstaller(liveset);
        }

        private void FillRecent()
        {
            m_recent.Items.Clear();
            foreach (string project in ParentApp.GetRecentProjects().Where(p => string.Equals(Path.GetExtension(p), ".hsproj", StringComparison.OrdinalIgnoreCase)))
            {
                var item = new MenuItem { Header = Path.GetFileNameWithoutExtension(project).Replace("_", "__"), ToolTip = project };
                item.Click += (s, e) => Open(project);
                m_recent.Items.Add(item);
            }
            if (m_recent.Items.Count == 0)
            {
                m_recent.Items.Add(new MenuItem { Header = LocalizedString.GetStringResource("NoRecentItems"), IsEnabled = false });
            }
        }

        private static MenuItem Menu(string key, params object[] items)
        {
            var menu = new MenuItem { Header = LocalizedString.GetStringResource(key) };
            foreach (object item in items) menu.Items.Add(item);
            return menu;
        }

        private static MenuItem Item(string key, RoutedEventHandler click)
        {
            var item = new MenuItem { Header = LocalizedString.GetStringResource(key) };
            item.Click += click;
            return item;
        }

        private static MenuItem Checkable(string key)
        {
            return new MenuItem { Header = LocalizedString.GetStringResource(key), IsCheckable = true };
        }

        /// <summary>
        /// The action-safe (90%) and title-safe (80%) frames and the centre cross over the picture.
        /// </summary>
        private sealed class Overlays : FrameworkElement
        {
            public bool ActionSafe, TitleSafe, CenterCross;

            protected override void OnRender(DrawingContext dc)
            {
                SafeAreaOverlays.Draw(dc, RenderSize, ActionSafe, TitleSafe, CenterCross);
            }
        }
    }
}
