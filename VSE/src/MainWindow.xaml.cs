using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Management;
using System.Xml.Linq;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.ComponentModel;
using System.Collections.ObjectModel;

using Microsoft.Win32;

using Framework.UI.Admin;
using Framework.UI.Graphics;
using Framework.UI.Localization;

using FrameWork.Communication3.CLR;
using FrameWork.Versions.Base.CLR;
using Components.UI.Config;
using Components.UI.Holoset;
using Components.UI.LiveSetControls;
using Components.UI.WindowedControls;
using Components.UI.FileBrowsers;
using Components.LiveSet.Preview.CLR;



namespace VSE
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window, IVSE_app
  {
    /// <summary>
    /// Prefix for the embedded resource names; ParseCmdArgs appends ".main_script_debug.xml" to it
    /// to read the fallback configuration script when no XML was given on the command line.
    /// </summary>
    private const string RESOURCELOCATION = "VSE.Resources";
    /// <summary>
    /// Section name under which SetSavedString and GetSavedString keep every persisted value, so
    /// all settings of this window share one group in the user settings store.
    /// </summary>
    private const string MODULESETTINGS = "VSE3_Settings";
    /// <summary>
    /// Upper bounds used only by the AddMRU* methods when they trim their lists; the constructor's
    /// loops that read saved recent entries do not apply these caps.
    /// </summary>
    private const int MAXMRUimages = 6;
    private const int MAXMRUprojects = 6;
    private const int MAXMRUflares = 6;

    /// <summary>
    /// Dirty flag. Layer, flare, zoom and rename edits set it, successful loads and saves clear it,
    /// and CheckForSave and OnFileRender read it to decide whether to prompt before continuing.
    /// </summary>
    private bool ProjectChanged = false;
    /// <summary>
    /// Set in the constructor from a registry value; when true, extra content save items are added
    /// to the File menu and Ctrl+S and Ctrl+Shift+S go to the content save handlers instead of
    /// FileSaveProject.
    /// </summary>
    private bool contentdev = false;
    /// <summary>
    /// Starts true; ParseCmdArgs sets it false when a command-line XML is parsed or the host
    /// configuration folder exists. It then selects the file dialogs, export targets, help path,
    /// PDF handling and window hook variant.
    /// </summary>
    private bool standalone = true;
    /// <summary>
    /// Whether .hsproj projects and the holoset editor may be used; cleared in hosted mode unless
    /// the configuration enables the holoset element, and always true when standalone.
    /// </summary>
    private bool supportsHolosets = true;

    private PreviewControl MainPreview;
    private HolosetEditorControl HolosetEditor;

    /// <summary>
    /// Address every progress message is sent to; OpenProgress, SetProgressMessage,
    /// SetProgressValue, CloseProgressThread and EndProgressThread all post XML here instead of
    /// calling the dialog directly.
    /// </summary>
    private const string XML_OUT_ADDR = "vseprogress:command";
    /// <summary>
    /// True between OpenProgress and CloseProgressThread; AngleSelected checks it so that, when
    /// called during a load or export, it does not open and then close a second progress display.
    /// </summary>
    private bool progressIsShowing = false;
    /// <summary>
    /// The STA thread created once by MakeProgressThread that owns the progress dialog and runs its
    /// dispatcher loop.
    /// </summary>
    private Thread progressThread;

    About_Dialog m_AboutPopup;

    /// <summary>
    /// Index of the current angle, used both with MainPreview.Angle and as the position of its
    /// thumb in AnglesBin_stack.
    /// </summary>
    private int SelectedAngle = 0;
    /// <summary>
    /// Index of the active camera preset within the selected angle's CameraKeyframes; reset to 0 on
    /// every angle change and written by SetZoomPreset.
    /// </summary>
    private int SelectedPreset = 0;
    /// <summary>
    /// True from the start of an export or installer run until the last angle finishes, fails or is
    /// cancelled; CheckForSave and OnCloseClick wait on it.
    /// </summary>
    private bool exportinprogress;
    /// <summary>
    /// Fraction of the T-bar travel added per timer tick. Recomputed as 1/(Speed*30): with the
    /// default Speed of 5 it is 1/150, so a transition takes 150 ticks, about 5 seconds at 30 ticks
    /// per second.
    /// </summary>
    public double barstep = 0.033333333;

    private StartupDialog startupdialog = null;
    /// <summary>
    /// Guards the one-time work in window_Rendered so the progress thread and registration key are
    /// set up on the first render only.
    /// </summary>
    private bool localInitialized;

    /// <summary>
    /// Overlay flags mirrored in the View menu check states; persisted as the safe_area_4x3,
    /// safe_area_16x9 and center_cross settings.
    /// </summary>
    private bool TitleSafeOverlay = false;
    private bool ActionSafeOverlay = false;
    private bool CenterCrossOverlay = false;

    /// <summary>
    /// Insert-after values for SetWindowPos; OpenPDFWindow passes HWND_TOPMOST to keep the help
    /// window above others.
    /// </summary>
    public const int HWND_TOP = 0;
    public const int HWND_BOTTOM = 1;
    public const int HWND_TOPMOST = -1;
    public const int HWND_NOTOPMOST = -2;

    /// <summary>
    /// SetWindowPos flags; OpenPDFWindow combines SWP_NOSIZE and SWP_NOMOVE so only the z-order
    /// changes.
    /// </summary>
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOACTIVATE = 0x0010;

    /// <summary>
    /// Product and update identifiers; the {0}, {1} and {2} placeholders of the update URL formats
    /// are filled with the product id, registration version and update level in OnUpdateClicked.
    /// </summary>
    public const string VSE_PRODUCT = "VSE";
    public const string REGISTRATION_URL = "http://register.example/register.aspx?ProductID={0}&VersionId={1}&ToasterId={2}";
    public const string UPDATE_URL_USA = "http://support.example/updates/updates.aspx?p={0}&v={1}&s=1&l={2}";
    public const string UPDATE_URL_MULTISTANDARD = "http://support.example/updates/updates.aspx?p={0}&v={1}&s=2&l={2}";
    public const string PRODUCTID_VSE = "47";
    public const string REGISTRATION_VERSION_VSE = "67";
    public const string UPDATE_VERSION_VSE = "1";
    public const string UPDATE_LEVEL_VSE = "2";

    /// <summary>
    /// One browser window reused by OnUpdateClicked and OnBuyClicked; a new one is created only
    /// when none exists or the current one is not active, and CloseBrowser closes it on exit.
    /// </summary>
    private Window m_BrowserPopup;
    /// <summary>
    /// Index of the angle currently being exported; ProgressUpdated advances it until it reaches
    /// the last angle.
    /// </summary>
    private int m_currentangle;
    /// <summary>
    /// Angle selected when an export started, reselected by ProgressUpdated and
    /// CompilerProcess_Exited once the export ends so the user returns to where they were.
    /// </summary>
    private int m_savedangle;
    /// <summary>
    /// When true, completing the last angle's export goes on to CompileInstaller instead of
    /// finishing; cleared on cancel, failure or compiler exit.
    /// </summary>
    private bool MakeInstaller;
    /// <summary>
    /// The installer compiler process started on a background thread; its Exited event drives the
    /// end of an installer run.
    /// </summary>
    private Process CompilerProcess;
    /// <summary>
    /// Product name read from the configuration in ParseCmdArgs; passed to the holoset editor,
    /// About dialog and startup dialog and chooses the content folders and branding.
    /// </summary>
    private string m_ProdName;
    /// <summary>
    /// Working folder chosen in the Installer dialog; it must contain InstallScript.iss, and
    /// exported files are gathered under its Effect subfolder.
    /// </summary>
    private string tempdir = string.Empty;
    private string outputname = string.Empty;
    private string outputdirectory = string.Empty;
    /// <summary>
    /// Handle of the network source finder, created lazily the first time the export submenu opens
    /// and kept for later openings.
    /// </summary>
    private IntPtr _NdiFind = IntPtr.Zero;

    /// <summary>
    /// Asks the shell for a folder path into a 260-character buffer, the classic MAX_PATH size; the
    /// returned result code is not checked, so the string is whatever the buffer holds afterwards.
    /// </summary>
    public string GetCommonDocumentsFolder()
    {
      int nFolder = 0x002e;
      StringBuilder pszPath = new StringBuilder(260);

      SHGetFolderPath(IntPtr.Zero, nFolder, IntPtr.Zero, 0, pszPath);

      return pszPath.ToString();
    }

    /// <summary>
    /// Animation progress from 0 to 1; each change reaches TBarChangedCallback, which hands it to
    /// MainPreview.TBarPos. updateTimer_Tick advances it while IsAnimating is true.
    /// </summary>
    public double TBarPosition
    {
      get { return (double)GetValue(TBarPositionProperty); }
      set { SetValue(TBarPositionProperty, value); }
    }

    public static readonly DependencyProperty TBarPositionProperty = DependencyProperty.Register("TBarPosition", typeof(double), typeof(MainWindow), new PropertyMetadata(0.0, TBarChangedCallback));

    /// <summary>
    /// Transition length in seconds: barstep is 1/(Speed*30) for a 30-ticks-per-second timer, and 0
    /// means an instant cut, handled by SpeedChangedCallback and LiveSetsList_SelectionChanged.
    /// </summary>
    public double Speed
    {
      get { return (double)GetValue(SpeedProperty); }
      set { SetValue(SpeedProperty, value); }
    }

    public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register("Speed", typeof(double), typeof(MainWindow), new UIPropertyMetadata(5.0, SpeedChangedCallback));

    /// <summary>
    /// Gate for updateTimer_Tick; key presses, zoom changes, angle selection and reaching the end
    /// of the T-bar all clear it.
    /// </summary>
    public bool IsAnimating
    {
      get { return (bool)GetValue(IsAnimatingProperty); }
      set { SetValue(IsAnimatingProperty, value); }
    }

    public static readonly DependencyProperty IsAnimatingProperty = DependencyProperty.Register("IsAnimating", typeof(bool), typeof(MainWindow), new UIPropertyMetadata(false));

    /// <summary>
    /// Camera presets shown in the live set list. The constructor seeds eight placeholder items
    /// titled 0 to 7, and AngleSelected refills it from the selected angle's keyframes.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<Components.UI.LiveSetControls.LiveSetItem> PresetItems { get; private set; }


    /// <summary>
    /// Writes one value under the MODULESETTINGS group through the shared UserHandler.
    /// </summary>
    private void SetSavedString(string setting, string value)
    {
      UserHandler.GetUserHandler().SetAttribute(setting, value, MODULESETTINGS, true);
    }

    /// <summary>
    /// Reads one value from the MODULESETTINGS group; callers treat null and empty alike as
    /// missing.
    /// </summary>
    private string GetSavedString(string setting)
    {
      return UserHandler.GetUserHandler().GetAttribute(setting, MODULESETTINGS);
    }


    /// <summary>
    /// Started in BeginInit and stopped and released in OnClosing once closing is not cancelled.
    /// </summary>
    private DispatcherTimer updateTimer = new DispatcherTimer();
    /// <summary>
    /// Recent image paths, passed by reference into the layer controls so they see later changes;
    /// AddMRUimage keeps the newest first.
    /// </summary>
    public ObservableCollection<string> MRUimages = new ObservableCollection<string>();
    /// <summary>
    /// Recent project paths, newest first; paths whose folder contains a \templates\ segment are
    /// left out both when loading and when adding.
    /// </summary>
    public List<string> MRUprojects = new List<string>();
    public ObservableCollection<string> MRUflares = new ObservableCollection<string>();

    /// <summary>
    /// Folder under the application base directory from which the constructor reads extensions.xml.
    /// </summary>
    private static string m_exConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration\\");

    /// <summary>
    /// Content folders are lowercased so FileSaveProject can compare them with a lowercased full
    /// path using StartsWith; they are static and ParseCmdArgs may point them elsewhere for some
    /// products.
    /// </summary>
    private static string m_contentDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content\\").ToLower();

    private static string m_templatesDir = Path.Combine(m_contentDir, "Templates\\").ToLower();
    private static string m_flaresDir = Path.Combine(m_contentDir, "Lens Flares\\").ToLower();
    private static string m_stillsDir = Path.Combine(m_contentDir, "Stills\\").ToLower();
    private static string m_psdDir = Path.Combine(m_contentDir, "Example PSDs\\").ToLower();
    private string m_defaultProjectDir = string.Empty;
    private string m_lastPSDdir = string.Empty;
    /// <summary>
    /// Defaults to the user's Pictures folder and is replaced by the saved panodir when that folder
    /// still exists.
    /// </summary>
    private string m_lastPanoDir = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
    private string m_lastProjectDir = string.Empty;

    /// <summary>
    /// Export destination passed to ExportLiveSet for every angle of a run; reset to empty at the
    /// start of each export and installer run and filled by OnFileRender for remote or hosted
    /// targets.
    /// </summary>
    private string remoteExportLoc = string.Empty;
    /// <summary>
    /// Refresh gate: while false, layer change events do not ask the preview to redraw, which keeps
    /// the bulk UI rebuild in BeginLoad and AngleSelected from triggering a refresh per control.
    /// </summary>
    public bool updatesenabled = true;

    public string LastInstallerDir
    {
      get;
      set;
    }

    /// <summary>
    /// Path of the current project once loaded or saved; until then it is "Untitled", which fails
    /// File.Exists, so the first FileSaveProject asks for a name.
    /// </summary>
    string ProjectName = "Untitled";
    /// <summary>
    /// An .lsproj path taken from the command line; window_Loaded loads it instead of showing the
    /// startup dialog when running standalone.
    /// </summary>
    string preloadproject = string.Empty;

    string ImageExtString = string.Empty;

    /// <summary>
    /// Limits passed to the preview and layer controls; hosted mode lowers both to 2 unless the
    /// configuration enables liveset_3d, which restores 4 and 9.
    /// </summary>
    int maxVideoSources = 4;
    int maxKeyFrames = 9;


    /// <summary>
    /// The order of steps matters: ParseCmdArgs runs before the holoset editor and preview are
    /// built because they use m_ProdName, standalone and the limits it sets, and saved settings are
    /// only read after InitUserHandler has run.
    /// </summary>
    public MainWindow(string paletteName)
    {
      // Skipped in the designer so it does not create preset items it never shows.
      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        PresetItems = new ObservableCollection<Components.UI.LiveSetControls.LiveSetItem>();
        for (int i = 0; i < 8; i++)
        {
          PresetItems.Add(new Components.UI.LiveSetControls.LiveSetItem() { Title = $"{i}" });
        }
      }

      // load any extension files
      string extsnfile = m_exConfig + "extensions.xml";
      // Extensions are registered before InitializeComponent, ahead of any control that may use
      // them.
      if (File.Exists(extsnfile))
      {
        ExtensionHandler.GetExtensionHandler().ParseExtensionsXML(extsnfile);
      }

      FrameWork.Communication3.CLR.Utilities.SetLibraryIdentifier("VSE_ADV_");
      InitializeComponent();

      _liveSetsCombo.Preset.Title = LocalizedString.GetStringResource("Num1");

      Registration.InitRegistrationObject(ProductCategory.VSE);

      // Raises the priority of the UI thread this constructor runs on.
      Thread.CurrentThread.Priority = ThreadPriority.Highest;

      using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\ZennoNia\\ZennoNiaInstallInfo\\InstallInfo\\0b57ac1e\\", false))
      {
        // Only an Int32 value greater than zero turns the content developer mode on; a missing
        // key, missing value or value of another type leaves it off.
        if (key != null)
        {
          object val = key.GetValue("ContentDev");

          if (val != null)
          {
            if (val.GetType() == typeof(Int32))
            {
              int currentVal = Convert.ToInt32(val);
              contentdev = currentVal > 0;
            }
          }
        }
      }


      // Each insert recomputes the index one before Exit, so the block lands above the item that
      // sits just above Exit, in the order added. With [A, Exit] the menu becomes [Separator,
      // Save, Save As, Separator, A, Exit].
      if (this.contentdev == true)
      {
        this.FileMenu.Items.Insert(this.FileMenu.Items.IndexOf(this.FileExitItem) - 1, new System.Windows.Controls.Separator());

        MenuItem itemSave = new MenuItem();
        itemSave.Header = LocalizedString.GetStringResource("ContentSave");
        itemSave.IsCheckable = false;
        itemSave.Click += new System.Windows.RoutedEventHandler(this.OnContentFileSave);
        this.FileMenu.Items.Insert(this.FileMenu.Items.IndexOf(this.FileExitItem) - 1, itemSave);

        MenuItem itemSaveAs = new MenuItem();
        itemSaveAs.Header = LocalizedString.GetStringResource("ContentSaveAsEllipsis");
        itemSaveAs.IsCheckable = false;
        itemSaveAs.Click += new System.Windows.RoutedEventHandler(this.OnContentFileSaveAs);
        this.FileMenu.Items.Insert(this.FileMenu.Items.IndexOf(this.FileExitItem) - 1, itemSaveAs);
        this.FileMenu.Items.Insert(this.FileMenu.Items.IndexOf(this.FileExitItem) - 1, new System.Windows.Controls.Separator());
      }


      // With the default Speed of 5 this gives 1/150 of the T-bar per tick.
      barstep = 1.0 / (Speed * 30.0);

      // Sets standalone, the limits, m_ProdName, preloadproject and possibly the content folders,
      // all used by the steps that follow.
      ParseCmdArgs();

      HolosetEditor = new HolosetEditorControl(m_ProdName, paletteName);
      HolosetEditor.ParentApp = this;
      HolosetEditor.IsStandalone = standalone;
      TopLevelGrid.Children.Add(HolosetEditor);
      Grid.SetColumnSpan(HolosetEditor, 2);
      Grid.SetRowSpan(HolosetEditor, 3);

      MainPreview = new PreviewControl();
      // A failed device is only reported; construction continues with the same control.
      if (MainPreview.Error())
      {
        MessageBox.Show("Can't create OpenGL device.", "Error");
      }

      // Hidden at first; ShowHoloset just below decides which of the two editors is visible.
      MainPreview.Visibility = System.Windows.Visibility.Hidden;
      TargetGrid.Children.Insert(0, MainPreview);

      // The live set combo shows the thumbnail of the selected angle, which is angle 0 at this
      // point; SetZoomIcon changes it later.
      _liveSetsCombo.ThumbnailSource = MainPreview.AngleThumbs[SelectedAngle];
      _liveSetsCombo.ItemPasted += _liveSetsCombo_ItemPasted;
      MainPreview.ExportProgressCallback += new PreviewControl.ExportProgressEventHandler(ProgressUpdated);
      MainPreview.LoadProgressCallback += new PreviewControl.LoadProgressEventHandler(LoadProgressUpdated);

      MainPreview.PreviewZoomChanged += new EventHandler(this.MainPreview_PreviewZoomChanged);
      MainPreview.AnimatingChanged += OnAnimatingChanged;

      // Hosted products without holoset support start on the preview, all others on the holoset
      // editor.
      ShowHoloset(supportsHolosets);
      NewProjectMenuItem.Visibility = supportsHolosets ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

      // The window procedure hooks can only be added once the window has a native handle, so they
      // are attached when SourceInitialized fires.
      this.SourceInitialized += new EventHandler(this.InitializeWindowSource);
      MainPreview.maxKeyframes(maxKeyFrames);
      MainPreview.maxSources(maxVideoSources);

      // Must run before any GetSavedString call below, since those read from the store it opens.
      UserHandler.GetUserHandler().InitUserHandler(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\TCXD\");

      if (standalone == true)
      {
        if (!string.IsNullOrEmpty(m_lastProjectDir))
        {
          m_defaultProjectDir = m_lastProjectDir;
        }

        this.Minimize_Button.Visibility = System.Windows.Visibility.Visible;
      }

      else
      {
        // Hosted mode scans drives other than C: for a top-level Media folder; the first match
        // gets a "VSE Projects" folder, created when missing, as the default project folder.
        // Errors on any drive are swallowed and the scan moves on.
        foreach (NTDriveInfo driveinfo in new DriveList(true).Drives)
        {
          try
          {
            if (!driveinfo.RootDirectory.FullName.ToLower().Contains("c:"))
            {
              if (Directory.Exists(Path.Combine(driveinfo.RootDirectory.FullName, "Media")) == true)
              {
                string defaultprojectdir = Path.Combine(driveinfo.RootDirectory.FullName, "VSE Projects");
                if (!Directory.Exists(defaultprojectdir))
                {
                  Directory.CreateDirectory(defaultprojectdir);
                }
                m_defaultProjectDir = defaultprojectdir;
                break;
              }
            }
          }
          catch { }
        }

        string entryFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        // A demo.flag file next to the entry assembly is removed in hosted mode; failure to delete
        // is ignored.
        if (File.Exists(entryFolder + "\\demo.flag"))
        {
          try
          {
            File.Delete(entryFolder + "\\demo.flag");
          }
          catch {}
        }
      }


      bool gotFlag = false;
      // TryParse fails for a missing or non-boolean setting, leaving the overlay at its default of
      // false.
      if (bool.TryParse(GetSavedString("safe_area_16x9"), out gotFlag))
      {
        ActionSafeOverlay = gotFlag;
      }

      gotFlag = false;
      if (bool.TryParse(GetSavedString("safe_area_4x3"), out gotFlag))
      {
        TitleSafeOverlay = gotFlag;
      }

      gotFlag = false;
      if (bool.TryParse(GetSavedString("center_cross"), out gotFlag))
      {
        CenterCrossOverlay = gotFlag;
      }

      this.ActionSafeMenu.IsChecked = ActionSafeOverlay;
      this.TitleSafeMenu.IsChecked = TitleSafeOverlay;
      this.CenterCrossMenu.IsChecked = CenterCrossOverlay;
      // The preview overlays are set later, at the end of BeginLoad, when a project is loaded.
      HolosetEditor.SetOverlays(ActionSafeOverlay, TitleSafeOverlay, CenterCrossOverlay);



      string savedPsdDir = this.GetSavedString("psddir");
      // A saved folder that no longer exists falls back to the bundled example PSD folder.
      if (!string.IsNullOrEmpty(savedPsdDir) && Directory.Exists(savedPsdDir))
      {
        m_lastPSDdir = savedPsdDir;
      }

      else
      {
        m_lastPSDdir = m_psdDir;
      }

      string savedPanoDir = this.GetSavedString("panodir");
      if (!string.IsNullOrEmpty(savedPanoDir) && Directory.Exists(savedPanoDir))
      {
        m_lastPanoDir = savedPanoDir;
      }


      string savedProjectDir = this.GetSavedString("projectdir");
      // Saved folder if it still exists; otherwise standalone starts with no folder, and hosted
      // mode uses the default found by the drive scan above.
      if (!string.IsNullOrEmpty(savedProjectDir) && Directory.Exists(savedProjectDir))
      {
        m_lastProjectDir = savedProjectDir;
      }

      else if (this.standalone == true)
      {
        m_lastProjectDir = string.Empty;
      }

      else
      {
        this.m_lastProjectDir = this.m_defaultProjectDir;
      }

      MainPreview.FlaresDirectory = m_flaresDir;


      string savedInstallerDir = GetSavedString("installerdir");
      // LastInstallerDir is empty unless the saved folder still exists.
      if (!string.IsNullOrEmpty(savedInstallerDir) && Directory.Exists(savedInstallerDir))
      {
        LastInstallerDir = savedInstallerDir;
      }

      else
      {
        LastInstallerDir = string.Empty;
      }


      // Reads RecentProject0, RecentProject1 and so on until the first missing or empty key.
      // Entries whose file is gone are skipped without ending the loop; for example with keys 0
      // and 1 set, file 1 deleted and key 2 empty, only entry 0 is kept.
      int inum = 0;
      bool ok = true;

      while (ok)
      {
        string recentProject = GetSavedString("RecentProject" + inum.ToString());
        if (recentProject == null || recentProject == string.Empty)
        {
          ok = false;
        }

        else
        {
          if (File.Exists(recentProject))
          {
            // Rejoining the directory and file name gives the same string form AddMRUproject
            // stores, so the duplicate check below compares like with like.
            recentProject = Path.GetDirectoryName(recentProject) + "\\" + Path.GetFileName(recentProject);
            if (!this.MRUprojects.Contains(recentProject) && !Path.GetDirectoryName(recentProject).ToLower().Contains("\\templates\\"))
            {
              MRUprojects.Add(recentProject);
            }
          }
        }

        inum++;
      }



      inum = 0;
      ok = true;

      while (ok == true)
      {
        // Same walk as for projects, for RecentImage keys, without the templates exclusion.
        string recentImage = GetSavedString("RecentImage" + inum.ToString());
        if (recentImage == null || recentImage == string.Empty)
        {
          ok = false;
        }

        else
        {
          if (File.Exists(recentImage))
          {
            recentImage = Path.GetDirectoryName(recentImage) + "\\" + Path.GetFileName(recentImage);
            if (this.MRUimages.Contains(recentImage) == false)
            {
              MRUimages.Add(recentImage);
            }
          }
        }

        inum++;
      }



      inum = 0;
      ok = true;

      while (ok == true)
      {
        // Same walk again for RecentFlare keys.
        string recentFlare = this.GetSavedString("RecentFlare" + inum.ToString());
        if (recentFlare == null || recentFlare == string.Empty)
        {
          ok = false;
        }

        else
        {
          if (File.Exists(recentFlare))
          {
            recentFlare = Path.GetDirectoryName(recentFlare) + "\\" + Path.GetFileName(recentFlare);
            if (this.MRUflares.Contains(recentFlare) == false)
            {
              this.MRUflares.Add(recentFlare);
            }
          }
        }

        inum++;
      }
    }

    /// <summary>
    /// Copies a pasted preset's scale and offset into the camera keyframe at the pasted index of
    /// the selected angle, only when that index exists and the keyframe is exactly a PositionKey;
    /// UseDefaultZoom is cleared so the stored zoom is used from then on.
    /// </summary>
    private void _liveSetsCombo_ItemPasted(object sender, LiveSetPresetItemEventArgs e)
    {
      if ((e.Item == null) && (MainPreview != null)) { return; }
      if ((MainPreview.Angle(SelectedAngle) == null) || (MainPreview.Angle(SelectedAngle).CameraKeyframes == null)) { return; }
      if (MainPreview.Angle(SelectedAngle).CameraKeyframes.Count > e.Index && MainPreview.Angle(SelectedAngle).CameraKeyframes[e.Index].GetType() == typeof(PositionKey))
      {
        (MainPreview.Angle(SelectedAngle).CameraKeyframes[e.Index] as PositionKey).ZoomLevel = e.Item.Scale;
        (MainPreview.Angle(SelectedAngle).CameraKeyframes[e.Index] as PositionKey).ZoomX = e.Item.Offset.X;
        (MainPreview.Angle(SelectedAngle).CameraKeyframes[e.Index] as PositionKey).ZoomY = e.Item.Offset.Y;
        (MainPreview.Angle(SelectedAngle).CameraKeyframes[e.Index] as PositionKey).UseDefaultZoom = false;
      }
    }

    /// <summary>
    /// Makes the chosen preset current and moves the camera to it. The T-bar restarts at 0; with a
    /// positive Speed the preview animates and updateTimer_Tick advances the T-bar, otherwise the
    /// preview cuts straight to the preset.
    /// </summary>
    private void LiveSetsList_SelectionChanged(object sender, EventArgs e)
    {
      var liveSetCombo = sender as Onyx_LiveSetCombo;
      if ((liveSetCombo == null) || (liveSetCombo.LiveSetsList == null)) { return; }

      // Later zoom changes made in SetZoomPreset are written into this preset's keyframe.
      SelectedPreset = liveSetCombo.LiveSetsList.SelectedIndex;

      liveSetCombo.Preset.Scale = liveSetCombo.LiveSetsList.SelectedItem.Scale;
      liveSetCombo.Preset.Offset = liveSetCombo.LiveSetsList.SelectedItem.Offset;

      IsAnimating = false;
      TBarPosition = 0.0f;

      if (Speed > 0.0f)
      {
        barstep = 1.0 / (Speed * 30.0);
        MainPreview.AnimateTo(liveSetCombo.LiveSetsList.SelectedItem.Offset.X, liveSetCombo.LiveSetsList.SelectedItem.Offset.Y, liveSetCombo.LiveSetsList.SelectedItem.Scale);
        IsAnimating = true;
      }

      else
      {
        MainPreview.StopAnimate();
        MainPreview.CutToZoom((float)liveSetCombo.Preset.Scale, (float)liveSetCombo.Preset.Offset.X, (float)liveSetCombo.Preset.Offset.Y);
      }
    }




    /// <summary>
    /// The preview raises this event; the handler is queued on the dispatcher, so it runs on the UI
    /// thread and after the event returns, and then saves the new zoom into the active preset.
    /// </summary>
    private void MainPreview_PreviewZoomChanged(object sender, EventArgs e)
    {
      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
      {
        IsAnimating = false;
        SetZoomPreset(this, EventArgs.Empty);
      }));
    }


    /// <summary>
    /// Overridden to set up the animation timer as part of initialisation; its ticks do nothing
    /// until IsAnimating is set.
    /// </summary>
    public override void BeginInit()
    {
      // TimeSpan counts in 100 ns ticks, so 333333 ticks is a 1/30 s tick interval, the 30 ticks
      // a second that barstep, 1/(Speed*30), is derived for.
      updateTimer.Interval = new TimeSpan(333333);
      updateTimer.Tick += new EventHandler(updateTimer_Tick);
      updateTimer.Start();

      base.BeginInit();
    }

    /// <summary>
    /// The exit message goes out before base handling, so the progress thread is told to stop even
    /// when the close is later cancelled; the timer is stopped only when closing goes ahead.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      this.EndProgressThread();
      base.OnClosing(e);

      if((!e.Cancel) && (updateTimer != null))
      {
        this.updateTimer.Stop();
        this.updateTimer = null;
      }
    }




    /// <summary>
    /// Reads the command line to choose between standalone and hosted mode and to load a
    /// configuration XML, then applies product limits and branding from it. Arguments after the
    /// first are rejoined with spaces, so an unquoted path split into ["My", "Set.lsproj"] becomes
    /// "My Set.lsproj".
    /// </summary>
    private void ParseCmdArgs()
    {
      string[] cmdlineargs = Environment.GetCommandLineArgs();

      XElement TheXElement = null;
      bool parsed = false;

      if (cmdlineargs.Count() > 1)
      {
        string argument = cmdlineargs[1];

        if (cmdlineargs.Count() > 2)
        {
          for (int i = 2; i < cmdlineargs.Count(); i++)
          {
            argument = argument + " " + cmdlineargs[i];
          }
        }

        // A file whose extension contains "lsproj" is remembered for window_Loaded to open;
        // anything else is tried as XML.
        if (File.Exists(argument) && Path.GetExtension(argument).ToLower().Contains("lsproj"))
        {
          preloadproject = argument;
          parsed = false;
          standalone = true;
        }

        else
        {
          try
          {
            // Only the first space-separated token is used as the XML location; a load error
            // leaves parsed false and falls through to the embedded script.
            TheXElement = XElement.Load(argument.Split(' ')[0]);
            parsed = true;
            standalone = false;
          }
          catch
          {
            TheXElement = null;
          }
        }
      }


      // Also reached for a preloaded .lsproj, so standalone is decided again here: it becomes
      // false whenever the host configuration folder exists.
      if (!parsed)
      {
        this.standalone = true;
        if (Directory.Exists(FrameWork.Versions.Base.CLR.ProductPaths.GetConfigurationPath(FrameWork.Versions.Base.CLR.ProductCategory.TriCaster, true)) == true)
        {
          this.standalone = false;
        }


        string config = string.Empty;
        string nt_InstallDir = Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(this.GetType()).Location);

        using (Stream rsrcStream = System.Reflection.Assembly.GetAssembly(this.GetType()).GetManifestResourceStream(RESOURCELOCATION + ".main_script_debug.xml"))
        {
          using (StreamReader rsrcReader = new StreamReader(rsrcStream))
          {
            config = rsrcReader.ReadToEnd();
          }
        }

        // The embedded script refers to the install folder through the %TCHD% placeholder,
        // replaced here with this assembly's folder before parsing.
        config = config.Replace("%TCHD%", nt_InstallDir);
        TheXElement = XElement.Parse(config);
      }



      if (TheXElement != null)
      {
        // Hosted mode starts from the lowest limits and no holosets; the version element can then
        // enable the larger limits and holosets separately.
        if (this.standalone == false)
        {
          this.maxVideoSources = 2;
          this.maxKeyFrames = 2;
          supportsHolosets = false;

          var versionCheck = TheXElement.Descendants("version");
          if (versionCheck.Count() > 0)
          {
            // Only an attribute enabled with the exact text "true" on the first liveset_3d element
            // counts; any other value keeps 2 sources and 2 keyframes.
            if (versionCheck.Descendants("liveset_3d").Count() > 0 && versionCheck.Descendants("liveset_3d").First().HasAttributes && (string)versionCheck.Descendants("liveset_3d").First().Attribute("enabled") == "true")
            {
              this.maxVideoSources = 4;
              this.maxKeyFrames = 9;
            }
            if (versionCheck.Descendants("holoset").Count() > 0 && versionCheck.Descendants("holoset").First().HasAttributes && (string)versionCheck.Descendants("holoset").First().Attribute("enabled") == "true")
            {
              supportsHolosets = true;
            }
          }

          XElement productElement = TheXElement;
          // The configuration may be wrapped in a products root; then the first product child
          // holds the version data.
          if (string.Compare(TheXElement.Name.LocalName, "products") == 0)
          {
            productElement = TheXElement.Element("product");
          }


          // The product name is read from product/version/product@name; every step is null-checked
          // so a partial configuration leaves m_ProdName unset.
          if (productElement != null && productElement.Element("version") != null && productElement.Element("version").Element("product") != null && productElement.Element("version").Element("product").Attribute("name") != null)
          {
            m_ProdName = productElement.Element("version").Element("product").Attribute("name").Value;
            if (!string.IsNullOrEmpty(m_ProdName))
            {
              // For these two product names the content folders move under the common application
              // data folder and the other logo and About title are shown; the comparison ignores
              // case.
              if (m_ProdName.ToLower() == "vectar" || m_ProdName.ToLower() == "verdi")
              {
                m_contentDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Selroto\ASC Samples");
                m_templatesDir = Path.Combine(m_contentDir, "Templates\\").ToLower();
                m_flaresDir = Path.Combine(m_contentDir, "Lens Flares\\").ToLower();
                m_stillsDir = Path.Combine(m_contentDir, "Stills\\").ToLower();
                m_psdDir = Path.Combine(m_contentDir, "Example PSDs\\").ToLower();
                this.ZennoNia_Logo.Visibility = System.Windows.Visibility.Collapsed;
                this.AboutMenu.Header = LocalizedString.GetStringResource("AboutSelrotoVirtualSetEditor");
                this.VizLogo.Visibility = System.Windows.Visibility.Visible;
              }

              else
              {
                this.ZennoNia_Logo.Visibility = System.Windows.Visibility.Visible;
                this.AboutMenu.Header = LocalizedString.GetStringResource("AboutZennoNiaVirtualSetEditor");
                this.VizLogo.Visibility = System.Windows.Visibility.Collapsed;
              }
            }
          }


        }

        // Standalone always allows holosets, whatever the configuration says.
        if (this.standalone == true)
        {
          supportsHolosets = true;
        }

        // we use the ConfigParser class to parse the source.
        ConfigParser parser = new ConfigParser("VSE2");
        // The parser reads the whole configuration element, in hosted and standalone mode alike.
        parser.Parse(TheXElement);


        // The flares shortcut always points at the Content\Lens Flares folder next to the entry
        // assembly, independent of m_flaresDir.
        string lensflaresdir = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "Content\\Lens Flares");
        DirectoryProperties.SetProperties(Components.UI.Config.DirectoryProperties.ShortcutType.VSE_FLARES, lensflaresdir, "");
      }
    }




    /// <summary>
    /// Moves or inserts the path at the front and trims from the end. With six entries [a..f],
    /// adding d gives [d, a, b, c, e, f]; adding a new g then makes seven, so f is dropped.
    /// </summary>
    public void AddMRUimage(string newfile)
    {
      MainPreview.RequestRefresh();

      if (MRUimages.Contains(newfile))
      {
        MRUimages.Remove(newfile);
      }

      MRUimages.Insert(0, newfile);

      while (MRUimages.Count > MAXMRUimages)
      {
        MRUimages.Remove(MRUimages.Last());
      }
    }


    /// <summary>
    /// Same move-to-front and trim as AddMRUimage, for flare files, capped at MAXMRUflares.
    /// </summary>
    public void AddMRUflare(string newfile)
    {
      MainPreview.RequestRefresh();
      if (MRUflares.Contains(newfile))
      {
        MRUflares.Remove(newfile);
      }

      MRUflares.Insert(0, newfile);

      while (MRUflares.Count > MAXMRUflares)
      {
        MRUflares.Remove(MRUflares.Last());
      }
    }




    /// <summary>
    /// Returns the live list itself, not a copy, so a caller's changes affect what is saved on
    /// exit.
    /// </summary>
    public List<string> GetRecentProjects()
    {
      return this.MRUprojects;
    }




    /// <summary>
    /// A project already in the list is removed first; a template path is then not reinserted, so
    /// opening a template drops it from the recent list. Trimming keeps at most MAXMRUprojects
    /// entries.
    /// </summary>
    public void AddMRUproject(string project)
    {
      if (this.MRUprojects.Contains(project))
      {
        this.MRUprojects.Remove(project);
      }

      if (!Path.GetDirectoryName(project).ToLower().Contains("\\templates\\"))
      {
        this.MRUprojects.Insert(0, project);
      }

      
      while (this.MRUprojects.Count > MAXMRUprojects)
      {
        this.MRUprojects.Remove(this.MRUprojects.Last());
      }
    }





    /// <summary>
    /// Builds the progress dialog on a dedicated STA thread with its own dispatcher loop, so it
    /// keeps painting while the UI thread is busy. Called once from window_Rendered; the loop ends
    /// when the dialog closes and its Closed handler shuts the dispatcher down.
    /// </summary>
    private void MakeProgressThread()
    {
      this.progressThread = new Thread(() =>
      {
        ProgressDialog pd = new ProgressDialog();
        pd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        pd.ShowActivated = false;
        pd.Closed += (object sender2, EventArgs e2) =>
        {
          pd.Dispatcher.InvokeShutdown();
        };

        // The process name is the app domain name without its extension, for example "VSE.exe"
        // gives "VSE"; the first process by that name that has a main window becomes the dialog's
        // owner.
        string ddarg = AppDomain.CurrentDomain.FriendlyName;
        string exename = ddarg.Substring(0, ddarg.LastIndexOf('.'));
        Process[] processes = Process.GetProcessesByName(exename);
        Process myProcess = null;
        foreach (Process pp in processes)
        {
          if (pp != null)
          {
            if (pp.MainWindowHandle != IntPtr.Zero)
            {
              myProcess = pp;
              break;
            }
          }
        }

        if (myProcess != null)
        {
          WindowInteropHelper wih = new WindowInteropHelper(pd);
          wih.Owner = myProcess.MainWindowHandle;
        }


        // Showing and then hiding the dialog creates its native window, which is needed before the
        // style can be read and changed below.
        pd.Show();
        pd.Hide();

        HwndSource HwndSource = PresentationSource.FromVisual(pd) as HwndSource;
        // GetWindowLong returns an int; the value is widened, WS_CHILD is added and it is cast
        // back when written.
        long old = GetWindowLong(HwndSource.Handle, GWL_STYLE);
        old |= WS_CHILD;
        SetWindowLong(HwndSource.Handle, MainWindow.GWL_STYLE, (int)old);

        // Blocks this thread, processing the dialog's messages until its dispatcher is shut down.
        Dispatcher.Run();
      });

      this.progressThread.SetApartmentState(ApartmentState.STA);
      this.progressThread.Priority = ThreadPriority.AboveNormal;
      this.progressThread.Start();
    }

    /// <summary>
    /// Sends only the exit attribute; called from OnClosing.
    /// </summary>
    private void EndProgressThread()
    {
      var xEl = new XElement("refresh", new XAttribute("exit", true));
      FrameWork.Communication3.CLR.Xml xml = new FrameWork.Communication3.CLR.Xml(xEl.ToString());

      xml.Send(XML_OUT_ADDR);
    }

    /// <summary>
    /// Blocks input to this window (wait cursor, no hit testing, no focus) and tells the dialog to
    /// show with its value reset to 0. Every call must be paired with CloseProgressThread, which
    /// alone restores input.
    /// </summary>
    private void OpenProgress(string title, string message, bool hasprogress, bool hascancel)
    {
      Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
      this.IsHitTestVisible = false;
      this.Focusable = false;

      var xEl = new XElement("refresh",
          new XAttribute("title", title),
          new XAttribute("message", message),
          new XAttribute("hasprogress", hasprogress),
          new XAttribute("hascancel", hascancel),
          new XAttribute("value", 0),
          new XAttribute("show", true));

      FrameWork.Communication3.CLR.Xml xml = new FrameWork.Communication3.CLR.Xml(xEl.ToString());
      xml.Send(XML_OUT_ADDR);

      progressIsShowing = true;
    }

    /// <summary>
    /// Partial update: a refresh message carrying only the message text.
    /// </summary>
    private void SetProgressMessage(string message)
    {
      var xEl = new XElement("refresh", new XAttribute("message", message));
      FrameWork.Communication3.CLR.Xml xml = new FrameWork.Communication3.CLR.Xml(xEl.ToString());

      xml.Send(XML_OUT_ADDR);
    }

    /// <summary>
    /// Partial update: a refresh message carrying only the progress value.
    /// </summary>
    private void SetProgressValue(double val)
    {
      var xEl = new XElement("refresh", new XAttribute("value", val));
      FrameWork.Communication3.CLR.Xml xml = new FrameWork.Communication3.CLR.Xml(xEl.ToString());

      xml.Send(XML_OUT_ADDR);
    }

    /// <summary>
    /// Hides the dialog and undoes everything OpenProgress did to this window, then gives it focus
    /// back.
    /// </summary>
    private void CloseProgressThread()
    {
      var xEl = new XElement("refresh", new XAttribute("show", false));
      FrameWork.Communication3.CLR.Xml xml = new FrameWork.Communication3.CLR.Xml(xEl.ToString());

      xml.Send(XML_OUT_ADDR);

      this.progressIsShowing = false;

      Mouse.OverrideCursor = null;
      this.IsHitTestVisible = true;
      this.Focusable = true;
      this.Focus();
    }

    /// <summary>
    /// Lets FileLoad run BeginLoad asynchronously through the delegate's BeginInvoke.
    /// </summary>
    private delegate void BeginLoadDelegate();
    /// <summary>
    /// Runs off the UI thread. It hides the animation controls and angles bin, loads the file named
    /// by filetoload, and on success rebuilds the angle thumbs, layer controls and flares
    /// synchronously on the dispatcher; EndLoad is queued in every case, even when the load fails.
    /// </summary>
    private void BeginLoad()
    {
      Framework.UI.NetUtilities.BeginInvokeIfNecessary(() =>
      {
        this.Animation_Controls_grid.Visibility = System.Windows.Visibility.Hidden;
        Grid.SetRowSpan(this.LiveSet_Grid, 2);
        this.Angles_Bin.Visibility = System.Windows.Visibility.Collapsed;
      });


      // Progress and failure of the load itself are reported through LoadProgressUpdated.
      if (MainPreview.LoadProject(filetoload) == true)
      {
        string projdir = Path.GetDirectoryName(this.filetoload);

        this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
        {
          this.Animation_Controls_grid.Visibility = System.Windows.Visibility.Visible;

          // Determine whether to reveal or hide the Angles Bin.
          if (MainPreview.NumAngles() == 1)
          {
            Grid.SetRowSpan(this.LiveSet_Grid, 2);
            this.Angles_Bin.Visibility = System.Windows.Visibility.Collapsed;
          }

          else
          {
            Grid.SetRowSpan(this.LiveSet_Grid, 1);
            this.Angles_Bin.Visibility = System.Windows.Visibility.Visible;
          }


          SetProjectName(this.filetoload);

          // Old layer controls are unhooked before the panel is cleared, and refreshes stay off
          // until the new controls are in place.
          updatesenabled = false;
          RemoveUILayers(LayerStack);
          LayerStack.Children.Clear();

          RemoveAnglesBinThumbs();

          for (int i = 0; i < MainPreview.NumAngles(); i++)
          {
            // Each thumb shows the alias, falling back to the display name and then to "Untitled";
            // its Tag carries the angle index that AngleSelected and AngleRenamed read back.
            string angleDisplayName = MainPreview.Angle(i).DisplayName;
            string myAlias = MainPreview.Angle(i).Alias;

            if (angleDisplayName == string.Empty)
            {
              angleDisplayName = "Untitled";
            }

            if (myAlias == string.Empty)
            {
              myAlias = angleDisplayName;
            }

            MainPreview.UpdateAngleThumb(i, false);

            SetProgressValue(0);
            SetProgressMessage("Preparing Angle: " + myAlias + " ...");

            AngleThumb thumb = new AngleThumb();
            thumb.Title = myAlias;
            thumb.Margin = new Thickness(5, 0, 0, 5);
            thumb.Thumbnail.Source = MainPreview.AngleThumbs[i];
            thumb.Tag = i;
            thumb.Selected = false;

            thumb.MouseLeftButtonDown += AngleSelected;
            thumb.Renamed += AngleRenamed;

            AnglesBin_stack.Children.Add(thumb);
          }

          SetProgressValue(0);
          SetProgressMessage("Preparing User Interface ...");
          SetUILayers(MainPreview.ProjectLayers(), LayerStack, 0);
          SetFlaresUI(MainPreview.CurrentAngle());
          SetUIVisibility(LayerStack, 0);

          updatesenabled = true;

          // The last angle marked DefaultAngle wins, for example with flags on angles 1 and 3
          // angle 3 is selected; with no flag angle 0 is used.
          if (AnglesBin_stack.Children.Count > 0)
          {
            int defaultangle = 0;
            for (int i = 0; i < MainPreview.NumAngles(); i++)
            {
              if (MainPreview.Angle(i).DefaultAngle == true)
              {
                defaultangle = i;
              }
            }

            // Progress is still showing here, so AngleSelected reuses it instead of opening its
            // own.
            AngleSelected(AnglesBin_stack.Children[defaultangle], new RoutedEventArgs());
          }

          SetProgressMessage("Load Complete ...");

          MainPreview.UpdateZoomThumb();

          MainPreview.SetOverlays(ActionSafeOverlay, TitleSafeOverlay, CenterCrossOverlay);

          MainPreview.RequestRefresh();
        }));
      }

      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EndLoadDelegate(this.EndLoad), true);
    }

    private delegate void EndLoadDelegate(bool arg);
    /// <summary>
    /// Runs after every load attempt: clears the dirty flag, rewinds the T-bar, closes the progress
    /// dialog and, outside developer mode, warns an unregistered user that export is disabled. The
    /// loaded argument is not examined.
    /// </summary>
    private void EndLoad(bool loaded)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
      {
        ProjectChanged = false;
        TBarPosition = 0.00;

        MainPreview.RefreshZoom();

        this.CloseProgressThread();

        if (Registration.GetRegistrationObject().IsDeveloperMode() == false && Registration.GetRegistrationObject().IsRegistered() == false)
        {
          OKDialog oKDialog1 = new OKDialog();
          oKDialog1.Dialog_Title.Content = (object)LocalizedString.GetStringResource("VseNotRegistered");
          oKDialog1.Dialog_Message.Text = (string)LocalizedString.GetStringResource("UntilRegisteredCommaExportWillBeDisabledPeriod");
          oKDialog1.Owner = (Window)this;
          ((Window)oKDialog1).ShowDialog();
        }

        Focus();

        Mouse.OverrideCursor = null;
      }));
    }

    /// <summary>
    /// Stores a thumb's new title as the alias of the angle whose index is in its Tag, and marks
    /// the project changed.
    /// </summary>
    private void AngleRenamed(object sender, EventArgs e)
    {
      AngleThumb angle = sender as AngleThumb;
      if (angle == null) return;

      if (angle.Tag != null)
      {
        int newAngle = (int)angle.Tag;
        string newname = angle.Title;
        MainPreview.Angle(newAngle).Alias = newname;

        ProjectChanged = true;
      }
    }

    /// <summary>
    /// Points the live set combo at the given angle's thumbnail; nothing happens without a preview
    /// or with no angles loaded.
    /// </summary>
    private void SetZoomIcon(int angle)
    {
      if ((MainPreview == null) || (MainPreview.NumAngles() < 1)) { return; }

      _liveSetsCombo.ThumbnailSource = MainPreview.AngleThumbs[angle];

      // need to reload the thumbnails
      MainPreview.UpdateAngleThumb(angle, false);
    }

    
    /// <summary>
    /// Closes the About popup when the About box reports it is closed.
    /// </summary>
    private void AboutBox_Closed(object sender, RoutedEventArgs e)
    {
      this.About_Popup.IsOpen = false;
    }

    /// <summary>
    /// A new About dialog is made when none exists or the current one is not active; an active one
    /// is just shown again.
    /// </summary>
    public void OnAboutBoxOpen(object sender, RoutedEventArgs e)
    {
      if (m_AboutPopup == null || !m_AboutPopup.IsActive)
      {
        this.m_AboutPopup = new About_Dialog(m_ProdName);
        this.m_AboutPopup.Width = 800d;
        this.m_AboutPopup.Height = 1000d;
      }

      this.m_AboutPopup.Show();
    }




    /// <summary>
    /// Returns true when the caller may go on. After any running export has ended it asks about
    /// unsaved changes: Save returns the save result, Don't Save returns true, and a dialog that
    /// does not return true returns false.
    /// </summary>
    private bool CheckForSave()
    {
      // Waits until the export flag clears before asking about saving, so a save does not overlap
      // a running export.
      if (this.exportinprogress == true)
      {
        this.OpenProgress("Waiting for background processes", "Please Wait...", false, false);

        while (this.exportinprogress == true)
        {
          Thread.Sleep(250);
          // The export's completion callbacks are queued to this dispatcher, and they clear the
          // flag, so they are let run.
          this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        this.CloseProgressThread();
      }


      // An unchanged project never shows the dialog and always returns true.
      if (this.ProjectChanged == true)
      {
        SaveCheckDialog savecheck = new SaveCheckDialog();
        savecheck.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        bool? res = savecheck.ShowDialog();
        if (res == true)
        {
          if (savecheck.DoSave == true)
          {
            return this.FileSaveProject(false);
          }
        }

        else
        {
          return false;
        }
      }

      return true;
    }



    /// <summary>
    /// Standalone shows the Win32 open dialog for .lsproj and loads the first chosen file in its
    /// callback; hosted mode uses the host file browser, which also offers .psd, and loads the
    /// first non-null result.
    /// </summary>
    private void OnFileOpen(object sender, RoutedEventArgs e)
    {
      if (this.CheckForSave() == false) { return; }



      if (standalone)
      {
        string filter = "VSE Projects|*.lsproj";

        Action<List<string>> selectedLsprojFile = delegate(List<string> files)
        {
          if (files.Count > 0)
          {
            FileLoad(files.First());
          }
        };

        Win32OpenFileDialogUtil.ShowOpenFileDialog("Open", null, filter, false, selectedLsprojFile, null, Window.GetWindow(this));
      }

      else
      {
        List<string> exts = new List<string>();
        exts.Add(".lsproj");
        exts.Add(".psd");
        // Added to the browser's hidden extension list before the browser starts.
        FileBrowser.ListOfHiddenExtensions.Add(".lsproj");
        List<String> files = FileBrowserHelper.XDFileBrowserController.StartFileBrowser(this, System.Windows.Controls.SelectionMode.Single, DirectoryProperties.ShortcutType.LIVESETS, DirectoryProperties.ShortcutType.LIVESETS, exts);
        if (files != null && files.Count > 0)
        {
          if (files[0] != null)
          {
            FileLoad(files[0]);
          }
        }
      }
    }




    /// <summary>
    /// Drops the loaded LiveSet from the preview and starts a new project in the holoset editor,
    /// after the usual save check.
    /// </summary>
    public void OnFileNewClick(object sender, RoutedEventArgs e)
    {
      if (this.CheckForSave() == false) { return; }

      MainPreview.FreeProject();

      ShowHoloset(true);
      HolosetEditor.CreateNewProject();
    }

    /// <summary>
    /// Reopens the startup dialog after the save check, where the user picks a project, template or
    /// image.
    /// </summary>
    public void OnOpenClick(object sender, RoutedEventArgs e)
    {
      if (this.CheckForSave() == false) { return; }

      ShowStartupDialog(false);
    }



    /// <summary>
    /// Makes a thumb the selected angle: clears the other thumbs, rebuilds PresetItems from the
    /// angle's keyframes, selects preset 0 and switches the preview, flares and layer visibility. A
    /// thumb that is already selected returns at once.
    /// </summary>
    private void AngleSelected(object sender, RoutedEventArgs e)
    {
      IsAnimating = false;

      AngleThumb angle = sender as AngleThumb;
      if (angle.Selected == true) { return; }

      if (angle != null)
      {
        foreach (AngleThumb ang in AnglesBin_stack.Children)
        {
          if (ang != angle)
          {
            ang.Selected = false;
          }
        }

        if (angle.Tag != null)
        {
          Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
          updatesenabled = false;

          this.SelectedAngle = (int)angle.Tag;
          angle.Selected = true;

          bool openedProgress = false;

          // Progress is opened only when none is showing, and closed at the end only when opened
          // here.
          if (!this.progressIsShowing)
          {
            openedProgress = true;
            this.OpenProgress("Changing angle", MainPreview.Angle(SelectedAngle).Alias, true, false);
          }

          PresetItems.Clear();
          // Each non-null keyframe gives one item, with its default zoom when UseDefaultZoom is
          // set and its stored zoom otherwise. Items are added while fewer than maxKeyFrames exist
          // and the loop stops at 8: with maxKeyFrames 2 and five keys the list has 2 items, with
          // 9 and ten keys it stops at 8.
          foreach (PositionKey key in MainPreview.Angle(SelectedAngle).CameraKeyframes)
          {
            if (key != null)
            {
              var liveSetItem = new LiveSetItem { Title = (PresetItems.Count + 1).ToString() };
              if (key.UseDefaultZoom) 
              {
                liveSetItem.Offset = new Point(key.DefaultZoomX, key.DefaultZoomY);
                liveSetItem.Scale = key.DefaultZoomLevel;
              }
              else
              {
                liveSetItem.Offset = new Point(key.ZoomX, key.ZoomY);
                liveSetItem.Scale  = key.ZoomLevel;
              }
              if (PresetItems.Count < this.maxKeyFrames) 
              {
                PresetItems.Add(liveSetItem);
              }

              if (PresetItems.Count >= 8)
              {
                break;
              }
            }
          }


          // Whatever preset was chosen before, a newly selected angle always starts at preset 0.
          _liveSetsCombo.Preset.Title = LocalizedString.GetStringResource("Num1");
          this.SelectedPreset = 0;
          _liveSetsCombo.LiveSetsList.SelectedIndex = 0;

          var kf = this.MainPreview.Angle(SelectedAngle).CameraKeyframes[this.SelectedPreset] as PositionKey;
          if (kf != null)
          {
            if (kf.UseDefaultZoom)
            {
              _liveSetsCombo.Preset.Offset = new Point(kf.DefaultZoomX, kf.DefaultZoomY);
              _liveSetsCombo.Preset.Scale = kf.DefaultZoomLevel;
            }
            else
            {
              _liveSetsCombo.Preset.Offset = new Point(kf.ZoomX, kf.ZoomY);
              _liveSetsCombo.Preset.Scale = kf.ZoomLevel;
            }
          }

          // The preview switches angle only after the preset list and combo preset are set.
          MainPreview.SelectAngle((int)angle.Tag);
          SetFlaresUI(MainPreview.CurrentAngle());
          SetUIVisibility(this.LayerStack, this.SelectedAngle);
          SetZoomIcon(this.SelectedAngle);


          updatesenabled = true;
          MainPreview.RequestRefresh();
          if (openedProgress)
          {
            this.CloseProgressThread();
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds FlareStack from the angle's lens flares; a null angle leaves the stack empty.
    /// Unnamed flares are numbered among themselves and the names are written into the model:
    /// [Glow, "", ""] becomes Glow, Flare (1), Flare (2).
    /// </summary>
    private void SetFlaresUI(VSEAngle angle)
    {
      this.FlareStack.Children.Clear();

      if (angle == null) { return; }

      int displayIndexFix = 1;

      foreach (FlareLayer flare in angle.LensFlares)
      {
        if (string.IsNullOrEmpty(flare.DisplayName))
        {
          flare.DisplayName = string.Format("Flare ({0})", displayIndexFix++);
        }

        FlareControl fl = new FlareControl();
        fl.FlaresLocation = m_flaresDir;
        fl.SetLayer(flare, MRUflares, HideGroupEvent, RemoveFlareEvent, FlareCloneEvent);
        fl.TargetUpdated += LayerChanged;
        fl.SourceUpdated += LayerChanged;

        this.FlareStack.Children.Add(fl);
      }
    }

    /// <summary>
    /// Recursively builds one control per layer of the group. The parent is either a
    /// LayerGroupControl, whose AllChildren panel receives the controls, or a StackPanel; types are
    /// matched exactly, so any other layer type gets no control.
    /// </summary>
    private void SetUILayers(LayerGroup group, object parentobj, int indent)
    {
      if (group != null && parentobj != null)
      {
        StackPanel parent;
        LayerGroupControl myparent = null;
        if (parentobj.GetType() == typeof(LayerGroupControl))
        {
          myparent = parentobj as LayerGroupControl;
          parent = myparent.AllChildren;
        }
        else
        {
          parent = parentobj as StackPanel;
        }

        for (int inum = 0; inum < group.Layers.Count; inum++)
        {
          if (group.Layers[inum].GetType() == typeof(MappingLayerGroup))
          {
            MappingLayerGroupControl lyr = new MappingLayerGroupControl(maxVideoSources);
            lyr.standalone = this.standalone;
            lyr.PreviewMouseUp += UpdateThumbnailEvent;
            lyr.SetLayer(group.Layers[inum] as MappingLayerGroup, MRUimages, HideGroupEvent);
            lyr.Indent = indent;
            parent.Children.Add(lyr);
            // A parent group is told it has children only when at least one child added to it is
            // user-visible.
            if ((myparent != null) && (((Layer)group.Layers[inum]).UserVisible == true))
            {
              myparent.haschildren(true);
            }

            lyr.TargetUpdated += LayerChanged;
            lyr.SourceUpdated += LayerChanged;
          }

          else if (group.Layers[inum].GetType() == typeof(ImageLayerGroup))
          {
            ImageLayerGroupControl ilyr = new ImageLayerGroupControl();
            ilyr.PreviewMouseUp += UpdateThumbnailEvent;
            ilyr.SetLayer(group.Layers[inum]);
            parent.Children.Add(ilyr);
            if ((myparent != null) && (((Layer)group.Layers[inum]).UserVisible == true))
            {
              myparent.haschildren(true);
            }

            ilyr.TargetUpdated += LayerChanged;
            ilyr.SourceUpdated += LayerChanged;
          }

          else if (group.Layers[inum].GetType() == typeof(BoxLayer))
          {
            BoxLayerControl lyr = new BoxLayerControl(maxVideoSources);
            lyr.standalone = this.standalone;
            lyr.PreviewMouseUp += UpdateThumbnailEvent;
            lyr.SetLayer(group.Layers[inum] as BoxLayer, MRUimages, HideGroupEvent);
            lyr.Indent = indent;
            parent.Children.Add(lyr);
            if ((myparent != null) && (((Layer)group.Layers[inum]).UserVisible == true))
            {
              myparent.haschildren(true);
            }

            lyr.TargetUpdated += LayerChanged;
            lyr.SourceUpdated += LayerChanged;
          }

          else if (group.Layers[inum].GetType() == typeof(ShadowLayer))
          {
            ShadowLayerControl lyr = new ShadowLayerControl();
            lyr.SetLayer(group.Layers[inum], HideGroupEvent);
            lyr.Indent = indent;
            parent.Children.Add(lyr);
            if ((myparent != null) && (((Layer)group.Layers[inum]).UserVisible == true))
            {
              myparent.haschildren(true);
            }
          }

          else if (group.Layers[inum].GetType() == typeof(LayerGroup))
          {
            LayerGroupControl lyr = new LayerGroupControl();
            lyr.needredraw += RedrawPreviewEvent;
            LayerGroup lg = group.Layers[inum] as LayerGroup;
            lyr.SetLayer(lg, HideGroupEvent, FadeInGroupEvent, FadeOutGroupEvent);
            lyr.Indent = indent;
            parent.Children.Add(lyr);
            if ((myparent != null) && (((Layer)group.Layers[inum]).UserVisible == true))
            {
              myparent.haschildren(true);
            }

            // Nested groups are filled recursively one indent level deeper.
            SetUILayers(lg, lyr, indent + 1);
          }
        }
      }
    }

    /// <summary>
    /// Shows a group control only when its layer is used by the given angle and is user-visible;
    /// other control types keep their visibility. Recursion continues into collapsed groups so
    /// their nested groups are also set for the angle.
    /// </summary>
    private void SetUIVisibility(StackPanel parentstack, int angle)
    {
      foreach (var o in parentstack.Children)
      {
        if (o.GetType() == typeof(LayerGroupControl))
        {
          LayerGroupControl gp = o as LayerGroupControl;
          if (gp != null)
          {
            if (gp.IsUsed(angle) == true && gp.MyLayer.UserVisible == true)
            {
              gp.Visibility = System.Windows.Visibility.Visible;
            }

            else
            {
              gp.Visibility = System.Windows.Visibility.Collapsed;
            }

            SetUIVisibility(gp.AllChildren, angle);
          }
        }
      }
    }

    /// <summary>
    /// Redraw requested by a group control, honoured only while refreshes are enabled.
    /// </summary>
    private void RedrawPreviewEvent(object sender, EventArgs e)
    {
      if (MainPreview != null && updatesenabled == true)
      {
        MainPreview.RequestRefresh();
      }
    }

    /// <summary>
    /// Handles show and hide requests from three kinds of sender and always marks the project
    /// changed. A toggle button toggles the group in its Tag; a group control switches styles; a
    /// flare control toggles its flare layer. The preview is refreshed afterwards when refreshes
    /// are enabled.
    /// </summary>
    private void HideGroupEvent(object sender, RoutedEventArgs e)
    {
      ProjectChanged = true;

      if (sender.GetType() == typeof(System.Windows.Controls.Primitives.ToggleButton))
      {
        LayerGroupControl lyr = (sender as System.Windows.Controls.Primitives.ToggleButton).Tag as LayerGroupControl;
        if (lyr != null)
        {
          MainPreview.ToggleGroup(lyr.MyLayer, lyr.Enabled);
          e.Handled = true;
        }
      }

      else if (sender.GetType() == typeof(LayerGroupControl))
      {
        // Style switch: the child group named by PreviousStyle is disabled and hidden and the one
        // named by SelectedStyle is enabled and shown, for example Day off and Night on; other
        // children are left alone.
        LayerGroupControl uicombolayer = sender as LayerGroupControl;

        StackPanel parent = uicombolayer.AllChildren;

        string layername = uicombolayer.MyLayer.SelectedStyle;
        string prevname = uicombolayer.PreviousStyle;

        foreach (var o in parent.Children)
        {
          if (o.GetType() == typeof(LayerGroupControl))
          {
            var groupControl = o as LayerGroupControl;

            if (groupControl != null && groupControl.MyLayer.Name == prevname)
            {
              groupControl.Enabled = false;
              groupControl.MyLayer.UserVisible = false;
              MainPreview.ToggleGroup(groupControl.MyLayer, groupControl.Enabled);
            }

            else if (groupControl != null && groupControl.MyLayer.Name == layername)
            {
              groupControl.Enabled = true;
              groupControl.MyLayer.UserVisible = true;
              MainPreview.ToggleGroup(groupControl.MyLayer, groupControl.Enabled);
            }
          }
        }

        // The style's visibility changed, so the group's children are re-evaluated for the current
        // angle.
        SetUIVisibility(parent, SelectedAngle);
      }

      else if (sender.GetType() == typeof(FlareControl))
      {
        FlareControl flr = sender as FlareControl;
        if (flr != null && flr.MyLayer != null)
        {
          MainPreview.ToggleGroup(flr.MyLayer, flr.MyLayer.Enabled);
        }
      }
      

      if (MainPreview != null && this.updatesenabled == true)
      {
        MainPreview.RequestRefresh();
        MainPreview.UpdateZoomThumb();
      }
    }

    /// <summary>
    /// Any mouse release inside a layer control counts as an edit and refreshes the zoom thumbnail.
    /// </summary>
    private void UpdateThumbnailEvent(object sender, MouseButtonEventArgs e)
    {
      ProjectChanged = true;
      MainPreview.UpdateZoomThumb();
    }

    /// <summary>
    /// Fades a group out only when it is enabled, then refreshes when refreshes are enabled.
    /// </summary>
    private void FadeOutGroupEvent(object sender, EventArgs e)
    {
      if (sender.GetType() == typeof(LayerGroupControl))
      {
        LayerGroupControl uilayer = sender as LayerGroupControl;
        if (uilayer != null && uilayer.Enabled == true)
        {
          MainPreview.FadeGroup(uilayer.MyLayer, false);
        }
      }

      if (MainPreview != null && updatesenabled == true)
      {
        MainPreview.RequestRefresh();
        MainPreview.UpdateZoomThumb();
      }
    }

    /// <summary>
    /// Fades a group in only when it is enabled, then refreshes when refreshes are enabled.
    /// </summary>
    private void FadeInGroupEvent(object sender, EventArgs e)
    {
      if (sender.GetType() == typeof(LayerGroupControl))
      {
        LayerGroupControl uilayer = sender as LayerGroupControl;
        if (uilayer != null && uilayer.Enabled == true)
        {
          MainPreview.FadeGroup(uilayer.MyLayer, true);
        }

      }

      if (MainPreview != null && updatesenabled == true)
      {
        MainPreview.RequestRefresh();
        MainPreview.UpdateZoomThumb();
      }
    }

    /// <summary>
    /// Removes a flare's control and, when its layer belongs to the current angle, its layer: the
    /// preview drops the layer, the renderer is detached and the layer disposed, in that order. The
    /// control is removed from the stack even when the layer was not found.
    /// </summary>
    private void RemoveFlareEvent(object sender, EventArgs e)
    {
      var flareControl = sender as FlareControl;
      if (flareControl == null) { return; }

      ProjectChanged = true;
      var angle = this.MainPreview.CurrentAngle();

      var flareLayer = flareControl.MyLayer;
      if (flareLayer != null && angle != null && angle.LensFlares.Contains(flareLayer))
      {
        flareLayer.Enabled = true;
        MainPreview.RemoveFlareLayer(flareLayer);
        flareControl.MyLayer.SetFlareRender(null);
        flareLayer.Dispose();
        flareLayer = null;
      }

      if (FlareStack != null && FlareStack.Children.Contains(flareControl))
      {
        FlareStack.Children.Remove(flareControl);
      }
    }

    /// <summary>
    /// Adds a copy of a flare to the current angle: a new layer takes the next index and the
    /// source's name with " Copy", position, transparency, scale and flags, and gets its own
    /// control.
    /// </summary>
    private void FlareCloneEvent(object sender, EventArgs e)
    {
      var flareControl = sender as FlareControl;
      if (flareControl == null) { return; }

      ProjectChanged = true;
      var angle = this.MainPreview.CurrentAngle();

      var flareLayer = flareControl.MyLayer;
      if (flareLayer != null && angle != null)
      {
        FlareLayer fl = new FlareLayer();
        fl.Index = angle.LensFlares.Count;
        fl.DisplayName = string.Format("{0} Copy", flareLayer.DisplayName);
        fl.Enabled = flareLayer.Enabled;
        fl.PositionX = flareLayer.PositionX;
        fl.PositionY = flareLayer.PositionY;
        fl.Masked = flareLayer.Masked;
        fl.Transparency = flareLayer.Transparency;
        fl.Scale = flareLayer.Scale;
        fl.FadeOffscreen = flareLayer.FadeOffscreen;

        angle.LensFlares.Add(fl);

        FlareControl newFlareControl = new FlareControl();
        newFlareControl.FlaresLocation = m_flaresDir;
        newFlareControl.SetLayer(fl, MRUflares, HideGroupEvent, RemoveFlareEvent, FlareCloneEvent);
        newFlareControl.TargetUpdated += LayerChanged;
        newFlareControl.SourceUpdated += LayerChanged;

        FlareStack.Children.Add(newFlareControl);

        // this will initialize 'newFlareControl.FlareStyle'. it must happen after FlareStack.Add()
        newFlareControl.FlareStyle = flareControl.FlareStyle;

        // this will initialize 'FlareFile.Expanded. it must happen after FlareStack.Add()
        newFlareControl.Expand(true);
      }
    }

    /// <summary>
    /// Binding updates from any layer or flare control trigger a preview refresh while refreshes
    /// are enabled.
    /// </summary>
    private void LayerChanged(object sender, DataTransferEventArgs e)
    {
      if (MainPreview != null && this.updatesenabled == true)
      {
        this.MainPreview.RequestRefresh();
      }
    }




    /// <summary>
    /// Loads the project in the background while the progress dialog shows, in the LiveSet
    /// editor; a holoset (.hsproj) opens in the holoset editor where the product has holosets.
    /// </summary>
    private void FileLoad(string path)
    {
      // Holoset projects bypass the LiveSet load and its progress display.
      if (supportsHolosets && Path.GetExtension(path).ToLower() == ".hsproj")
      {
        ShowHoloset(true);
        AddMRUproject(path);
        HolosetEditor.Open(path);
        return;
      }

      ShowHoloset(false);
      // BeginLoad takes no arguments, so the path reaches it through this field; progress is
      // opened before the worker starts so its messages have a visible dialog.
      this.filetoload = path;
      this.OpenProgress("Loading Project", "Please wait ...", true, false);

      BeginLoadDelegate load = new BeginLoadDelegate(this.BeginLoad);
      load.BeginInvoke(null, null);
    }

    /// <summary>
    /// Saves the project, asking for a name when saveAs is set, the project has no project file
    /// yet or it is a template. False when the user cancels or the save fails.
    /// </summary>
    private bool FileSaveProject(bool saveAs)
    {
      string name = this.ProjectName;
      // A name is requested for Save As, for a project with no file yet such as "Untitled", for a
      // file without the .lsproj extension, and for any file under the templates folder, which
      // keeps templates from being overwritten.
      if (saveAs || !File.Exists(name) || Path.GetExtension(name).ToLower() != ".lsproj" || Path.GetFullPath(name).ToLower().StartsWith(m_templatesDir))
      {
        if (!RequestFilename(LocalizedString.GetStringResource("SaveProject"), ref name)) { return false; }
      }

      Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
      this.OpenProgress("Saving Project", "Please wait ...", false, false);

      // Progress is closed right after the save returns, whether it succeeded or not.
      bool saved = MainPreview.SaveProjectAs(name, true, true);
      this.CloseProgressThread();
      Mouse.OverrideCursor = null;

      if (saved == false)
      {
        OKDialog okDialog = new OKDialog();
        okDialog.Owner = this;
        okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("Error");
        okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("FailedToSaveProperlyPeriod");
        okDialog.ShowDialog();
        return false;
      }

      // Only a successful save renames the project, adds it to the recent list and clears the
      // dirty flag.
      SetProjectName(name);
      ProjectChanged = false;
      return true;
    }

    /// <summary>
    /// Asks for a name, makes it the project name and saves it with the content save; a cancelled
    /// dialog changes nothing.
    /// </summary>
    private void OnContentFileSaveAs(object sender, RoutedEventArgs e)
    {
      string name = this.ProjectName;
      if (RequestFilename(LocalizedString.GetStringResource("SaveProject"), ref name))
      {
        SetProjectName(name);
        OnContentFileSave(sender, e);
      }
    }

    /// <summary>
    /// Shows a save dialog starting in m_lastProjectDir with Untitled.lsproj filled in. On OK name
    /// becomes the chosen path; on cancel it becomes empty and the method returns false.
    /// </summary>
    private bool RequestFilename(string DialogTitle, ref string name)
    {
      System.Windows.Forms.SaveFileDialog fdlg = new System.Windows.Forms.SaveFileDialog();

      fdlg.InitialDirectory = m_lastProjectDir;

      fdlg.Title = LocalizedString.GetStringResource("SaveProject");
      fdlg.DefaultExt = "lsproj";
      fdlg.FileName = "Untitled.lsproj";
      fdlg.Filter = "VSE Project (*.lsproj)|*.lsproj";

      if (fdlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        name = fdlg.FileName;
        return true;
      }
      name = string.Empty;
      return false;
    }

    /// <summary>
    /// Saving needs at least one angle; otherwise an error is shown and input is restored before
    /// returning.
    /// </summary>
    private void OnFileSave(object sender, RoutedEventArgs e)
    {
      if (MainPreview.NumAngles() < 1)
      {
        OKDialog okDialog = new OKDialog();
        okDialog.Owner = this;
        okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("Error");
        okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("NoProjectLoadedPeriod");
        okDialog.ShowDialog();
        this.IsHitTestVisible = true;
        this.Focusable = true;
        MainPreview.RequestRefresh();
        this.Focus();
        return;
      }

      FileSaveProject(false);
    }



    /// <summary>
    /// Same guard as OnFileSave, then always asks for a name.
    /// </summary>
    private void OnFileSaveAs(object sender, RoutedEventArgs e)
    {
      if (MainPreview.NumAngles() < 1)
      {
        CloseProgressThread();
        OKDialog okDialog = new OKDialog();
        okDialog.Owner = this;
        okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("Error");
        okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("NoProjectLoadedPeriod");
        okDialog.ShowDialog();
        this.IsHitTestVisible = true;
        this.Focusable = true;
        MainPreview.RequestRefresh();
        this.Focus();
        return;
      }

      if (MainPreview.NumAngles() == 1)
      {
        // go ahead and init the name to what it will be normally the first time.
        // we did this because the angle name can be changed without the angle name
        // ever being initialized.
        MainPreview.Angle(0).Alias = Path.GetFileNameWithoutExtension(ProjectName);
      }

      FileSaveProject(true);
    }


    /// <summary>
    /// Saves straight to the current ProjectName with no name prompt or template check; on failure
    /// progress is closed and an error shown, on success progress is closed through the dispatcher.
    /// </summary>
    private void OnContentFileSave(object sender, RoutedEventArgs e)
    {
      string name = this.ProjectName;

      Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
      this.OpenProgress("Saving Project", "Please wait ...", false, false);

      if (MainPreview.SaveProjectAs(name, true, true) == false)
      {
        this.CloseProgressThread();
        Mouse.OverrideCursor = null;

        OKDialog okDialog = new OKDialog();
        okDialog.Owner = this;
        okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("Error");
        okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("FailedToSaveProperlyPeriod");
        okDialog.ShowDialog();

        MainPreview.RequestRefresh();
        this.Focus();

        return;
      }



      Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
      {
        this.CloseProgressThread();
        MainPreview.RequestRefresh();
        Mouse.OverrideCursor = null;
      }));
    }

    /// <summary>
    /// Recursively copies every file and subfolder, overwriting files at the destination. A failed
    /// file copy is skipped silently, while errors listing or creating folders propagate to the
    /// caller.
    /// </summary>
    public static void CopyFolder(string sourceFolder, string destFolder)
    {
      if (!Directory.Exists(destFolder))
        Directory.CreateDirectory(destFolder);
      string[] files = Directory.GetFiles(sourceFolder);
      foreach (string file in files)
      {
        string name = Path.GetFileName(file);
        string dest = Path.Combine(destFolder, name);
        try
        {
          File.Copy(file, dest, true);
        }

        catch { }
      }
      string[] folders = Directory.GetDirectories(sourceFolder);
      foreach (string folder in folders)
      {
        string name = Path.GetFileName(folder);
        string dest = Path.Combine(destFolder, name);
        CopyFolder(folder, dest);
      }
    }

    /// <summary>
    /// Every rename also puts the path at the front of the recent list and shows the file name
    /// without extension as the set name.
    /// </summary>
    private void SetProjectName(string newname)
    {
      ProjectName = newname;

      AddMRUproject(newname);

      LiveSet_Name.Text = Path.GetFileNameWithoutExtension(ProjectName);
    }

    /// <summary>
    /// Export progress. Before completion, a Progress of -1 carries a new message and resets the
    /// bar, any other value moves the bar. On completion the result is handled on the dispatcher,
    /// and a normal finish either ends the run or starts the next angle.
    /// </summary>
    private void ProgressUpdated(object sender, Components.LiveSet.Preview.CLR.ProgressArgs e)
    {
      if (e.Complete == false)
      {
        if (e.Progress == -1)
        {
          SetProgressMessage(e.Message);
          SetProgressValue(0);
        }

        else
        {
          SetProgressValue(e.Progress);
        }
      }

      else
      {
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
        {
          foreach (AngleThumb ang in AnglesBin_stack.Children)
          {
            ang.Selected = false;
          }

          // Cancel and failure end the run the same way, with failure adding an error dialog; both
          // reselect the angle saved at the start.
          if (e.Canceled)
          {
            exportinprogress = false;
            this.MakeInstaller = false;
            this.CloseProgressThread();
            MainPreview.FreeCompilers();
            AngleSelected(AnglesBin_stack.Children[m_savedangle], new RoutedEventArgs());
            return;
          }

          if (e.Failed)
          {
            exportinprogress = false;
            this.MakeInstaller = false;
            this.CloseProgressThread();
            MainPreview.FreeCompilers();
            MainPreview.RequestRefresh();
            Mouse.OverrideCursor = null;

            OKDialog okDialog = new OKDialog();
            okDialog.Owner = this;
            okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("Error");
            okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("VirtualSetGenerationFailedPeriod");
            okDialog.ShowDialog();

            AngleSelected(AnglesBin_stack.Children[m_savedangle], new RoutedEventArgs());
            return;
          }

          if (exportinprogress)
          {
            // Steps through the angles: with three angles, finishing angle 0 exports 1, finishing
            // 1 exports 2, and finishing 2 meets 2 >= 3 - 1 and ends the run or hands over to the
            // installer compiler.
            if (m_currentangle >= MainPreview.NumAngles() - 1)
            {
              if (this.MakeInstaller == true)
              {
                // CompileInstaller takes over; progress stays open until CompilerProcess_Exited
                // closes it.
                this.CompileInstaller();
              }

              else
              {
                AddMRUproject(ProjectName);
                AngleSelected(AnglesBin_stack.Children[m_savedangle], new RoutedEventArgs());

                this.CloseProgressThread();
                exportinprogress = false;
                MainPreview.FreeCompilers();
                Mouse.OverrideCursor = null;
              }
            }

            else
            {
              m_currentangle += 1;
              this.OpenProgress("Exporting LiveSet", "Creating \"" + MainPreview.Angle(m_currentangle).DisplayName + "\" angle", true, false);
              // Compilers from the finished angle are released before the next angle's export
              // starts.
              MainPreview.FreeCompilers();
              MainPreview.ExportLiveSet(m_currentangle, remoteExportLoc);
            }
          }
          else
          {
            // A completion outside an export run also clears the dirty flag.
            AddMRUproject(ProjectName);

            this.CloseProgressThread();
            ProjectChanged = false;
            exportinprogress = false;
            Mouse.OverrideCursor = null;
            MainPreview.FreeCompilers();
          }
        }));
      }
    }

    /// <summary>
    /// Load progress only moves the bar; success needs nothing here since BeginLoad and EndLoad
    /// finish the load. Cancel and failure close progress and leave ProjectChanged true, so the
    /// next CheckForSave prompts.
    /// </summary>
    private void LoadProgressUpdated(object sender, Components.LiveSet.Preview.CLR.ProgressArgs e)
    {
      if (e.Complete == false)
      {
        if (e.Progress != -1)
        {
          SetProgressValue(e.Progress);
        }
      }

      else
      {
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
        {
          if (e.Canceled)
          {
            this.CloseProgressThread();
            this.Focus();
            Mouse.OverrideCursor = null;
            ProjectChanged = true;

            OKDialog okDialog = new OKDialog();
            okDialog.Owner = this;
            okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("LoadCanceled");
            okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("LoadCanceledPeriod");
            okDialog.ShowDialog();
          }

          else if (e.Failed)
          {
            this.CloseProgressThread();
            this.Focus();
            Mouse.OverrideCursor = null;
            ProjectChanged = true;

            OKDialog okDialog = new OKDialog();
            okDialog.Owner = this;
            okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("LoadFailed");
            okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("LoadFailedPeriod");
            okDialog.ShowDialog();
          }
        }));
      }
    }




    /// <summary>
    /// Any change in this list box's selection marks the project changed.
    /// </summary>
    private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      ProjectChanged = true;
    }




    /// <summary>
    /// Speed 0 jumps straight to the end: barstep becomes 1, the T-bar is set to 1 and the preview
    /// stops animating. Any other speed only recalculates the step, for example Speed 2 gives 1/60,
    /// 60 ticks or two seconds.
    /// </summary>
    private static void SpeedChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
    {
      var wnd = sender as MainWindow;
      if (wnd != null)
      {
        if (wnd.Speed == 0.0)
        {
          wnd.barstep = 1.0;
          wnd.IsAnimating = false;
          wnd.TBarPosition = 1.0;
          wnd.MainPreview.StopAnimate();
        }
        else
        {
          wnd.barstep = 1.0 / (wnd.Speed * 30.0);
        }
      }
    }

    /// <summary>
    /// Forwards every T-bar change to the preview.
    /// </summary>
    private static void TBarChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
    {
      var wnd = sender as MainWindow;
      if (wnd != null)
      {
        wnd.MainPreview.TBarPos(wnd.TBarPosition);
      }
    }

    /// <summary>
    /// Stores the preview's current zoom and position as the active preset in three places: the
    /// selected list item, the combo's preset and the selected angle's keyframe. The try absorbs
    /// the exception an out-of-range SelectedPreset would raise from the keyframe indexer.
    /// </summary>
    private void SetZoomPreset(object sender, EventArgs e)
    {
      IsAnimating = false;
      if (MainPreview == null)
      {
        return;
      }
      double zoom = MainPreview.ZoomLevel;
      double x = MainPreview.PosX;
      double y = MainPreview.PosY;

      var point = new Point(x, y);

      if ((_liveSetsCombo.LiveSetsList != null) && (_liveSetsCombo.LiveSetsList.SelectedItem != null))
      {
        _liveSetsCombo.LiveSetsList.SelectedItem.Scale = zoom;
        _liveSetsCombo.LiveSetsList.SelectedItem.Offset = point;
      }

      if (_liveSetsCombo.Preset != null)
      {
        _liveSetsCombo.Preset.Scale = zoom;
        _liveSetsCombo.Preset.Offset = point;
      }

      try
      {
        if ((MainPreview.Angle(SelectedAngle) != null) && (MainPreview.Angle(SelectedAngle).CameraKeyframes != null) && (MainPreview.Angle(SelectedAngle).CameraKeyframes[SelectedPreset] != null))
        {
          (MainPreview.Angle(SelectedAngle).CameraKeyframes[SelectedPreset] as PositionKey).ZoomLevel = zoom;
          (MainPreview.Angle(SelectedAngle).CameraKeyframes[SelectedPreset] as PositionKey).ZoomX = x;
          (MainPreview.Angle(SelectedAngle).CameraKeyframes[SelectedPreset] as PositionKey).ZoomY = y;
          (MainPreview.Angle(SelectedAngle).CameraKeyframes[SelectedPreset] as PositionKey).UseDefaultZoom = false;
        }
      }
      catch { }

      ProjectChanged = true;
      MainPreview.RequestZoomRefresh();
    }

    /// <summary>
    /// Advances the T-bar by barstep and clamps it at 1, then ends the animation there. With
    /// barstep 1/150 and the bar at 0.995, the next tick gives 1.0 and IsAnimating is cleared.
    /// </summary>
    private void updateTimer_Tick(object sender, EventArgs e)
    {
      if(IsAnimating == true)
      {
        TBarPosition = Math.Min(1.0f, TBarPosition + barstep);
        if (TBarPosition >= 1.0f)
        {
          IsAnimating = false;
        }
      }
    }

    private void window_Rendered(object sender, EventArgs e)
    {
      if (localInitialized == false)
      {
        if (Registration.GetRegistrationObject().IsRegistered() == false)
        {
          this.BuyButton.Visibility = System.Windows.Visibility.Collapsed;
        }

        else
        {
          this.BuyButton.Visibility = System.Windows.Visibility.Collapsed;
        }


        // Runs once: the preview is told whether the product is registered, and the progress
        // thread is created.
        MainPreview.SetKey(Registration.GetRegistrationObject().IsRegistered());
        MakeProgressThread();
        localInitialized = true;
      }
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// Brings the window to the front, then defers the first project choice to the dispatcher so it
    /// runs after loading finishes. Hosted mode always shows the startup dialog; standalone loads a
    /// preloaded project when one was given.
    /// </summary>
    private void window_Loaded(object sender, RoutedEventArgs e)
    {
      SetForegroundWindow(new WindowInteropHelper(this).Handle);
      this.Focus();
      this.Activate();
      this.MainPreview.RequestRefresh();

      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
      {
        if (this.standalone == false || preloadproject == string.Empty)
        {
          ShowStartupDialog(false);
        }

        else
        {
          this.FileLoad(preloadproject);
        }
      }));
    }

    /// <summary>
    /// Creates a new startup dialog seeded with the recent projects and last folders. On OK the
    /// folders are copied back and the choice is opened: a panorama image or an .hsproj in the
    /// holoset editor, anything else through FileLoad; a cancelled dialog does nothing.
    /// </summary>
    private void ShowStartupDialog(bool templatesonly)
    {
      startupdialog = new StartupDialog(standalone, m_templatesDir, supportsHolosets, m_ProdName);
      startupdialog.Owner = this;
      startupdialog.AddRecentProjects(this.MRUprojects);
      startupdialog.LastPSDdir = m_lastPSDdir;
      startupdialog.LastPanoDir = m_lastPanoDir;
      startupdialog.LastProjectDir = m_lastProjectDir;
      if (templatesonly == true)
      {
        startupdialog.TemplatesOnly();
      }

      bool? res = startupdialog.ShowDialog();
      if (res == true)
      {
        Mouse.OverrideCursor = null;
        m_lastPSDdir = startupdialog.LastPSDdir;
        m_lastPanoDir = startupdialog.LastPanoDir;
        m_lastProjectDir = startupdialog.LastProjectDir;

        if (startupdialog.IsPanorama == true)
        {
          ShowHoloset(true);
          HolosetEditor.NewFromImage(startupdialog.SelectedProject);
        }

        else
        {
          if (!String.IsNullOrEmpty(startupdialog.SelectedProject))
          {
            string selectedProject = startupdialog.SelectedProject;

            string ext = Path.GetExtension(selectedProject);
            if (!String.IsNullOrEmpty(ext))
            {
              if (ext.ToLower().Contains("hsproj"))
              {
                if (supportsHolosets)
                {
                  ShowHoloset(true);
                  AddMRUproject(selectedProject);
                  HolosetEditor.Open(selectedProject);
                }
                else
                {
                  OKDialog dialog = new OKDialog();
                  dialog.Dialog_Title.Content = LocalizedString.GetStringResource("UnsupportedProject");
                  dialog.Dialog_Message.Text = LocalizedString.GetStringResource("ProjectNotSupportedOnThisPlatform");
                  dialog.WindowStartupLocation = WindowStartupLocation.Manual;

                  DisplayMode displayMode = DisplayManager.PrimaryDisplay.CurrentDisplayMode;
                  // Centres the dialog on the primary display: left edge 0, width 1920 and a
                  // 400-wide dialog give 0 + 960 - 200 = 760.
                  dialog.Left = displayMode.Left + (displayMode.Width / 2) - (dialog.Width / 2);
                  dialog.Top = displayMode.Top + (displayMode.Height / 2) - (dialog.Height / 2);

                  dialog.ShowDialog();
                }
              }
              else
              {
                ShowHoloset(false);
                FileLoad(selectedProject);
              }
            }
          }
        }
      }
    }


    /// <summary>
    /// Exactly one of the two editors is visible at a time; the key handlers use the preview's
    /// visibility to tell which one is active.
    /// </summary>
    public void ShowHoloset(bool show)
    {
      if (show == true)
      {
        this.HolosetEditor.Visibility = System.Windows.Visibility.Visible;
        this.MainPreview.Visibility = System.Windows.Visibility.Hidden;
      }

      else
      {
        this.HolosetEditor.Visibility = System.Windows.Visibility.Hidden;
        this.MainPreview.Visibility = System.Windows.Visibility.Visible;
      }
    }





    /// <summary>
    /// Shutdown sequence: stop animation, in hosted mode end PDF viewers, close the browser, wait
    /// for any export, then ask about saving, which may abort the close. Only then is the project
    /// freed, settings and recent lists written, the handlers disposed and the window closed.
    /// </summary>
    public void OnCloseClick(object sender, RoutedEventArgs e)
    {
      IsAnimating = false;
      MainPreview.StopAnimate();

      if (this.standalone == false)
      {
        this.KillAllPDFs();
      }

      this.CloseBrowser();

      if (this.exportinprogress == true)
      {
        this.OpenProgress("Waiting for background processes", "Please Wait...", false, false);

        while (this.exportinprogress == true)
        {
          Thread.Sleep(250);
          // The export's completion callbacks are queued to this dispatcher, and they clear the
          // flag, so they are let run.
          this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        this.CloseProgressThread();
      }

      if (this.CheckForSave() == false) { return; }

      MainPreview.FreeProject();
      this.SourceInitialized -= new EventHandler(this.InitializeWindowSource);

      // Writes keys 0 to Count - 1, matching the keys the constructor reads back in order.
      for (int i = 0; i < MRUprojects.Count; i++)
      {
        SetSavedString("RecentProject" + i.ToString(), MRUprojects[i]);
      }

      for (int i = 0; i < MRUimages.Count; i++)
      {
        SetSavedString("RecentImage" + i.ToString(), MRUimages[i]);
      }



      for (int i = 0; i < MRUflares.Count; i++)
      {
        SetSavedString("RecentFlare" + i.ToString(), MRUflares[i]);
      }

      SetSavedString("safe_area_16x9", ActionSafeOverlay.ToString());
      SetSavedString("safe_area_4x3", TitleSafeOverlay.ToString());
      SetSavedString("center_cross", CenterCrossOverlay.ToString());

      SetSavedString("psddir", m_lastPSDdir);
      SetSavedString("panodir", m_lastPanoDir);
      SetSavedString("projectdir", m_lastProjectDir);
      SetSavedString("installerdir", LastInstallerDir);

      // Settings written above are flushed here before the user handler is disposed.
      UserHandler.GetUserHandler().TriggerSaveForExit();


      if (SessionHandler.GetSessionHandler() != null)
      {
        SessionHandler.GetSessionHandler().Dispose();
      }

      if (UserHandler.GetUserHandler() != null)
      {
        UserHandler.GetUserHandler().Dispose();
      }

      Close();
    }

    /// <summary>
    /// Ignored while the holoset editor is shown. Any key during an animation only stops it and is
    /// consumed; otherwise Alt tells the preview it is held, and Escape or Enter closes the About
    /// popup.
    /// </summary>
    private void window_KeyDown(object sender, KeyEventArgs e)
    {
      if (MainPreview.Visibility == Visibility.Hidden)
      {
        return;
      }
      if (IsAnimating == true)
      {
        IsAnimating = false;
        MainPreview.StopAnimate();
        e.Handled = true;
        return;
      }

      if (e.Key == Key.System)
      {
        if (e.SystemKey == Key.RightAlt || e.SystemKey == Key.LeftAlt)
        {
          MainPreview.AltKey(true);
        }
      }
      else
      {
        if (this.About_Popup.IsOpen == true)
        {
          if (e.Key == Key.Escape || e.Key == Key.Return)
          {
            this.About_Popup.IsOpen = false;
          }
        }
      }
    }




    /// <summary>
    /// Alt+F4 is consumed here and routed to the close handler of whichever editor is visible, so
    /// the save check and cleanup in OnCloseClick run.
    /// </summary>
    private void window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.System && e.SystemKey == Key.F4 && Keyboard.Modifiers == ModifierKeys.Alt)
      {
        // never let the Alt-F4 keyboard combo pass through to WPF
        e.Handled = true;
        if (MainPreview.Visibility == Visibility.Visible)
        {
          OnCloseClick(null, new RoutedEventArgs());
        }
        else
        {
          HolosetEditor.OnCloseClick(null, new RoutedEventArgs());
        }
      }
    }

    /// <summary>
    /// Keyboard shortcuts run on key release. While animating, the first key only stops the
    /// animation. Ctrl+= and Ctrl+- step the zoom by 0.0625 within 0 to 1, so 0.97 + 0.0625 gives
    /// 1.0.
    /// </summary>
    private void window_KeyUp(object sender, KeyEventArgs e)
    {
      if (MainPreview.Visibility == Visibility.Hidden)
      {
        return;
      }

      if (IsAnimating == true)
      {
        IsAnimating = false;
        MainPreview.StopAnimate();
        e.Handled = true;
        return;
      }

      if (e.Key == Key.System)
      {
        if (e.SystemKey == Key.RightAlt || e.SystemKey == Key.LeftAlt)
        {
          MainPreview.AltKey(false);
        }
      }

      else
      {
        if (e.Key == Key.OemPlus && Keyboard.Modifiers == ModifierKeys.Control)
        {
          IsAnimating = false;
          MainPreview.ZoomLevel = Math.Max(0.0, Math.Min(1.0, (MainPreview.ZoomLevel + 0.0625f)));
          MainPreview.RequestRefresh();
        }

        else if (e.Key == Key.OemMinus && Keyboard.Modifiers == ModifierKeys.Control)
        {
          IsAnimating = false;
          MainPreview.ZoomLevel = Math.Max(0.0, Math.Min(1.0, (MainPreview.ZoomLevel - 0.0625f)));
          MainPreview.RequestRefresh();
        }

        else if (e.Key == Key.N && (Keyboard.Modifiers == ModifierKeys.Control))
        {
          if (this.CheckForSave() == false) { return; }

          ShowStartupDialog(false);
        }

        else if (e.Key == Key.O && (Keyboard.Modifiers == ModifierKeys.Control))
        {
          if (this.CheckForSave() == false) { return; }

          ShowStartupDialog(false);
        }

        else if (e.Key == Key.S && (Keyboard.Modifiers & ModifierKeys.Control) > 0 && (Keyboard.Modifiers & ModifierKeys.Shift) > 0)
        {
          if (this.contentdev == false)
          {
            FileSaveProject(true);
          }

          else
          {
            this.OnContentFileSaveAs(null, new RoutedEventArgs());
          }
        }

        else if (e.Key == Key.S && (Keyboard.Modifiers == ModifierKeys.Control))
        {
          if (this.contentdev == false)
          {
            FileSaveProject(false);
          }

          else
          {
            this.OnContentFileSave(null, new RoutedEventArgs());
          }
        }

        else if (e.Key == Key.F1)
        {
          OnOpenHelp(null, null);
        }
      }
    }




    /// <summary>
    /// Sets the overlay flags, their menu checks and the preview overlays in one call; the holoset
    /// editor is not updated here.
    /// </summary>
    public void SetOverlays(bool actionSafe, bool titleSafe, bool centerCross)
    {
      ActionSafeMenu.IsChecked = ActionSafeOverlay = actionSafe;
      TitleSafeMenu.IsChecked = TitleSafeOverlay = titleSafe;
      CenterCrossMenu.IsChecked = CenterCrossOverlay = centerCross;
      MainPreview.SetOverlays(ActionSafeOverlay, TitleSafeOverlay, CenterCrossOverlay);
    }

    /// <summary>
    /// The menu items toggle themselves, so the new flags are read from their check states and
    /// pushed to both editors.
    /// </summary>
    public void OnViewMenuClick(object sender, RoutedEventArgs e)
    {
      if (sender is MenuItem)
      {
        ActionSafeOverlay = ActionSafeMenu.IsChecked;
        TitleSafeOverlay = TitleSafeMenu.IsChecked;
        CenterCrossOverlay = CenterCrossMenu.IsChecked;
        MainPreview.SetOverlays(ActionSafeOverlay, TitleSafeOverlay, CenterCrossOverlay);
        HolosetEditor.SetOverlays(ActionSafeOverlay, TitleSafeOverlay, CenterCrossOverlay);
      }
    }



    /// <summary>
    /// Rebuilds the submenu on every opening from MRUprojects, with one disabled item when empty.
    /// Headers show the last two folders and the file name, so ...\Studio\News\news.lsproj appears
    /// as Studio\News\news, and the full path goes in Tag.
    /// </summary>
    private void OnRecentSubmenuOpened(object sender, RoutedEventArgs e)
    {
      MenuItem submenu = sender as MenuItem;
      if (submenu == null) { return; }
      submenu.Items.Clear();

      if (this.MRUprojects.Count < 1)
      {
        MenuItem newmenu = new MenuItem();
        newmenu.Header = LocalizedString.GetStringResource("NoRecentItems");
        newmenu.IsEnabled = false;
        submenu.Items.Add(newmenu);
        return;
      }

      foreach (string s in MRUprojects)
      {
        string path = Path.GetDirectoryName(s);
        string parentName = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(s));
        string grandparentName = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(path));
        string fileName = Path.GetFileNameWithoutExtension(s);

        MenuItem newmenu = new MenuItem();
        newmenu.Header = grandparentName + "\\" + parentName + "\\" + fileName;
        newmenu.Tag = s;
        newmenu.Click += RecentMenuClick;
        submenu.Items.Add(newmenu);
      }
    }

    /// <summary>
    /// Opens the recent project stored in the item's Tag after the save check.
    /// </summary>
    private void RecentMenuClick(object sender, RoutedEventArgs e)
    {
      MenuItem mitem = sender as MenuItem;
      if (mitem == null) { return; }
      if (mitem.Tag != null)
      {
        if (mitem.Tag as string != string.Empty)
        {
          if (this.CheckForSave() == false) { return; }

          FileLoad(mitem.Tag as string);
        }
      }
    }

    /// <summary>
    /// Hosted mode looks for the manual under the host configuration's AddOns folder, standalone
    /// next to the application; nothing happens when the file is missing.
    /// </summary>
    public void OnOpenHelp(object sender, RoutedEventArgs e)
    {
      string helpfile = @"Documentation\Virtual Set Editor Advanced Edition.pdf";

      string DocumentDirectory = Path.Combine(FrameWork.Versions.Base.CLR.ProductPaths.GetConfigurationPath(FrameWork.Versions.Base.CLR.ProductCategory.TriCaster, true) + "\\AddOns\\", helpfile);
      if (this.standalone == true)
      {
        DocumentDirectory = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, helpfile);
      }

      if (System.IO.File.Exists(DocumentDirectory))
      {
        this.OpenPDFWindow(DocumentDirectory);
      }
    }

    /// <summary>
    /// Standalone opens the PDF through the shell and ignores errors. Hosted mode starts it, waits
    /// for input idle plus 600 ms, finds the viewer window by its expected title, focuses it and
    /// makes it topmost without moving or resizing it.
    /// </summary>
    private void OpenPDFWindow(string pathToOpen)
    {
      if (System.IO.File.Exists(pathToOpen) == false) { return; }

      if (this.standalone == true)
      {
        try
        {
          System.Diagnostics.Process.Start(pathToOpen);
        }
        catch { }
      }

      else
      {
        ProcessStartInfo info = new ProcessStartInfo();
        info.WindowStyle = ProcessWindowStyle.Normal;
        info.FileName = pathToOpen;

        Process.Start(info).WaitForInputIdle();
        Thread.Sleep(600);
        string pdfName = Path.GetFileName(pathToOpen) + " - Adobe Reader";

        IntPtr pdfHwnd = FindWindow(IntPtr.Zero, pdfName);

        SetFocus(pdfHwnd);

        SetWindowPos(pdfHwnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
      }
    }


    [System.Runtime.InteropServices.DllImport("shell32.dll")]
    private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags,
                                              [System.Runtime.InteropServices.Out] StringBuilder pszPath);

    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    private static extern IntPtr FindWindow(IntPtr strClassName, String strWindowName);
    [System.Runtime.InteropServices.DllImport("user32")]
    private static extern int SetWindowPos(IntPtr hWnd, int hwndInsertAfter, int x, int y, int cx, int cy, uint wFlags);
    [System.Runtime.InteropServices.DllImport("User32.dll")]
    private static extern IntPtr SetFocus(IntPtr hWnd);

    /// <summary>
    /// Ends every running process with that fixed reader name; called from OnCloseClick in hosted
    /// mode, the mode in which OpenPDFWindow starts the help file as its own process.
    /// </summary>
    private void KillAllPDFs()
    {
      Process[] pdfArray = Process.GetProcessesByName("AcroRd32");
      foreach (Process prcs in pdfArray)
      {
        prcs.Kill();
      }
    }


    /// <summary>
    /// Shows the update page in the shared browser window, building its address from the first
    /// update URL format with the product id, registration version and update level.
    /// </summary>
    public void OnUpdateClicked(object sender, RoutedEventArgs e)
    {
      if (this.m_BrowserPopup == null || !this.m_BrowserPopup.IsActive)
      {
        m_BrowserPopup = new Browser_Dialog();
        m_BrowserPopup.Topmost = false;
        m_BrowserPopup.Width = 800d;
        m_BrowserPopup.Height = 1000d;
      }

      string prodID = PRODUCTID_VSE;
      string versionID = REGISTRATION_VERSION_VSE;
      string updateLevel = UPDATE_LEVEL_VSE;

      StringBuilder sb = new StringBuilder();
      sb.AppendFormat(UPDATE_URL_USA, prodID, versionID, updateLevel);

      (this.m_BrowserPopup as Browser_Dialog).SetBrowserSource(new Uri(sb.ToString()));
      m_BrowserPopup.Show();
    }

    /// <summary>
    /// Closes the shared browser window when it exists and is visible.
    /// </summary>
    private void CloseBrowser()
    {
      if (m_BrowserPopup != null)
      {
        if (this.m_BrowserPopup.IsVisible == true)
        {
          m_BrowserPopup.Close();
        }
      }
    }



    /// <summary>
    /// Adds this window's message hook and one of two maximize-size procedures from
    /// FullscreenUtils, one for standalone and one for hosted mode.
    /// </summary>
    private void InitializeWindowSource(object sender, EventArgs e)
    {
      this.hwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
      this.hwndSource.AddHook(new HwndSourceHook(this.WndProc));

      if (standalone)
      {
        this.hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(Components.UI.WindowedControls.FullscreenUtils.MaximizedSizeFixWindowProc_ShowTaskbar));
      }
      else
      {
        this.hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(Components.UI.WindowedControls.FullscreenUtils.MaximizedSizeFixWindowProc));
      }
    }



    /// <summary>
    /// Explicit layout lets one 64-bit value be read as 16-bit words: on a little-endian machine
    /// Low and High overlay the low and high word of its lower 32 bits. WndProc reads High as the
    /// wheel delta of WM_MOUSEWHEEL.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct WParamUnion
    {
      [FieldOffset(0)]
      public Int64 Number;
      [FieldOffset(0)]
      public Int16 Low;
      [FieldOffset(2)]
      public Int16 High;
    }

    /// <summary>
    /// Mirrors the Win32 WINDOWPOS structure field by field.
    /// </summary>
    internal struct WINDOWPOS
    {
      public IntPtr hwnd;
      public IntPtr hwndInsertAfter;
      public int x;
      public int y;
      public int cx;
      public int cy;
      public int flags;
    }

    /// <summary>
    /// Returns the upper 16 bits, keeping the sign for negative input: 0x00780000 gives 0x78, while
    /// 0xFFFF0000 as an int gives -1.
    /// </summary>
    public static int HiWord(int number)
    {
      if ((number & 0x80000000) == 0x80000000)
        return (number >> 16);
      else
        return (number >> 16) & 0xffff;
    }

    // Retrieve the low-order word from the given value.
    public static int LoWord(int number)
    {
      // For example 0x12345678 gives 0x5678; the result is always in 0 to 65535.
      return number & 0xffff;
    }

    /// <summary>
    /// GWL_STYLE and WS_CHILD are used by MakeProgressThread to make the progress dialog a
    /// child-style window.
    /// </summary>
    private const int GWL_STYLE = -16;
    private const int WS_CHILD = 1073741824; //0x40000000
    private const int WM_SYSCOMMAND = 0x0112;
    private const int WINDOWPOSCHANGING = 0x46;
    private const int WM_MOUSEWHEEL = 0x020A;
    private const int WM_SYSKEYDOWN = 0x0104;
    private const int WM_SYSKEYUP = 0x0105;
    private const int WM_KEYDOWN = 0x0100;
    private const int WM_KEYUP = 0x0101;
    private const int WM_PAINT = 0x000F;

    /// <summary>
    /// Restore command id compared with wParam of WM_SYSCOMMAND in WndProc.
    /// </summary>
    private IntPtr SC_RESTORE = new IntPtr(0xF120);

    /// <summary>
    /// Reused for every wheel message to split wParam into words.
    /// </summary>
    private MainWindow.WParamUnion mwu = new MainWindow.WParamUnion { Number = 0 };

    private HwndSource hwndSource;

    [DllImport("user32.dll")]
    public static extern int GetWindowLong(IntPtr hwnd, int index);

    [DllImport("user32.dll")]
    public static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);



    /// <summary>
    /// Observes messages without handling them: handled is never set and zero is returned, so WPF
    /// still processes each one. The wheel zooms the preview by delta/2000 when the pointer is not
    /// over this window and nothing animates, so one notch of 120 adds 0.06, clamped to 0 to 1.
    /// </summary>
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {

      if (msg == WM_MOUSEWHEEL)
      {
        if (!this.IsMouseOver)
        {
          if (!IsAnimating)
          {
            this.mwu.Number = wParam.ToInt64();
            double zdelta = Framework.UI.FixedConvert.ToDouble(this.mwu.High) / 2000.0;

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
              MainPreview.ZoomLevel = Math.Max(0.0, Math.Min(1.0, (MainPreview.ZoomLevel + zdelta)));
              MainPreview.RequestZoomRefresh();
            }));
          }
        }
      }

      else if (msg == WM_PAINT)
      {
        // Paint and restore messages both trigger a zoom refresh of the preview on the dispatcher.
        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
        {
          MainPreview.RequestZoomRefresh();
        }));
      }

      else if ((msg == WM_SYSCOMMAND) && (wParam == SC_RESTORE))
      {
        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
        {
          MainPreview.RequestZoomRefresh();
        }));
      }

      return IntPtr.Zero;
    }





    /// <summary>
    /// Clears each thumb's image source before the thumbs themselves are removed from the bin.
    /// </summary>
    private void RemoveAnglesBinThumbs()
    {
      foreach (AngleThumb thumb in AnglesBin_stack.Children)
      {
        if (thumb != null)
        {
          thumb.Thumbnail.Source = null;

          thumb.MouseUp -= new MouseButtonEventHandler(this.AngleSelected);
        }
      }

      AnglesBin_stack.Children.Clear();
    }

    /// <summary>
    /// Unhooks the handlers SetUILayers attached, walking the same parent types and recursing into
    /// nested groups; shadow controls had none attached. Flare controls live in FlareStack and are
    /// handled by SetFlaresUI.
    /// </summary>
    private void RemoveUILayers(object parentobj)
    {
      if (parentobj != null)
      {
        StackPanel parent;
        if (parentobj.GetType() == typeof(LayerGroupControl))
        {
          parent = (parentobj as LayerGroupControl).AllChildren;
        }

        else
        {
          parent = parentobj as StackPanel;
        }

        for (int inum = 0; inum < parent.Children.Count; inum++)
        {
          if (parent.Children[inum].GetType() == typeof(MappingLayerGroupControl))
          {
            MappingLayerGroupControl lyr = parent.Children[inum] as MappingLayerGroupControl;
            lyr.PreviewMouseUp -= new MouseButtonEventHandler(UpdateThumbnailEvent);
            lyr.TargetUpdated -= LayerChanged;
            lyr.SourceUpdated -= LayerChanged;
          }

          else if (parent.Children[inum].GetType() == typeof(BoxLayerControl))
          {
            BoxLayerControl lyr = parent.Children[inum] as BoxLayerControl;
            lyr.PreviewMouseUp -= new MouseButtonEventHandler(UpdateThumbnailEvent);
            lyr.TargetUpdated -= LayerChanged;
            lyr.SourceUpdated -= LayerChanged;
          }

          else if (parent.Children[inum].GetType() == typeof(ImageLayerGroupControl))
          {
            ImageLayerGroupControl lyr = parent.Children[inum] as ImageLayerGroupControl;
            lyr.PreviewMouseUp -= new MouseButtonEventHandler(UpdateThumbnailEvent);
            lyr.TargetUpdated -= LayerChanged;
            lyr.SourceUpdated -= LayerChanged;
          }

          else if (parent.Children[inum].GetType() == typeof(LayerGroupControl))
          {
            LayerGroupControl lyr = parent.Children[inum] as LayerGroupControl;
            lyr.needredraw -= new EventHandler(RedrawPreviewEvent);
            lyr.parentnotify -= new RoutedEventHandler(HideGroupEvent);
            lyr.FadeIn -= new EventHandler(FadeInGroupEvent);
            lyr.FadeOut -= new EventHandler(FadeOutGroupEvent);
            RemoveUILayers(lyr);
          }
        }
      }
    }



    /// <summary>
    /// Rebuilds the export targets on every opening. Hosted mode first offers this machine, tagged
    /// with a marker, then each remote machine found on the network with a null Tag, which
    /// OnFileRender reads as a remote target.
    /// </summary>
    private void OnExportToLiveSubmenuOpened(object sender, RoutedEventArgs e)
    {
      MenuItem submenu = sender as MenuItem;
      if (submenu == null) { return; }
      submenu.Items.Clear();

      if (this.standalone == false)
      {
        MenuItem newmenu = new MenuItem();
        newmenu.Header = LocalizedString.GetStringResource("ThisMachine");
        newmenu.Tag = "###localmachine###";
        newmenu.Click += OnFileRender;
        submenu.Items.Add(newmenu);
      }


      // Start finding all NDI sources available; the machine names they report are offered as export targets.
      if (this._NdiFind == IntPtr.Zero)
      {
        InitRemoteIdentifySources();
      }

      UInt32 num_sources = 0;
      int source_t_size = 0;
      IntPtr actual_t_ptrs = IntPtr.Zero;
      if (this._NdiFind != IntPtr.Zero)
      {
        // The source list is a native array, so each entry is read at offset index times the
        // struct size.
        source_t_size = Marshal.SizeOf(typeof(ZennoNia.NDIlib.source_t));
        actual_t_ptrs = ZennoNia.NDIlib.find_get_current_sources(this._NdiFind, ref num_sources);
      }
      
      if (num_sources > 0)
      {
        if (this.standalone == false)
        {
          submenu.Items.Add(new Separator());
        }

        List<String> foundMachines = new List<String>();
        for (Int64 i = 0; i < num_sources; i++)
        {
          var source = (ZennoNia.NDIlib.source_t)Marshal.PtrToStructure(actual_t_ptrs + (Int32)(i * source_t_size), typeof(ZennoNia.NDIlib.source_t));
          string machinewithchannel = Framework.UI.Utf8.Utf8ToString(source.p_ndi_name);
          // Source names look like "MACHINE (channel)"; the part before " (" is kept once, so
          // "STUDIO-A (Out 1)" and "STUDIO-A (Out 2)" give one item. Names without " (" after the
          // first character are skipped.
          int baseIndex = machinewithchannel.IndexOf(" (");
          if (baseIndex > 0)
          {
            string machinename = machinewithchannel.Substring(0, baseIndex);
            if (!foundMachines.Contains(machinename))
            {
              foundMachines.Add(machinename);
              
              MenuItem newmenu = new MenuItem();
              newmenu.Header = machinename;
              newmenu.Tag = null;
              newmenu.Click += OnFileRender;
              submenu.Items.Add(newmenu);
            }
          }
        }
      }

      else
      {
        // With no sources, standalone shows a disabled notice; hosted mode keeps just the local
        // item.
        if (this.standalone == true)
        {
          MenuItem newmenu = new MenuItem();
          newmenu.Header = LocalizedString.GetStringResource("NoRemoteSystemsFound");
          newmenu.IsEnabled = false;
          submenu.Items.Add(newmenu);
        }
      }
    }


    /// <summary>
    /// Starts an export of every angle to the chosen target. Unregistered users outside developer
    /// mode are stopped first, unsaved changes are handled, the destination folder is prepared,
    /// then angle 0 is exported and ProgressUpdated continues the run.
    /// </summary>
    private void OnFileRender(object sender, RoutedEventArgs e)
    {
      MenuItem mitem = sender as MenuItem;
      if (mitem == null) { return; }


      if (Registration.GetRegistrationObject().IsDeveloperMode() == false && Registration.GetRegistrationObject().IsRegistered() == false)
      {
        OKDialog oKDialog1 = new OKDialog();
        oKDialog1.Dialog_Title.Content = (object)LocalizedString.GetStringResource("VseNotRegistered");
        oKDialog1.Dialog_Message.Text = (string)LocalizedString.GetStringResource("UntilRegisteredCommaExportWillBeDisabledPeriod");
        oKDialog1.Owner = (Window)this;
        ((Window)oKDialog1).ShowDialog();
        return;
      }


      // Unlike CheckForSave, both answers save here: DoSave saves with a name prompt and the other
      // answer saves under the current name; only a dialog that does not return true aborts.
      if (this.ProjectChanged == true)
      {
        SaveCheckDialog savecheck = new SaveCheckDialog();
        savecheck.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        bool? res = savecheck.ShowDialog();
        if (res == true)
        {
          if (savecheck.DoSave == true)
          {
            this.FileSaveProject(true);
          }

          else
          {
            this.FileSaveProject(false);
          }
        }

        else
        {
          return;
        }
      }

      remoteExportLoc = string.Empty;

      if (mitem.Tag == null)
      {
        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

        OKDialog contactingDialog = new OKDialog();
        contactingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        contactingDialog.Dialog_Title.Content = LocalizedString.GetStringResource("ContactingRemoteMachine");
        contactingDialog.Dialog_Message.Text = LocalizedString.GetStringResource("PleaseWaitEllipsis");
        contactingDialog.Button_1.Visibility = System.Windows.Visibility.Collapsed;
        contactingDialog.ShowActivated = true;
        contactingDialog.Owner = this;
        contactingDialog.Show();

        // The remote folder is \\machine\LiveSets\User\ followed by the name of the project's
        // folder: a project in ...\News\news.lsproj goes to \\machine\LiveSets\User\News\. A
        // missing LiveSets share or a failed create ends in an error dialog.
        string extraPath = Path.GetDirectoryName(ProjectName);
        extraPath = Path.GetFileName(extraPath);

        remoteExportLoc = @"\\" + mitem.Header?.ToString() + @"\LiveSets";
        bool failed = false;
        try
        {
          if (Directory.Exists(remoteExportLoc))
          {
            remoteExportLoc = remoteExportLoc + @"\User\" + extraPath + @"\";
            if (!Directory.Exists(remoteExportLoc))
            {
              try
              {
                Directory.CreateDirectory(remoteExportLoc);
              }
              catch
              {
                failed = true;
              }
            }
          }
          else
          {
            failed = true;
          }
        }
        catch
        {
          failed = true;
        }

        if (failed)
        {
          contactingDialog.Close();
          Mouse.OverrideCursor = null;
          remoteExportLoc = string.Empty;
          OKDialog okDialog = new OKDialog();
          okDialog.Owner = this;
          okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("Error");
          okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("CommunicationFailurePeriod");
          okDialog.ShowDialog();
          return;
        }

        contactingDialog.Close();
        Mouse.OverrideCursor = null;
      }

      else
      {
        if (!this.standalone)
        {
          // Hosted local export goes into User\<project name> under the first LiveSets folder,
          // created if needed.
          string exportdir = System.IO.Path.Combine(DirectoryProperties.GetFirstDirectory(Components.UI.Config.DirectoryProperties.ShortcutType.LIVESETS), "User\\");
          string checkname = Path.GetFileNameWithoutExtension(ProjectName);

          this.remoteExportLoc = System.IO.Path.Combine(exportdir, checkname);
          System.IO.Directory.CreateDirectory(this.remoteExportLoc);
        }
      }

      m_savedangle = SelectedAngle;
      m_currentangle = 0;

      // Input is blocked before the no-project check so the check's error path restores it
      // explicitly.
      this.IsHitTestVisible = false;
      this.Focusable = false;

      if (MainPreview.NumAngles() < 1)
      {
        OKDialog okDialog = new OKDialog();
        okDialog.Owner = this;
        okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("Error");
        okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("NoProjectLoadedPeriod");
        okDialog.ShowDialog();
        this.IsHitTestVisible = true;
        this.Focusable = true;
        MainPreview.RequestRefresh();
        this.Focus();
        return;
      }

      if (MainPreview.NumAngles() == 1)
      {
        this.OpenProgress("Exporting LiveSet", "Creating angle", true, false);
      }

      else
      {
        this.OpenProgress("Exporting LiveSet", "Creating \"" + MainPreview.Angle(0).Alias + "\" angle", true, false);
      }

      exportinprogress = true;

      // The first export is started from a background thread after 200 ms, through a synchronous
      // dispatcher call, so it runs on the UI thread after the current handler has returned.
      Thread thr = new Thread(() =>
      {
        Thread.Sleep(200);

        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
        {
          MainPreview.ExportLiveSet(0, remoteExportLoc);
        }));
      });

      thr.IsBackground = true;
      thr.Start();
    }



    /// <summary>
    /// Like OnFileRender, but first asks for installer settings in the Installer dialog and sets
    /// MakeInstaller, so finishing the last angle runs CompileInstaller. The project is saved under
    /// its current name, then angle 0 is exported to the default location.
    /// </summary>
    private void OnCreateInstaller(object sender, RoutedEventArgs e)
    {
      if (Registration.GetRegistrationObject().IsDeveloperMode() == false && Registration.GetRegistrationObject().IsRegistered() == false)
      {
        OKDialog oKDialog1 = new OKDialog();
        oKDialog1.Dialog_Title.Content = (object)LocalizedString.GetStringResource("VseNotRegistered");
        oKDialog1.Dialog_Message.Text = (string)LocalizedString.GetStringResource("UntilRegisteredCommaExportWillBeDisabledPeriod");
        oKDialog1.Owner = (Window)this;
        ((Window)oKDialog1).ShowDialog();
        return;
      }

      if (MainPreview.NumAngles() < 1)
      {
        OKDialog okDialog = new OKDialog();
        okDialog.Owner = this;
        okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("Error");
        okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("NoProjectLoadedPeriod");
        okDialog.ShowDialog();
        this.IsHitTestVisible = true;
        this.Focusable = true;
        MainPreview.RequestRefresh();
        this.Focus();
        return;
      }

      if (this.CheckForSave() == false)
      {
        return;
      }



      remoteExportLoc = string.Empty;

      Installer dialog = new Installer();
      dialog.Owner = this;
      dialog.LastInstallerDir = LastInstallerDir;
      dialog.InstallerEffectName = System.IO.Path.GetFileNameWithoutExtension(this.ProjectName);
      dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      dialog.ShowInTaskbar = false;
      dialog.ShowDialog();
      if (dialog.DialogResult != true)
      {
        return;
      }

      this.MakeInstaller = true;
      this.LastInstallerDir = dialog.LastInstallerDir;
      this.tempdir = dialog.tempdir;
      this.outputname = dialog.outputname;
      this.outputdirectory = dialog.outputdirectory;


      FileSaveProject(false);

      m_savedangle = SelectedAngle;
      m_currentangle = 0;

      if (MainPreview.NumAngles() == 1)
      {
        this.OpenProgress("Exporting LiveSet", "Creating angle", true, false);
      }

      else
      {
        this.OpenProgress("Exporting LiveSet", "Creating \"" + MainPreview.Angle(0).DisplayName + "\" angle", true, false);
      }

      exportinprogress = true;


      // Called from the UI thread, so this Invoke runs the export directly.
      Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
      {
        MainPreview.ExportLiveSet(0, remoteExportLoc);
      }));
    }

    /// <summary>
    /// Runs the same checks and Installer dialog for a named project without exporting anything or
    /// setting MakeInstaller; returns the chosen temporary folder, or null when blocked or
    /// cancelled.
    /// </summary>
    public string OpenInstallDialog(string projectName)
    {
      if (Registration.GetRegistrationObject().IsDeveloperMode() == false && Registration.GetRegistrationObject().IsRegistered() == false)
      {
        OKDialog oKDialog1 = new OKDialog();
        oKDialog1.Dialog_Title.Content = (object)LocalizedString.GetStringResource("VseNotRegistered");
        oKDialog1.Dialog_Message.Text = (string)LocalizedString.GetStringResource("UntilRegisteredCommaExportWillBeDisabledPeriod");
        oKDialog1.Owner = (Window)this;
        ((Window)oKDialog1).ShowDialog();
        return null;
      }

      if (this.CheckForSave() == false)
      {
        return null;
      }



      remoteExportLoc = string.Empty;

      Installer dialog = new Installer();
      dialog.Owner = this;
      dialog.LastInstallerDir = LastInstallerDir;
      dialog.InstallerEffectName = System.IO.Path.GetFileNameWithoutExtension(projectName);
      dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      dialog.ShowInTaskbar = false;
      dialog.ShowDialog();
      if (dialog.DialogResult != true)
      {
        return null;
      }

      this.LastInstallerDir = dialog.LastInstallerDir;
      this.tempdir = dialog.tempdir;
      this.outputname = dialog.outputname;
      this.outputdirectory = dialog.outputdirectory;
      return this.tempdir;
    }

    /// <summary>
    /// Ends an installer run with an error dialog; runs on the dispatcher so it can be called from
    /// the worker paths as well.
    /// </summary>
    private void ShowInstallerError()
    {
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
      {
        this.MakeInstaller = false;
        this.CloseProgressThread();
        Mouse.OverrideCursor = null;

        OKDialog okDialog = new OKDialog();
        okDialog.Dialog_Title.Content = LocalizedString.GetStringResource("CreationFailed");
        okDialog.Dialog_Message.Text = LocalizedString.GetStringResource("WereSorryCommaEhPeriodAnUnrecognizedErrorConditionPreventedTheInstallerFromBeingCreatedPeriod");
        okDialog.Owner = this;
        okDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        okDialog.ShowDialog();
      }));
    }


    /// <summary>
    /// Packages one already exported effect: the .liveset, the .png of the same name beside it and
    /// the folder of the same name are copied into tempdir\Effect\, then the installer compiler
    /// runs on InstallScript.iss. For Set.liveset that is Set.liveset, Set.png and Set\*.
    /// </summary>
    public void CreateEffectInstaller(string srcEffect)
    {
      CompilerProcess = null;

      this.exportinprogress = false;

      if (string.IsNullOrEmpty(this.tempdir))
      {
        this.ShowInstallerError();
        return;
      }

      string scriptfile = this.tempdir + @"\InstallScript.iss";
      if (!File.Exists(scriptfile))
      {
        this.ShowInstallerError();
        return;
      }

      string exportedfolder = Path.GetDirectoryName(srcEffect);
      string workingfolder = this.tempdir + @"\Effect\";

      try
      {
        if (!Directory.Exists(workingfolder))
        {
          Directory.CreateDirectory(workingfolder);
        }
      }

      catch
      {
        this.ShowInstallerError();
        return;
      }


      string liveset = Path.GetFileNameWithoutExtension(srcEffect);
      string png = Path.ChangeExtension(srcEffect, ".png");
      string liveSetPath = Path.Combine(exportedfolder, liveset);
      string instAngleFolder = Path.Combine(workingfolder, liveset);
      try
      {
        // These two copies do not overwrite, so files left in the Effect folder from an earlier
        // run make them throw and end in the error dialog.
        File.Copy(srcEffect, workingfolder + liveset + ".liveset");
        File.Copy(png, workingfolder + liveset + ".png");

        if (!Directory.Exists(instAngleFolder))
        {
          Directory.CreateDirectory(instAngleFolder);
        }

        string[] files = Directory.GetFiles(liveSetPath);

        foreach (string file in files)
        {
          string name = Path.GetFileName(file);
          string dest = Path.Combine(instAngleFolder, name);
          File.Copy(file, dest, true);
        }
      }

      catch
      {
        this.ShowInstallerError();
        return;
      }

      // The compiler is looked for in two places under the application folder; when neither has
      // it, the run ends with an error.
      string nt_InstallDir = @"C:\";
      DirectoryInfo ntinstallDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
      if (ntinstallDir != null)
      {
        nt_InstallDir = ntinstallDir.FullName + @"\";
      }

      string executable = Path.Combine(nt_InstallDir, @"Inno Setup\ISCC.exe");
      if (!File.Exists(executable))
      {
        executable = Path.Combine(nt_InstallDir, @"Extras\Inno Setup 5\ISCC.exe");
      }

      if (!File.Exists(executable))
      {
        this.ShowInstallerError();
        return;
      }


      // The script path is quoted so a folder name with spaces stays one argument.
      string fullargs = " " + ("\"" + scriptfile + "\"");
      // Waiting on the compiler happens on a background thread; CompilerProcess_Exited handles the
      // result because raising events is enabled.
      Thread thr = new Thread(() =>
      {
        CompilerProcess = new Process();
        CompilerProcess.StartInfo.Arguments = fullargs;
        CompilerProcess.StartInfo.FileName = executable;
        CompilerProcess.StartInfo.UseShellExecute = false;
        CompilerProcess.StartInfo.RedirectStandardOutput = false;
        CompilerProcess.StartInfo.RedirectStandardError = false;
        CompilerProcess.StartInfo.CreateNoWindow = true;
        CompilerProcess.Exited += new System.EventHandler(CompilerProcess_Exited);
        CompilerProcess.EnableRaisingEvents = true;

        CompilerProcess.Start();
        CompilerProcess.WaitForExit();
      });

      thr.IsBackground = true;
      thr.Start();
    }

    /// <summary>
    /// Gathers every exported angle from the project folder into tempdir\Effect and runs the
    /// installer compiler on InstallScript.iss. Files are named by angle alias, or by the project
    /// file name when there is only one angle: a single-angle News.lsproj gives News.LiveSet,
    /// News.png and folder News.
    /// </summary>
    private void CompileInstaller()
    {
      CompilerProcess = null;

      this.exportinprogress = false;

      if (string.IsNullOrEmpty(this.tempdir))
      {
        this.ShowInstallerError();
        return;
      }

      string scriptfile = this.tempdir + @"\InstallScript.iss";
      if (!File.Exists(scriptfile))
      {
        this.ShowInstallerError();
        return;
      }
      
      string exportedfolder = Path.GetDirectoryName(ProjectName);

      string workingfolder = this.tempdir + @"\Effect";

      try
      {
        if (!Directory.Exists(workingfolder))
        {
          Directory.CreateDirectory(workingfolder);
        }
      }

      catch
      {
        this.ShowInstallerError();
        return;
      }


      for (int i = 0; i < MainPreview.NumAngles(); i++)
      {
        VSEAngle ang = MainPreview.Angle(i);
        if (ang != null)
        {
          string ext = @"\" + ang.Alias;

          if (MainPreview.NumAngles() == 1)
          {
            ext = @"\" + Path.GetFileNameWithoutExtension(this.ProjectName);
          }

          string liveset = ext + ".LiveSet";
          string png = ext + ".png";
          
          try
          {
            // Non-overwriting copies: existing files in the Effect folder make them throw and end
            // the run with the error dialog.
            File.Copy(exportedfolder + liveset, workingfolder + liveset);
            File.Copy(exportedfolder + png, workingfolder + png);
            
            if (!Directory.Exists(workingfolder + ext))
            {
              Directory.CreateDirectory(workingfolder + ext);
            }

            string[] files = Directory.GetFiles(exportedfolder + ext);

            foreach (string file in files)
            {
              string name = Path.GetFileName(file);
              string dest = Path.Combine(workingfolder + ext, name);
              File.Copy(file, dest, true);
            }
          }

          catch
          {
            this.ShowInstallerError();
            return;
          }
        }
      }



      string nt_InstallDir = @"C:\";
      DirectoryInfo ntinstallDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
      if (ntinstallDir != null)
      {
        nt_InstallDir = ntinstallDir.FullName + @"\";
      }

      string executable = Path.Combine(nt_InstallDir, @"Inno Setup\ISCC.exe");
      if (!File.Exists(executable))
      {
        executable = Path.Combine(nt_InstallDir, @"Extras\Inno Setup 5\ISCC.exe");
      }

      if (!File.Exists(executable))
      {
        this.ShowInstallerError();
        return;
      }


      string fullargs = " " + ("\"" + scriptfile + "\"");

      // Thumb selection is cleared on the UI thread before the compiler starts;
      // CompilerProcess_Exited later reselects the saved angle.
      Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
      {
        foreach (AngleThumb ang in AnglesBin_stack.Children)
        {
          ang.Selected = false;
        }
      }));

      Thread thr = new Thread(() =>
      {
        CompilerProcess = new Process();
        CompilerProcess.StartInfo.Arguments = fullargs;
        CompilerProcess.StartInfo.FileName = executable;
        CompilerProcess.StartInfo.UseShellExecute = false;
        CompilerProcess.StartInfo.RedirectStandardOutput = false;
        CompilerProcess.StartInfo.RedirectStandardError = false;
        CompilerProcess.StartInfo.CreateNoWindow = true;
        CompilerProcess.Exited += new System.EventHandler(CompilerProcess_Exited);
        CompilerProcess.EnableRaisingEvents = true;

        CompilerProcess.Start();
        CompilerProcess.WaitForExit();
      });

      thr.IsBackground = true;
      thr.Start();
    }

    /// <summary>
    /// Raised off the UI thread when the compiler exits; a non-zero exit code counts as an error,
    /// and failing to read the code does not. The rest runs on the dispatcher and ends the export
    /// run the same way with or without an error.
    /// </summary>
    private void CompilerProcess_Exited(object sender, EventArgs e)
    {
      bool error = false;

      Process compile = sender as Process;
      if (compile != null)
      {
        try
        {
          error = (compile.ExitCode != 0);
        }
        catch { }
      }


      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
      {
        if (error == true)
        {
          this.ShowInstallerError();
        }

        this.MakeInstaller = false;
        AddMRUproject(ProjectName);
        if (AnglesBin_stack != null && AnglesBin_stack.Children.Count > 0)
        {
          foreach (AngleThumb ang in AnglesBin_stack.Children)
          {
            ang.Selected = false;
          }
          AngleSelected(AnglesBin_stack.Children[m_savedangle], new RoutedEventArgs());
        }
        this.CloseProgressThread();
        exportinprogress = false;
        MainPreview.FreeCompilers();
        Mouse.OverrideCursor = null;
      }));
    }



    private IntPtr retInt = IntPtr.Zero;

    private void OnBuyClicked(object sender, RoutedEventArgs e)
    {
      if (this.m_BrowserPopup == null || !this.m_BrowserPopup.IsActive)
      {
        m_BrowserPopup = new Browser_Dialog();
        m_BrowserPopup.Title = LocalizedString.GetStringResource("BuyVirtualSetEditorAscii8482");
        m_BrowserPopup.Topmost = false;
        m_BrowserPopup.Width = 800d;
        m_BrowserPopup.Height = 900d;
      }

      (this.m_BrowserPopup as Browser_Dialog).SetBrowserSource(new Uri("http://shop.example/vse"));
      m_BrowserPopup.Show();
    }

    private void OnMinimizeClicked(object sender, RoutedEventArgs e)
    {
      this.WindowState = System.Windows.WindowState.Minimized;
    }

    /// <summary>
    /// Mirrors the preview's animation state onto the live set combo on the UI thread.
    /// </summary>
    private void OnAnimatingChanged(object sender, EventArgs e)
    {
      if (MainPreview == null)
      {
        return;
      }

      Framework.UI.NetUtilities.BeginInvokeIfNecessary(() =>
      {
        if (MainPreview.IsAnimating())
        {
          _liveSetsCombo.IsAnimating = true;
        }
        else
        {
          _liveSetsCombo.IsAnimating = false;
        }
      });
    }


    /// <summary>
    /// Written by FileLoad on the UI thread and read by BeginLoad on the worker it starts.
    /// </summary>
    private String filetoload = String.Empty;



    /// <summary>
    /// Adds a new enabled flare layer for the given file to the current angle and a control for it;
    /// a null file or no current angle does nothing. With two existing flares the new one gets
    /// index 2 and the name "Flare (3)".
    /// </summary>
    private void AddFlare(FlareFile flareFile)
    {
      VSEAngle angle = this.MainPreview.CurrentAngle();

      if (flareFile != null && angle != null)
      {
        FlareLayer fl = new FlareLayer();

        fl.Index = angle.LensFlares.Count;
        fl.DisplayName = string.Format("Flare ({0})", fl.Index + 1);
        fl.Enabled = true;

        angle.LensFlares.Add(fl);

        FlareControl fc = new FlareControl();
        fc.FlaresLocation = m_flaresDir;
        fc.SetLayer(fl, MRUflares, HideGroupEvent, RemoveFlareEvent, FlareCloneEvent);
        fc.TargetUpdated += LayerChanged;
        fc.SourceUpdated += LayerChanged;

        this.FlareStack.Children.Add(fc);

        // this will initialize 'fc.FlareStyle'. it must happen after FlareStack.Add()
        fc.FlareStyle = flareFile;

        // this will initialize 'FlareFile.Expanded. it must happen after FlareStack.Add()
        fc.Expand(true);
      }
    }





    /// <summary>
    /// Standalone uses the Win32 open dialog in the flares folder, hosted mode the host browser; in
    /// both only the first chosen file is used. A file that fails to load as a flare leaves ff
    /// null, so AddFlare adds nothing and it is not added to the recent list.
    /// </summary>
    private void OnAddFlareClicked(object sender, RoutedEventArgs e)
    {
      if (standalone)
      {
        string filter = "VSE Lens Flare|*.flare";

        Action<List<string>> addFlares = delegate(List<string> openfiles)
        {
          FlareFile ff = null;

          if (openfiles.Count > 0)
          {
            try
            {
              ff = new FlareFile(openfiles.First());
              AddMRUflare(openfiles.First());
            }
            catch
            {
              ff = null;
            }
          }

          Mouse.OverrideCursor = null;
          AddFlare(ff);
        };

        Win32OpenFileDialogUtil.ShowOpenFileDialog("Select Lens Flare", m_flaresDir, filter, false,  addFlares,       null,                 null);
      }

      else
      {
        FlareFile ff = null;

        List<String> files = FileBrowserHelper.XDFileBrowserController.StartFileBrowser(this, System.Windows.Controls.SelectionMode.Single, DirectoryProperties.ShortcutType.VSE_FLARES, DirectoryProperties.ShortcutType.VSE_FLARES);
        foreach (string file in files)
        {
          try
          {
            ff = new FlareFile(file);
            AddMRUflare(file);
            break;
          }
          catch
          {
            ff = null;
            break;
          }
        }

        Mouse.OverrideCursor = null;
        AddFlare(ff);
      }
    }




    /// <summary>
    /// Creates the source finder once, with local sources excluded; when creation yields no handle,
    /// the export submenu tries again the next time it opens.
    /// </summary>
    private void InitRemoteIdentifySources()
    {
      if (_NdiFind == IntPtr.Zero)
      {
        ZennoNia.NDIlib.find_create_t find_create_desc = new ZennoNia.NDIlib.find_create_t()
        {
          p_groups = IntPtr.Zero,
          show_local_sources = false
        };

        this._NdiFind = ZennoNia.NDIlib.find_create_v2(ref find_create_desc);
      }
    }
  }
}
