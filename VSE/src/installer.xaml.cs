using Framework.UI.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using Components.UI.Config;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Components.UI.WindowedControls;
using Framework.UI.Graphics;

namespace VSE
{
    /// <summary>
    /// Interaction logic for Installer.xaml
    /// </summary>
    public partial class Installer : Window
    {
        // DEFAULT VALUES, NOT THE PROPERTY
        private const string DEF_COMPANY_NAME = "My Company";
        private const string DEF_EFFECT_NAME = "My Effect";
        private const string DEF_URL = "Your Url Here";
        private const string DEF_COPYRIGHT = "Your Copyright Here";
        /// <summary>
        /// The text "None" also marks "no custom file" for the license, background, icon and readme
        /// paths: the constructor normalizes some stored placeholder values to it, and the None and
        /// Default menu items reset to it.
        /// </summary>
        private const string DEF_EULA = "None";
        private const string DEF_BKG = "None";
        private const string DEF_ICON = "None";
        private const string DEF_README = "None";
        /// <summary>
        /// Cap on each recent-file list, applied only inside the AddMRU methods; the constructor
        /// adds every stored entry it finds without trimming.
        /// </summary>
        private const int MAXMRUinstaller = 6;

        /// <summary>
        /// Section name under which every setting and recent-file entry of this window is read in
        /// the constructor and written in InstallerWindow_Closing.
        /// </summary>
        private const string MODULESETTINGS = "VSE3_Settings";
        private const string RESOURCELOCATION = "VSE.Resources";
        /// <summary>
        /// Relative folder written unchanged into the generated script as the effect directory
        /// define.
        /// </summary>
        private const string EFFECTLOCATION = @"Effects\LiveSets";

        /// <summary>
        /// Each of these three commands is paired with a CanExecute handler that always allows it
        /// and an Executed handler that pastes its symbol into the text box that raised it.
        /// </summary>
        public static RoutedCommand InsertCopyright = new RoutedCommand();
        public static RoutedCommand InsertTrademark = new RoutedCommand();
        public static RoutedCommand InsertRegisteredTrademark = new RoutedCommand();

        /// <summary>
        /// Always enables the command; the Executed handler is what filters out sources that are
        /// not text boxes.
        /// </summary>
        private void InsertCopyrightCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void InsertCopyrightExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only continue it came from a TextBox
            if (e.OriginalSource == null || e.OriginalSource.GetType() != typeof(TextBox))
                return;

            // The exact-type test above already rejects anything that is not precisely a TextBox,
            // including derived box types, so the cast and null check here only guard the
            // conversion.
            var control = e.OriginalSource as TextBox;
            if (control == null)
                return;

            // Overwrites whatever the user had on the clipboard; the symbol stays there after the
            // paste.
            Clipboard.SetDataObject("©");
            control.Paste();

            // Marks the command handled so it stops routing further up the element tree.
            e.Handled = true;
        }

        private void InsertTrademarkCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void InsertTrademarkExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only continue it came from a TextBox
            if (e.OriginalSource == null || e.OriginalSource.GetType() != typeof(TextBox))
                return;

            var control = e.OriginalSource as TextBox;
            if (control == null)
                return;

            Clipboard.SetDataObject("™");
            control.Paste();

            e.Handled = true;
        }

        private void InsertRegisteredTrademarkCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void InsertRegisteredTrademarkExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only continue it came from a TextBox
            if (e.OriginalSource == null || e.OriginalSource.GetType() != typeof(TextBox))
                return;

            var control = e.OriginalSource as TextBox;
            if (control == null)
                return;

            Clipboard.SetDataObject("®");
            control.Paste();

            e.Handled = true;
        }

        #region Properties
        /// <summary>
        /// Registered under the name InstallerCompanyName, the same as its CLR wrapper, so a
        /// binding path by that name reaches this property; starts at DEF_COMPANY_NAME until a
        /// stored value replaces it.
        /// </summary>
        public static readonly DependencyProperty CompanyNameProperty = DependencyProperty.Register("InstallerCompanyName", typeof(string),
            typeof(Installer), new PropertyMetadata(DEF_COMPANY_NAME));

        /// <summary>
        /// Checked in Create_Button_Click for characters invalid in file names and written into the
        /// script as the publisher define.
        /// </summary>
        public string InstallerCompanyName
        {
            get { return (string)GetValue(CompanyNameProperty); }
            set { SetValue(CompanyNameProperty, value); }
        }

        public static readonly DependencyProperty EffectNameProperty = DependencyProperty.Register("InstallerEffectName", typeof(string),
            typeof(Installer), new PropertyMetadata(DEF_EFFECT_NAME));

        /// <summary>
        /// Written into the script twice, as both the app name and the version name defines.
        /// </summary>
        public string InstallerEffectName
        {
            get { return (string)GetValue(EffectNameProperty); }
            set { SetValue(EffectNameProperty, value); }
        }

        public static readonly DependencyProperty InstallerURLProperty = DependencyProperty.Register("InstallerURL", typeof(string),
            typeof(Installer), new PropertyMetadata(DEF_URL));

        /// <summary>
        /// Written as-is into the script's URL define; no format check is made on it.
        /// </summary>
        public string InstallerURL
        {
            get { return (string)GetValue(InstallerURLProperty); }
            set { SetValue(InstallerURLProperty, value); }
        }

        public static readonly DependencyProperty InstallerCopyrightProperty = DependencyProperty.Register("InstallerCopyright", typeof(string),
            typeof(Installer), new PropertyMetadata(DEF_COPYRIGHT));

        /// <summary>
        /// Restored in the constructor and saved on closing under the same key name as the
        /// property.
        /// </summary>
        public string InstallerCopyright
        {
            get { return (string)GetValue(InstallerCopyrightProperty); }
            set { SetValue(InstallerCopyrightProperty, value); }
        }

        public static readonly DependencyProperty InstallerEULAProperty = DependencyProperty.Register("InstallerEULA", typeof(string),
            typeof(Installer), new PropertyMetadata(DEF_EULA));

        /// <summary>
        /// Path of the license file, or "None"; Create_Button_Click only reads it when
        /// InstallerDefaultEULA is false.
        /// </summary>
        public string InstallerEULA
        {
            get { return (string)GetValue(InstallerEULAProperty); }
            set { SetValue(InstallerEULAProperty, value); }
        }

        public static readonly DependencyProperty InstallerDefaultEULAProperty = DependencyProperty.Register("InstallerDefaultEULA", typeof(bool),
            typeof(Installer), new PropertyMetadata(true));

        /// <summary>
        /// True means no custom license: Create_Button_Click skips the copy and writes no license
        /// define. Browse and recent-menu picks set it false, and the None item sets it back to
        /// true.
        /// </summary>
        public bool InstallerDefaultEULA
        {
            get { return (bool)GetValue(InstallerDefaultEULAProperty); }
            set { SetValue(InstallerDefaultEULAProperty, value); }
        }

        public static readonly DependencyProperty InstallerBackgroundProperty = DependencyProperty.Register("InstallerBackground", typeof(string),
            typeof(Installer), new PropertyMetadata(DEF_BKG));

        /// <summary>
        /// Path of the background bitmap, or "None"; only read when InstallerDefaultBackground is
        /// false.
        /// </summary>
        public string InstallerBackground
        {
            get { return (string)GetValue(InstallerBackgroundProperty); }
            set { SetValue(InstallerBackgroundProperty, value); }
        }

        public static readonly DependencyProperty InstallerDefaultBackgroundProperty = DependencyProperty.Register("InstallerDefaultBackground", typeof(bool),
            typeof(Installer), new PropertyMetadata(true));

        /// <summary>
        /// When false, the bitmap is copied as InstallerBackground.bmp and the script gets the
        /// custom background define.
        /// </summary>
        public bool InstallerDefaultBackground
        {
            get { return (bool)GetValue(InstallerDefaultBackgroundProperty); }
            set { SetValue(InstallerDefaultBackgroundProperty, value); }
        }

        public static readonly DependencyProperty InstallerIconProperty = DependencyProperty.Register("InstallerIcon", typeof(string),
            typeof(Installer), new PropertyMetadata(DEF_ICON));

        /// <summary>
        /// Path of the icon file, or "None"; only read when InstallerDefaultIcon is false.
        /// </summary>
        public string InstallerIcon
        {
            get { return (string)GetValue(InstallerIconProperty); }
            set { SetValue(InstallerIconProperty, value); }
        }

        public static readonly DependencyProperty InstallerDefaultIconProperty = DependencyProperty.Register("InstallerDefaultIcon", typeof(bool),
            typeof(Installer), new PropertyMetadata(true));

        /// <summary>
        /// When false, the icon is copied as InstallIcon.ico and the script gets the icon define.
        /// </summary>
        public bool InstallerDefaultIcon
        {
            get { return (bool)GetValue(InstallerDefaultIconProperty); }
            set { SetValue(InstallerDefaultIconProperty, value); }
        }


        public static readonly DependencyProperty InstallerReadMeProperty = DependencyProperty.Register("InstallerReadMe", typeof(string),
            typeof(Installer), new PropertyMetadata(DEF_README));

        /// <summary>
        /// Path of the readme file, or "None"; only read when InstallerDefaultReadMe is false.
        /// </summary>
        public string InstallerReadMe
        {
            get { return (string)GetValue(InstallerReadMeProperty); }
            set { SetValue(InstallerReadMeProperty, value); }
        }

        public static readonly DependencyProperty InstallerDefaultReadMeProperty = DependencyProperty.Register("InstallerDefaultReadMe", typeof(bool),
            typeof(Installer), new PropertyMetadata(true));

        /// <summary>
        /// When false, the readme is copied under its own name and the script gets the readme
        /// define.
        /// </summary>
        public bool InstallerDefaultReadMe
        {
            get { return (bool)GetValue(InstallerDefaultReadMeProperty); }
            set { SetValue(InstallerDefaultReadMeProperty, value); }
        }
        #endregion

        /// <summary>
        /// Collects the keys of every entry in the assembly's resource sets for the current
        /// culture. Each manifest resource name is opened as a resource base name; any that cannot
        /// be read as a resource set throws and is skipped by the empty catch, so the result holds
        /// only keys from readable sets and may be empty.
        /// </summary>
        private static List<string> GetResourceNames()
        {
            List<string> names = new List<string>();
            foreach (string resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                ResourceManager manager = new ResourceManager(resourceName, Assembly.GetExecutingAssembly());
                try
                {
                    // With createIfNotExists and tryParents both true, a missing culture-specific
                    // set falls back through parent cultures before throwing.
                    foreach (DictionaryEntry entry in manager.GetResourceSet(CultureInfo.CurrentCulture, true, true))
                        names.Add((string)entry.Key);
                }
                catch
                { }
                // Runs after both success and a swallowed failure, releasing whatever sets this
                // manager opened for the name.
                manager.ReleaseAllResources();
            }
            return names;
        }

        #region MRU
        /// <summary>
        /// Recent-file lists, front entry most recent once any AddMRU call has run. Filled from
        /// settings in the constructor, rebuilt into their submenus each time one opens, and
        /// written back by index when the window closes.
        /// </summary>
        public ObservableCollection<String> MRUeula = new ObservableCollection<string>();
        public ObservableCollection<String> MRUreadme = new ObservableCollection<string>();
        public ObservableCollection<String> MRUbackground = new ObservableCollection<string>();
        public ObservableCollection<String> MRUicon = new ObservableCollection<string>();
        #endregion

        public string LastInstallerDir = string.Empty;
        /// <summary>
        /// Text of the embedded script template, appended after the generated defines; stays empty
        /// if the resource is empty.
        /// </summary>
        private string InstallerTemplate = string.Empty;
        /// <summary>
        /// Set by Create_Button_Click to a new GUID-named folder under the user temp path, which
        /// receives the copied files, the script and an Effect subfolder.
        /// </summary>
        public string tempdir = string.Empty;
        /// <summary>
        /// Replaced by the base name, without extension, picked in the save dialog; the script is
        /// only written after a successful pick, so this initial value never reaches it.
        /// </summary>
        public string outputname = "Installer.exe";
        /// <summary>
        /// Start folder for the save dialog; restored from settings only if that folder still
        /// exists, updated on each successful save pick and saved on close.
        /// </summary>
        public string outputdirectory = "c:\\";

        #region Constructor
        /// <summary>
        /// Reads the template, restores the recent lists and settings, and finally shows the
        /// current file choices in the menu headers. InitializeComponent must run first because the
        /// header assignments and the TitleBar hookup use elements it creates.
        /// </summary>
        public Installer()
        {
            InitializeComponent();

            // The title bar and the header border both start DragMove on a left-button press.
            // DragMove is valid only while the left button is down.
            TitleBar.MouseLeftButtonDown += delegate { DragMove(); };

            // Read the installer template from embedded resource
            try
            {
                // GetManifestResourceStream returns null when the name is not found; the
                // StreamReader constructor then throws ArgumentNullException, which lands in the
                // catch below.
                using (StreamReader InstallerTemplateReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(@"VSE.Resources.InstallerTemplate.iss")))
                {
                    // Peek returns -1 on an empty stream, leaving InstallerTemplate empty.
                    if (InstallerTemplateReader.Peek() != -1)
                        InstallerTemplate = InstallerTemplateReader.ReadToEnd();
                }
            }
            catch
            {
                // A window cannot be closed before it is shown, so it closes as soon as the
                // caller's ShowDialog has loaded it, with no DialogResult.
                this.Loaded += delegate { this.Close(); };
            }

            #region MRU
            // Reads RecentEula0, RecentEula1 and so on until the first missing or empty key.
            // Entries whose file no longer exists are skipped without stopping the scan; for
            // example, keys 0 and 2 holding existing files, key 1 a deleted file and key 3 empty
            // give a list of two.
            int i = 0;
            bool fin = true;
            string itemstr;
            while (fin)
            {
                itemstr = UserHandler.GetUserHandler().GetAttribute("RecentEula" + i.ToString(), MODULESETTINGS);

                if (itemstr == null || itemstr == String.Empty)
                    fin = false;
                else if (File.Exists(itemstr))
                {
                    //make sure filename is properly formatted with root dir
                    itemstr = Path.GetDirectoryName(itemstr) + @"\" + Path.GetFileName(itemstr);
                    // Duplicates are dropped by exact, case-sensitive string comparison on the
                    // rebuilt path.
                    if (!MRUeula.Contains(itemstr))
                        MRUeula.Add(itemstr);
                }
                i++;
            }

            // Same scan as above for the readme list.
            i = 0;
            fin = true;
            while (fin)
            {
                itemstr = UserHandler.GetUserHandler().GetAttribute("RecentReadme" + i.ToString(), MODULESETTINGS);

                if (itemstr == null || itemstr == String.Empty)
                    fin = false;
                else if (File.Exists(itemstr))
                {
                    //make sure filename is properly formatted with root dir
                    itemstr = Path.GetDirectoryName(itemstr) + @"\" + Path.GetFileName(itemstr);
                    if (!MRUreadme.Contains(itemstr))
                        MRUreadme.Add(itemstr);
                }
                i++;
            }

            // Same scan as above for the background list.
            i = 0;
            fin = true;
            while (fin)
            {
                itemstr = UserHandler.GetUserHandler().GetAttribute("RecentBackground" + i.ToString(), MODULESETTINGS);

                if (itemstr == null || itemstr == String.Empty)
                    fin = false;
                else if (File.Exists(itemstr))
                {
                    //make sure filename is properly formatted with root dir
                    itemstr = Path.GetDirectoryName(itemstr) + @"\" + Path.GetFileName(itemstr);
                    if (!MRUbackground.Contains(itemstr))
                        MRUbackground.Add(itemstr);
                }
                i++;
            }

            // Same scan as above for the icon list.
            i = 0;
            fin = true;
            while (fin)
            {
                itemstr = UserHandler.GetUserHandler().GetAttribute("RecentIcon" + i.ToString(), MODULESETTINGS);

                if (itemstr == null || itemstr == String.Empty)
                    fin = false;
                else if (File.Exists(itemstr))
                {
                    //make sure filename is properly formatted with root dir
                    itemstr = Path.GetDirectoryName(itemstr) + @"\" + Path.GetFileName(itemstr);
                    if (!MRUicon.Contains(itemstr))
                        MRUicon.Add(itemstr);
                }
                i++;
            }
            #endregion

            #region Settings
            // Each text setting overrides its default only when stored non-empty, so a blank saved
            // value brings the default back.
            string settingitem = UserHandler.GetUserHandler().GetAttribute("InstallerCompanyName", MODULESETTINGS);
            if (!string.IsNullOrEmpty(settingitem))
                InstallerCompanyName = settingitem;

            settingitem = UserHandler.GetUserHandler().GetAttribute("InstallerEffectName", MODULESETTINGS);
            if (!string.IsNullOrEmpty(settingitem))
                InstallerEffectName = settingitem;

            settingitem = UserHandler.GetUserHandler().GetAttribute("InstallerURL", MODULESETTINGS);
            if (!string.IsNullOrEmpty(settingitem))
                InstallerURL = settingitem;

            settingitem = UserHandler.GetUserHandler().GetAttribute("InstallerCopyright", MODULESETTINGS);
            if (!string.IsNullOrEmpty(settingitem))
                InstallerCopyright = settingitem;

            settingitem = UserHandler.GetUserHandler().GetAttribute("InstallerEULA", MODULESETTINGS);
            if (!string.IsNullOrEmpty(settingitem))
                InstallerEULA = settingitem;

            // Turns the placeholder texts "none" and "select file", in any letter case, into the
            // "None" sentinel.
            if (InstallerEULA.ToLower() == "none" || InstallerEULA.ToLower() == "select file")
                InstallerEULA = "None";

            bool setting;
            // TryParse fails on a missing or non-boolean value, leaving the default of true in
            // place.
            if (bool.TryParse(UserHandler.GetUserHandler().GetAttribute("InstallerDefaultEULA", MODULESETTINGS), out setting))
                InstallerDefaultEULA = setting;

            settingitem = UserHandler.GetUserHandler().GetAttribute("InstallerBackground", MODULESETTINGS);
            if (!string.IsNullOrEmpty(settingitem))
                InstallerBackground = settingitem;

            // Unlike the license check, this one matches "default" instead of "none"; a stored
            // "None" already equals the sentinel and passes through unchanged.
            if (InstallerBackground.ToLower() == "default" || InstallerBackground.ToLower() == "select file")
                InstallerBackground = "None";

            if (bool.TryParse(UserHandler.GetUserHandler().GetAttribute("InstallerDefaultBackground", MODULESETTINGS), out setting))
                InstallerDefaultBackground = setting;

            settingitem = UserHandler.GetUserHandler().GetAttribute("InstallerIcon", MODULESETTINGS);
            if (!string.IsNullOrEmpty(settingitem))
                InstallerIcon = settingitem;

            if (InstallerIcon.ToLower() == "default" || InstallerIcon.ToLower() == "select file")
                InstallerIcon = "None";

            if (bool.TryParse(UserHandler.GetUserHandler().GetAttribute("InstallerDefaultIcon", MODULESETTINGS), out setting))
                InstallerDefaultIcon = setting;

            settingitem = UserHandler.GetUserHandler().GetAttribute("InstallerReadMe", MODULESETTINGS);
            if (!string.IsNullOrEmpty(settingitem))
                InstallerReadMe = settingitem;

            if (InstallerReadMe.ToLower() == "default" || InstallerReadMe.ToLower() == "select file")
                InstallerReadMe = "None";

            if (bool.TryParse(UserHandler.GetUserHandler().GetAttribute("InstallerDefaultReadMe", MODULESETTINGS), out setting))
                InstallerDefaultReadMe = setting;

            // A stored output folder is used only if it still exists; otherwise the field keeps
            // its initial value.
            settingitem = UserHandler.GetUserHandler().GetAttribute("InstallerOutputDir", MODULESETTINGS);
            if (!string.IsNullOrEmpty(settingitem) && Directory.Exists(settingitem))
                outputdirectory = settingitem;

            #endregion

            // Headers show the full stored path or "None" here, whereas the browse and recent-pick
            // handlers show only the file name.
            EulaFileMenu.Header = InstallerEULA;
            BackgroundFileMenu.Header = InstallerBackground;
            IconFileMenu.Header = InstallerIcon;
            ReadmeFileMenu.Header = InstallerReadMe;
        }
        #endregion

        #region MRU
        /// <summary>
        /// Moves or inserts the path at index 0 and then trims the tail to MAXMRUinstaller entries.
        /// With a full list of six, a new path goes in front, the count becomes seven and the
        /// oldest entry is dropped; re-adding a path already present only moves it to the front.
        /// </summary>
        public void AddMRUeula(string filename)
        {
            if (MRUeula.Contains(filename))
                MRUeula.Remove(filename);
            MRUeula.Insert(0, filename);
            while (MRUeula.Count > MAXMRUinstaller)
                MRUeula.Remove(MRUeula.Last());
        }
        /// <summary>
        /// Same move-to-front and trim as AddMRUeula, for the readme list.
        /// </summary>
        public void AddMRUreadme(string filename)
        {
            if (MRUreadme.Contains(filename))
                MRUreadme.Remove(filename);
            MRUreadme.Insert(0, filename);
            while (MRUreadme.Count > MAXMRUinstaller)
                MRUreadme.Remove(MRUreadme.Last());
        }
        /// <summary>
        /// Same move-to-front and trim as AddMRUeula, for the background list.
        /// </summary>
        public void AddMRUbackground(string filename)
        {
            if (MRUbackground.Contains(filename))
                MRUbackground.Remove(filename);
            MRUbackground.Insert(0, filename);
            while (MRUbackground.Count > MAXMRUinstaller)
                MRUbackground.Remove(MRUbackground.Last());
        }
        /// <summary>
        /// Same move-to-front and trim as AddMRUeula, for the icon list.
        /// </summary>
        public void AddMRUicon(string filename)
        {
            if (MRUicon.Contains(filename))
                MRUicon.Remove(filename);
            MRUicon.Insert(0, filename);
            while (MRUicon.Count > MAXMRUinstaller)
                MRUicon.Remove(MRUicon.Last());
        }

        #endregion
        #region Clickers
        /// <summary>
        /// Handles only the None item of the license menu, resetting the path to the sentinel and
        /// the default flag to true; clicks from any other item do nothing here.
        /// </summary>
        private void EulaFileClick(Object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null) return;

            if (item.Name == "EulaNoneItem")
            {
                InstallerEULA = "None";
                EulaFileMenu.Header = InstallerEULA;
                InstallerDefaultEULA = true;
                return;
            }
        }
        /// <summary>
        /// Same reset for the background menu's Default item, which also stores "None".
        /// </summary>
        private void BackgroundFileClick(Object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null) return;

            if (item.Name == "BackgroundDefaultItem")
            {
                InstallerBackground = "None";
                BackgroundFileMenu.Header = InstallerBackground;
                InstallerDefaultBackground = true;
                return;
            }
        }
        /// <summary>
        /// Same reset for the readme menu's Default item.
        /// </summary>
        private void ReadmeFileClick(Object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null) return;

            if (item.Name == "ReadmeDefaultItem")
            {
                InstallerReadMe = "None";
                ReadmeFileMenu.Header = InstallerReadMe;
                InstallerDefaultReadMe = true;
                return;
            }
        }
        /// <summary>
        /// Same reset for the icon menu's Default item.
        /// </summary>
        private void IconFileClick(Object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null) return;

            if (item.Name == "IconDefaultItem")
            {
                InstallerIcon = "None";
                IconFileMenu.Header = InstallerIcon;
                InstallerDefaultIcon = true;
                return;
            }
        }

        /// <summary>
        /// Opens a file dialog filtered to .rtf and .txt files and applies the pick inside the
        /// callback, which also records it in the recent list and updates the header.
        /// </summary>
        private void EulaBrowseClick(object sender, RoutedEventArgs e)
        {
            string FilterString = "Rich Text Files|*.rtf|Text Files|*.txt";

            Action<List<string>> FilesOpenedCallback = files =>
            {
                if (files.Count > 0)// if a file was not selected the result is an empty list
                {
                    // Only the first returned path is used; the header shows just its file name.
                    InstallerEULA = files.First();
                    InstallerDefaultEULA = false;
                    AddMRUeula(InstallerEULA);

                    EulaFileMenu.Header = System.IO.Path.GetFileName(InstallerEULA);
                }

                // Runs even when nothing was picked, so any override cursor is cleared either way.
                Mouse.OverrideCursor = null;
            };

            // Display the FileOpen/Browse dialog
            Win32OpenFileDialogUtil.ShowOpenFileDialog("Open", null, FilterString, false, FilesOpenedCallback, null, this);
        }

        /// <summary>
        /// Same flow as EulaBrowseClick for the readme, with the same .rtf and .txt filter.
        /// </summary>
        private void ReadmeBrowseClick(object sender, RoutedEventArgs e)
        {
            string FilterString = "Rich Text Files|*.rtf|Text Files|*.txt";
            
            Action<List<string>> FilesOpenedCallback = files =>
            {
                if (files.Count > 0)// if a file was not selected the result is an empty list
                {
                    InstallerReadMe = files.First();
                    InstallerDefaultReadMe = false;
                    AddMRUreadme(InstallerReadMe);

                    ReadmeFileMenu.Header = System.IO.Path.GetFileName(InstallerReadMe);
                }

                Mouse.OverrideCursor = null;
            };

            // Display the FileOpen/Browse dialog
            Win32OpenFileDialogUtil.ShowOpenFileDialog("Open", null, FilterString, false, FilesOpenedCallback, null, this);
        }

        /// <summary>
        /// Same flow as EulaBrowseClick for the icon, filtered to .ico files.
        /// </summary>
        private void IconBrowseClick(object sender, RoutedEventArgs e)
        {
            string FilterString = "Icon Files|*.ico";

            Action<List<string>> FilesOpenedCallback = files =>
            {
                if (files.Count > 0)// if a file was not selected the result is an empty list
                {
                    InstallerIcon = files.First();
                    InstallerDefaultIcon = false;
                    AddMRUicon(InstallerIcon);

                    IconFileMenu.Header = System.IO.Path.GetFileName(InstallerIcon);
                }

                Mouse.OverrideCursor = null;
            };

            // Display the FileOpen/Browse dialog
            Win32OpenFileDialogUtil.ShowOpenFileDialog("Open", null, FilterString, false, FilesOpenedCallback, null, this);
        }

        /// <summary>
        /// Same flow as EulaBrowseClick for the background, filtered to .bmp files.
        /// </summary>
        private void BackgroundBrowseClick(object sender, RoutedEventArgs e)
        {

            string FilterString = "Bitmap Image|*.bmp";

            Action<List<string>> FilesOpenedCallback = files =>
            {
                if (files.Count > 0)// if a file was not selected the result is an empty list
                {
                    InstallerBackground = files.First();
                    InstallerDefaultBackground = false;
                    AddMRUbackground(InstallerBackground);

                    BackgroundFileMenu.Header = System.IO.Path.GetFileName(InstallerBackground);
                }
                Mouse.OverrideCursor = null;
            };

            // Display the FileOpen/Browse dialog
            Win32OpenFileDialogUtil.ShowOpenFileDialog("Open", null, FilterString, false, FilesOpenedCallback, null, this);
        }
        /// <summary>
        /// Applies the full path that EulaRecentMenu_SubmenuOpened stored in the clicked item's Tag
        /// and moves it to the front of the list. The file is not rechecked here;
        /// Create_Button_Click reports it if it has gone missing.
        /// </summary>
        private void EulaRecentMenu_Click(Object sender, RoutedEventArgs e)
        {
            var menu = sender as MenuItem;
            if (menu == null) return;
            if (menu.Tag != null && (menu.Tag as string) != String.Empty)
            {
                InstallerEULA = menu.Tag as string;
                InstallerDefaultEULA = false;
                AddMRUeula(InstallerEULA);

                EulaFileMenu.Header = System.IO.Path.GetFileName(InstallerEULA);
            }
        }

        /// <summary>
        /// Same as EulaRecentMenu_Click, for the background list.
        /// </summary>
        private void BackgroundRecentMenu_Click(Object sender, RoutedEventArgs e)
        {
            var menu = sender as MenuItem;
            if (menu == null) return;
            if (menu.Tag != null && (menu.Tag as string) != String.Empty)
            {
                InstallerBackground = menu.Tag as string;
                InstallerDefaultBackground = false;
                AddMRUbackground(InstallerBackground);

                BackgroundFileMenu.Header = System.IO.Path.GetFileName(InstallerBackground);
            }
        }
        /// <summary>
        /// Same as EulaRecentMenu_Click, for the icon list.
        /// </summary>
        private void IconRecentMenu_Click(Object sender, RoutedEventArgs e)
        {
            var menu = sender as MenuItem;
            if (menu == null) return;
            if (menu.Tag != null && (menu.Tag as string) != String.Empty)
            {
                InstallerIcon = menu.Tag as string;
                InstallerDefaultIcon = false;
                AddMRUicon(InstallerIcon);

                IconFileMenu.Header = System.IO.Path.GetFileName(InstallerIcon);
            }
        }
        /// <summary>
        /// Same as EulaRecentMenu_Click, for the readme list.
        /// </summary>
        private void ReadmeRecentMenu_Click(Object sender, RoutedEventArgs e)
        {
            var menu = sender as MenuItem;
            if (menu == null) return;
            if (menu.Tag != null && (menu.Tag as string) != String.Empty)
            {
                InstallerReadMe = menu.Tag as string;
                InstallerDefaultReadMe = false;
                AddMRUreadme(InstallerReadMe);

                ReadmeFileMenu.Header = System.IO.Path.GetFileName(InstallerReadMe);
            }
        }

        /// <summary>
        /// Rebuilds the submenu from MRUeula each time it opens, so picks made since the last
        /// opening appear in the new order. An empty list yields a single disabled item with
        /// localized text.
        /// </summary>
        private void EulaRecentMenu_SubmenuOpened(Object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            mi.Items.Clear(); // being clever
            if (MRUeula.Count < 1)
            {
                MenuItem submenu = new MenuItem();
                submenu.Header = LocalizedString.GetStringResource("NoRecentItems");
                submenu.IsEnabled = false;
                mi.Items.Add(submenu);
            }
            else
            {
                foreach (String file in MRUeula)
                {
                    // The label is built from the last two folder names and the file name without
                    // extension. For C:\Prod\Cat\license.rtf: tempstr is C:\Prod\Cat, catstr is
                    // Cat, prodstr is Prod, and the label is Prod\Cat\license. A folder name
                    // containing a dot loses its last dot and the text after it.
                    string tempstr = Path.GetDirectoryName(file);
                    string catstr = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(file));
                    string prodstr = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(tempstr));
                    string filestr = Path.GetFileNameWithoutExtension(file);

                    MenuItem submenu = new MenuItem();
                    submenu.Header = prodstr + @"\" + catstr + @"\" + filestr;
                    // The full path travels in Tag; the click handler reads it from there instead
                    // of from the shortened label.
                    submenu.Tag = file;
                    submenu.Click += EulaRecentMenu_Click;
                    mi.Items.Add(submenu);
                }
            }
        }
        /// <summary>
        /// Same rebuild as the license submenu, from MRUbackground.
        /// </summary>
        private void BackgroundRecentMenu_SubmenuOpened(Object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            mi.Items.Clear(); // being clever
            if (MRUbackground.Count < 1)
            {
                MenuItem submenu = new MenuItem();
                submenu.Header = LocalizedString.GetStringResource("NoRecentItems");
                submenu.IsEnabled = false;
                mi.Items.Add(submenu);
            }
            else
            {
                foreach (String file in MRUbackground)
                {
                    string tempstr = Path.GetDirectoryName(file);
                    string catstr = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(file));
                    string prodstr = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(tempstr));
                    string filestr = Path.GetFileNameWithoutExtension(file);

                    MenuItem submenu = new MenuItem();
                    submenu.Header = prodstr + @"\" + catstr + @"\" + filestr;
                    submenu.Tag = file;
                    submenu.Click += BackgroundRecentMenu_Click;
                    mi.Items.Add(submenu);
                }
            }
        }

        /// <summary>
        /// Same rebuild as the license submenu, from MRUicon.
        /// </summary>
        private void IconRecentMenu_SubmenuOpened(Object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            mi.Items.Clear(); // being clever
            if (MRUicon.Count < 1)
            {
                MenuItem submenu = new MenuItem();
                submenu.Header = LocalizedString.GetStringResource("NoRecentItems");
                submenu.IsEnabled = false;
                mi.Items.Add(submenu);
            }
            else
            {
                foreach (String file in MRUicon)
                {
                    string tempstr = Path.GetDirectoryName(file);
                    string catstr = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(file));
                    string prodstr = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(tempstr));
                    string filestr = Path.GetFileNameWithoutExtension(file);

                    MenuItem submenu = new MenuItem();
                    submenu.Header = prodstr + @"\" + catstr + @"\" + filestr;
                    submenu.Tag = file;
                    submenu.Click += IconRecentMenu_Click;
                    mi.Items.Add(submenu);
                }
            }
        }

        /// <summary>
        /// Same rebuild as the license submenu, from MRUreadme.
        /// </summary>
        private void ReadmeRecentMenu_SubmenuOpened(Object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            mi.Items.Clear(); // being clever
            if (MRUreadme.Count < 1)
            {
                MenuItem submenu = new MenuItem();
                submenu.Header = LocalizedString.GetStringResource("NoRecentItems");
                submenu.IsEnabled = false;
                mi.Items.Add(submenu);
            }
            else
            {
                foreach (String file in MRUreadme)
                {
                    string tempstr = Path.GetDirectoryName(file);
                    string catstr = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(file));
                    string prodstr = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(tempstr));
                    string filestr = Path.GetFileNameWithoutExtension(file);

                    MenuItem submenu = new MenuItem();
                    submenu.Header = prodstr + @"\" + catstr + @"\" + filestr;
                    submenu.Tag = file;
                    submenu.Click += ReadmeRecentMenu_Click;
                    mi.Items.Add(submenu);
                }
            }
        }
        #endregion
        #region OKandCancel
        /// <summary>
        /// Returns false to a ShowDialog caller and closes without staging anything.
        /// </summary>
        private void X_Gadget_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Stages everything the installer build needs, in this order: company name check, temp
        /// folder, each optional file, output path, script, and an Effect subfolder. Any failure or
        /// cancel returns early with the window still open and anything already copied left in the
        /// temp folder; only full success sets DialogResult true.
        /// </summary>
        private void Create_Button_Click(object sender, RoutedEventArgs e)
        {
            // Rejects a company name containing any character in GetInvalidFileNameChars, such as
            // * or ?, before anything is written to disk.
            if (InstallerCompanyName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                OKDialog dialog = new OKDialog();
                dialog.Dialog_Title.Content = LocalizedString.GetStringResource("InvalidCharacters");
                dialog.Dialog_Message.Text = LocalizedString.GetStringResource("CompanyNameMustBeAValidFilenamePeriod");
                dialog.Owner = this;
                dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                // Centers the message on the primary display, not on this window; a display at
                // left 0 and 1920 wide with a 400-wide dialog gives Left = 0 + 960 - 200 = 760.
                DisplayMode displayMode = DisplayManager.PrimaryDisplay.CurrentDisplayMode;
                dialog.Left = displayMode.Left + displayMode.Width / 2 - dialog.Width / 2;
                dialog.Top = displayMode.Top + displayMode.Height / 2 - dialog.Height / 2;
                dialog.ShowDialog();
                return;
            }
            // A new GUID on each click gives a fresh folder, so the delete branch below only runs
            // if that folder somehow exists already.
            tempdir = Path.GetTempPath() + @"\" + Guid.NewGuid().ToString();

            if (Directory.Exists(tempdir))
            {
                try
                {
                    Directory.Delete(tempdir, true);
                }
                catch
                { }
            }
            // If the folder cannot be created, the click ends with no message shown.
            if (!Directory.Exists(tempdir))
            {
                try
                {
                    Directory.CreateDirectory(tempdir);
                    Thread.Sleep(1000);// pause for SafeNet to catch up.
                }
                catch
                {
                    return;
                }
            }
            // Stays empty when the default license is used, and in that case no license define is
            // written.
            string safeeulaname = string.Empty;
            if (!InstallerDefaultEULA)
            {
                // The license keeps its own file name in the temp folder, and the script refers to
                // it by that bare name.
                safeeulaname = Path.GetFileName(InstallerEULA);
                if (!File.Exists(InstallerEULA))
                {
                    OKDialog dialog = new OKDialog();
                    dialog.Dialog_Title.Content = LocalizedString.GetStringResource("MissingLicenseFilePeriod");
                    dialog.Dialog_Message.Text = LocalizedString.GetStringResource("LicenseFileNotFoundPeriod");
                    dialog.Owner = this;
                    dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    DisplayMode displayMode = DisplayManager.PrimaryDisplay.CurrentDisplayMode;
                    dialog.Left = displayMode.Left + displayMode.Width / 2 - dialog.Width / 2;
                    dialog.Top = displayMode.Top + displayMode.Height / 2 - dialog.Height / 2;
                    dialog.ShowDialog();
                    return;
                }
                try
                {
                    // An existing file of the same name is overwritten; a copy failure ends the
                    // click with no message.
                    File.Copy(InstallerEULA, tempdir + @"\" + safeeulaname, true);
                }
                catch
                {
                    return;
                }
            }
            // Same check, copy and bare-name handling as the license, for the readme.
            string safereadmename = string.Empty;
            if (!InstallerDefaultReadMe)
            {
                safereadmename = Path.GetFileName(InstallerReadMe);
                if (!File.Exists(InstallerReadMe))
                {
                    OKDialog dialog = new OKDialog();
                    dialog.Dialog_Title.Content = LocalizedString.GetStringResource("MissingReadmeFilePeriod");
                    dialog.Dialog_Message.Text = LocalizedString.GetStringResource("ReadMeFileNotFoundPeriod");
                    dialog.Owner = this;
                    dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    DisplayMode displayMode = DisplayManager.PrimaryDisplay.CurrentDisplayMode;
                    dialog.Left = displayMode.Left + displayMode.Width / 2 - dialog.Width / 2;
                    dialog.Top = displayMode.Top + displayMode.Height / 2 - dialog.Height / 2;
                    dialog.ShowDialog();
                    return;
                }
                try
                {
                    File.Copy(InstallerReadMe, tempdir + @"\" + safereadmename, true);
                }
                catch
                {
                    return;
                }
            }
            // Unlike the license and readme, the icon and background are copied under the fixed
            // names InstallIcon.ico and InstallerBackground.bmp, whatever the source files are
            // called.
            if (!InstallerDefaultIcon)
            {
                if (!File.Exists(InstallerIcon))
                {
                    OKDialog dialog = new OKDialog();
                    dialog.Dialog_Title.Content = LocalizedString.GetStringResource("MissingIconFilePeriod");
                    dialog.Dialog_Message.Text = LocalizedString.GetStringResource("IconFileNotFoundPeriod");
                    dialog.Owner = this;
                    dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    DisplayMode displayMode = DisplayManager.PrimaryDisplay.CurrentDisplayMode;
                    dialog.Left = displayMode.Left + displayMode.Width / 2 - dialog.Width / 2;
                    dialog.Top = displayMode.Top + displayMode.Height / 2 - dialog.Height / 2;
                    dialog.ShowDialog();
                    return;
                }
                try
                {
                    File.Copy(InstallerIcon, tempdir + @"\InstallIcon.ico", true);
                }
                catch
                {
                    return;
                }
            }
            if (!InstallerDefaultBackground)
            {
                if (!File.Exists(InstallerBackground))
                {
                    OKDialog dialog = new OKDialog();
                    dialog.Dialog_Title.Content = LocalizedString.GetStringResource("MissingBackgroundFilePeriod");
                    dialog.Dialog_Message.Text = LocalizedString.GetStringResource("BackgroundFileNotFoundPeriod");
                    dialog.Owner = this;
                    dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    DisplayMode displayMode = DisplayManager.PrimaryDisplay.CurrentDisplayMode;
                    dialog.Left = displayMode.Left + displayMode.Width / 2 - dialog.Width / 2;
                    dialog.Top = displayMode.Top + displayMode.Height / 2 - dialog.Height / 2;
                    dialog.ShowDialog();
                    return;
                }
                try
                {
                    File.Copy(InstallerBackground, tempdir + @"\InstallerBackground.bmp", true);
                }
                catch
                {
                    return;
                }
            }

            #region Output File Dialog
            // The output dialog opens in the last used folder, or in C:\ when that folder is unset
            // or gone.
            SaveFileDialog objSaveFile = new SaveFileDialog();

            if (String.IsNullOrEmpty(outputdirectory) || !Directory.Exists(outputdirectory))
                outputdirectory = @"C:\";

            objSaveFile.InitialDirectory = outputdirectory;
            objSaveFile.DefaultExt = ".exe";
            objSaveFile.Filter = "Executable Files (.exe)|*.exe";
            //open new dialog then check result

            bool? result = objSaveFile.ShowDialog();
            // ShowDialog returns false or null on cancel; both end the click before the script is
            // written.
            if (result == true)
            {
                // Only the base name is kept: D:\Out\MySetup.exe gives outputname MySetup and
                // outputdirectory D:\Out.
                outputname = Path.GetFileNameWithoutExtension(objSaveFile.FileName);
                outputdirectory = Path.GetDirectoryName(objSaveFile.FileName);
            }
            else
                return;
            #endregion

            // Build the installscript.iss file with replacement values
            try
            {
                // The script is a block of define lines placed before the template text. Values
                // are inserted as-is between double quotes.
                using (StreamWriter InstallerScriptFile = File.CreateText(tempdir + @"\InstallScript.iss"))
                {
                    InstallerScriptFile.WriteLine(@"#define ZennoNiaAppName """ + InstallerEffectName + @"""");
                    InstallerScriptFile.WriteLine(@"#define ZennoNiaMyAppVerName """ + InstallerEffectName + @"""");
                    // A fresh GUID in braces on each build, so every generated script carries a
                    // different app ID.
                    InstallerScriptFile.WriteLine(@"#define ZennoNiaAppId_raw """ + "{" + Guid.NewGuid().ToString() + "}" + @"""");
                    InstallerScriptFile.WriteLine(@"#define ZennoNiaAppPublisher """ + InstallerCompanyName + @"""");
                    InstallerScriptFile.WriteLine(@"#define ZennoNiaAppURL """ + InstallerURL + @"""");
                    InstallerScriptFile.WriteLine(@"#define ZennoNiaOutputDir """ + outputdirectory + @"""");
                    InstallerScriptFile.WriteLine(@"#define ZennoNiaOutputName """ + outputname + @"""");
                    InstallerScriptFile.WriteLine(@"#define ZennoNiaTCDir """ + EFFECTLOCATION + @"""");
                    // The optional defines are written only for custom files; the default case
                    // writes no define at all.
                    if (!InstallerDefaultBackground)
                        InstallerScriptFile.WriteLine(@"#define UseCustomBackground 1");
                    if (!InstallerDefaultEULA)
                        InstallerScriptFile.WriteLine(@"#define ZennoNiaLicense """ + safeeulaname + @"""");
                    if (!InstallerDefaultReadMe)
                        InstallerScriptFile.WriteLine(@"#define ZennoNiaReadme """ + safereadmename + @"""");
                    if (!InstallerDefaultIcon)
                        InstallerScriptFile.WriteLine(@"#define ZennoNiaIcon ""InstallIcon.ico""");

                    InstallerScriptFile.Write(InstallerTemplate);
                    InstallerScriptFile.Close();
                }
            }
            catch
            {
                return;
            }

            try
            {
                // Created empty here, inside the same temp folder as the script.
                Directory.CreateDirectory(tempdir + @"\Effect");
            }

            catch
            {
                return;
            }

            // Reached only after every step succeeded; the temp folder holds the script and the
            // copied files, and the public fields hold the output name and folder.
            DialogResult = true;
            Close();

        }


        /// <summary>
        /// Writes an embedded resource to a file, creating the parent folder first. Returns false
        /// on any exception, including a missing resource whose null stream fails at the Length
        /// read, and true otherwise; FileMode.Create replaces an existing file.
        /// </summary>
        private bool ResourceToDisk(string respath, string destpath)
        {

            try
            {
                string dirname = Path.GetDirectoryName(destpath);
                if (!Directory.Exists(dirname))
                    Directory.CreateDirectory(dirname);

                byte[] b;

                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(respath))
                {
                    // The whole resource is read into one buffer sized from the stream length.
                    b = new byte[stream.Length];
                    stream.Read(b, 0, (int)stream.Length);
                }
                using (FileStream fstream = new FileStream(destpath, FileMode.Create))
                {
                    fstream.Write(b, 0, b.Length);
                    fstream.Close();
                }
            }
            catch
            {

                return false;
            }
            return true;
        }


        /// <summary>
        /// Saves every setting and recent list under MODULESETTINGS, then asks the store to
        /// persist. No DialogResult check is made, so the same values are saved whether the dialog
        /// succeeded or not.
        /// </summary>
        private void InstallerWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            #region MRUsave
            UserHandler.GetUserHandler().SetAttribute("InstallerCompanyName", InstallerCompanyName, MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerEffectName", InstallerEffectName, MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerURL", InstallerURL, MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerCopyright", InstallerCopyright, MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerEULA", InstallerEULA, MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerDefaultEULA", InstallerDefaultEULA.ToString(), MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerBackground", InstallerBackground, MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerDefaultBackground", InstallerDefaultBackground.ToString(), MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerIcon", InstallerIcon, MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerDefaultIcon", InstallerDefaultIcon.ToString(), MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerReadMe", InstallerReadMe, MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerDefaultReadMe", InstallerDefaultReadMe.ToString(), MODULESETTINGS, false);
            UserHandler.GetUserHandler().SetAttribute("InstallerOutputDir", outputdirectory, MODULESETTINGS, false);

            // Index order follows list order, so the front entry is saved as RecentEula0 and is
            // the first read back by the constructor's scan.
            for (int i = 0; i < MRUeula.Count; i++)
            {
                UserHandler.GetUserHandler().SetAttribute("RecentEula" + i.ToString(), MRUeula[i], MODULESETTINGS, false);
            }
            for (int i = 0; i < MRUbackground.Count; i++)
            {
                UserHandler.GetUserHandler().SetAttribute("RecentBackground" + i.ToString(), MRUbackground[i], MODULESETTINGS, false);
            }
            for (int i = 0; i < MRUreadme.Count; i++)
            {
                UserHandler.GetUserHandler().SetAttribute("RecentReadme" + i.ToString(), MRUreadme[i], MODULESETTINGS, false);
            }
            for (int i = 0; i < MRUicon.Count; i++)
            {
                UserHandler.GetUserHandler().SetAttribute("RecentIcon" + i.ToString(), MRUicon[i], MODULESETTINGS, false);
            }

            #endregion

            // Called last, after every attribute above has been set.
            UserHandler.GetUserHandler().TriggerSaveForExit();
        }

        #endregion
        #region Handle Toolbar Mouse Down
        /// <summary>
        /// Same DragMove as the TitleBar handler set up in the constructor; DragMove needs the left
        /// button to be down, which this event guarantees.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion

    }
}
