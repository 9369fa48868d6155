/*
 * Startup window where the user picks a project to open: a recent project, a template found under
 * TemplatesFolder, or a file chosen by browsing. AddRecentProjects fills MRUlist and Newlist with
 * WriteableBitmapUriSource entries, each a path plus thumbnail, and binds them to the two list
 * boxes. Newlist starts with fixed entries whose fake paths stand for browsing for a PSD or a
 * panorama image. Picking one of those opens a file dialog, while picking any other entry records
 * its path and sets needsSelectedClose so the next left-button release over that item closes the
 * dialog. The choice is left in SelectedProject and IsPanorama, and the folder last browsed is
 * kept in one of the Last...dir fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Cache;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Components.UI.Config;
using Components.UI.Controls;
using Components.UI.FileBrowsers;
using Framework.UI;
using Framework.UI.Localization;
using static Components.UI.FileBrowsers.FileBrowserHelper;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VSE
{
    /// <summary>
    /// Interaction logic for StartupDialog.xaml
    /// </summary>
    public partial class StartupDialog : Window
    {
        /// <summary>
        /// Set true only by BrowsePanorama; every other selection path sets it false.
        /// </summary>
        public bool IsPanorama = false;
        /// <summary>
        /// Set by either list's SelectionChanged for an ordinary entry; OnMouseLeftButtonUp reads
        /// it to decide whether a release may close the dialog.
        /// </summary>
        bool needsSelectedClose = false;
        /// <summary>
        /// When false, AddRecentProjects skips .hsproj templates and the panorama browse entry.
        /// </summary>
        public bool SupportsHolosets { get; set; }
        /// <summary>
        /// When true, BrowseButton_Click always uses the Win32 open dialog instead of the in-app
        /// file browser.
        /// </summary>
        public bool StandAlone { get; set; }
        

        /// <summary>
        /// Collapses the column named FlexColumn to zero width; the Cancel label and Quit button
        /// repeat what both constructors already set.
        /// </summary>
        public void TemplatesOnly()
        {
            FlexColumn.Width = new GridLength(0);
            ExitButton.Content = LocalizedString.GetStringResource("Cancel");
            QuitButton.Visibility = System.Windows.Visibility.Visible;
        }

       /// <summary>
       /// ItemsSource of RecentProjectsListbox, so a SelectedIndex there indexes this list
       /// directly.
       /// </summary>
       public List<WriteableBitmapUriSource> MRUlist = new List<WriteableBitmapUriSource>();
       /// <summary>
       /// ItemsSource of NewProjectsListbox: the PSD entry, then the panorama entry if enabled,
       /// then templates.
       /// </summary>
       public List<WriteableBitmapUriSource> Newlist = new List<WriteableBitmapUriSource>();
       public string SelectedProject = string.Empty;
       public string LastPSDdir = string.Empty;
       public string LastPanoDir = string.Empty;
       public string LastProjectDir = string.Empty;
       /// <summary>
       /// Root that AddRecentProjects searches recursively for templates; the parameterless
       /// constructor leaves it empty.
       /// </summary>
       public string TemplatesFolder = string.Empty;

       /// <summary>
       /// Branding comes from the registry here: holosets on, not stand-alone.
       /// </summary>
       public StartupDialog()
       {
          SupportsHolosets = true;
          StandAlone = false;
          this.InitializeComponent();
          // The registry lookup yields empty or null when the key or value is missing, unreadable
          // or not a string, which matches neither name and falls to the else branch.
          if (String.Equals(GetProductNameFromRegistry(), "Vectar", StringComparison.OrdinalIgnoreCase) || String.Equals(GetProductNameFromRegistry(), "Verdi", StringComparison.OrdinalIgnoreCase))
          {
             ZennoNiaWindowTitle.Text = LocalizedString.GetStringResource("SelrotoVirtualSetEditor");
             ZennoNia_Logo.Visibility = Visibility.Hidden;
             GalvavikLogo.Visibility = Visibility.Visible;
          }
          else
          {
             ZennoNiaWindowTitle.Text = LocalizedString.GetStringResource("ZennoNiaVirtualSetEditor");
             ZennoNia_Logo.Visibility = Visibility.Visible;
             GalvavikLogo.Visibility = Visibility.Hidden;
          }
          ExitButton.Content = LocalizedString.GetStringResource("Cancel");
          QuitButton.Visibility = System.Windows.Visibility.Visible;
          Focus();
       }

       /// <summary>
       /// Branding comes from the caller's product name; null or empty selects the default title
       /// and logo.
       /// </summary>
       public StartupDialog(bool standalone, string templatesFolder, bool supportsHolosets, string product = "")
       {
          SupportsHolosets = supportsHolosets;
          StandAlone = standalone;
          TemplatesFolder = templatesFolder;
          // InitializeComponent creates the named elements, so it must run before any of them are
          // touched below.
          this.InitializeComponent();
          if (!String.IsNullOrEmpty(product) && (product.Equals("Vectar", StringComparison.OrdinalIgnoreCase) || product.Equals("Verdi", StringComparison.OrdinalIgnoreCase)))
          {
             ZennoNiaWindowTitle.Text = LocalizedString.GetStringResource("SelrotoVirtualSetEditor");
             ZennoNia_Logo.Visibility = Visibility.Hidden;
             GalvavikLogo.Visibility = Visibility.Visible;
          }
          else
          {
             ZennoNiaWindowTitle.Text = LocalizedString.GetStringResource("ZennoNiaVirtualSetEditor");
             ZennoNia_Logo.Visibility = Visibility.Visible;
             GalvavikLogo.Visibility = Visibility.Hidden;
          }
          ExitButton.Content = LocalizedString.GetStringResource("Cancel");
          QuitButton.Visibility = System.Windows.Visibility.Visible;
          Focus();
       }

       /// <summary>
       /// Loads a thumbnail fully at EndInit (OnLoad) and bypasses both caches, so the file is not
       /// held open and a replaced .png is reread; this lets DeleteFiles and RenameFile touch the
       /// thumbnail while it is shown. A missing file falls back to a built-in image.
       /// </summary>
       public System.Windows.Media.Imaging.BitmapImage MakeUnlockedIcon(string iconname)
       {
          // A relative or malformed path makes this constructor throw before the existence check;
          // the callers catch that and skip the entry.
          System.Uri bitmapUri = new System.Uri(iconname);
          if (!System.IO.File.Exists(iconname))
             bitmapUri = new System.Uri("pack://application:,,,/Virtual Set Editor;component/Images/A over B.png");
          System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
          bitmap.BeginInit();
          bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
          bitmap.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
          bitmap.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
          bitmap.UriSource = bitmapUri;
          bitmap.EndInit();
          bitmap.DecodePixelWidth = 160;
          bitmap.DecodePixelHeight = 90;
          return bitmap;
       }

       /// <summary>
       /// Shortens the caller's list in place to six entries, then builds both list sources and
       /// binds them. Each call appends to MRUlist and Newlist, so entries from earlier calls
       /// remain.
       /// </summary>
       public void AddRecentProjects(List<string> projects)
       {
          while(projects.Count > 6)
                projects.Remove(projects.Last());
          foreach (string path in projects)
             {
                 // A project whose path cannot become a Uri or whose thumbnail fails to load is
                 // left out silently.
                 try
                 {
                    // The thumbnail is expected beside the project with the same name, e.g.
                    // C:\Sets\News.lsproj uses C:\Sets\News.png.
                    string iconPath = System.IO.Path.ChangeExtension(path, ".png");

                    WriteableBitmapUriSource r = new WriteableBitmapUriSource();

                    r.uri = new System.Uri(path);
                    r.writeablebitmap = MakeUnlockedIcon(iconPath);
                    MRUlist.Add(r);
                 }
                 catch
                 {

                 }
             }

          // create nonexistent directory if it doesn't yet exist
          if (!System.IO.Directory.Exists(TemplatesFolder))
          {
             // If the folder cannot be created, the method returns before binding either list box.
             try
             {
                System.IO.Directory.CreateDirectory(TemplatesFolder);
             }
             catch
             {
                return;
             }
          }

          DirectoryInfo dirInfo = new DirectoryInfo(TemplatesFolder);
          // Without holosets the order is the recursion order: each folder's subfolders before its
          // own files.
          var files = GetFilesRecursive(dirInfo, "*.lsproj");

          if (this.SupportsHolosets)
          {
             var holosets = GetFilesRecursive(dirInfo, "*.hsproj");
             // Merging re-sorts by folder, then name. Example: C:\T\b.lsproj and C:\T\Sub\a.hsproj
             // sort b first, because "C:\T" orders before "C:\T\Sub".
             if (holosets != null && holosets.Count() > 0)
                files = Enumerable.Concat<System.IO.FileInfo>(files, holosets).OrderBy(fi => fi.DirectoryName).ThenBy(fi => fi.Name);
          }
        
         WriteableBitmapUriSource w = new WriteableBitmapUriSource();
         // Fake path that marks the PSD browse entry; no such file is read, the selection handlers
         // match it by its lowercase LocalPath, and the label converter drops only the final .png,
         // leaving three dots.
         w.uri = new System.Uri("c:\\From Photoshop....png");

         // The browse entries take their thumbnails from images packed in the application.
         w.writeablebitmap = new System.Windows.Media.Imaging.WriteableBitmap(new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Virtual Set Editor;component/Images/folder_iconPSD.png")));
         Newlist.Add(w);

         if (this.SupportsHolosets)
         {
            WriteableBitmapUriSource p = new WriteableBitmapUriSource();
            // Fake path marking the panorama browse entry, matched the same way as the PSD one.
            p.uri = new System.Uri("c:\\From Panorama....png");

            p.writeablebitmap = new System.Windows.Media.Imaging.WriteableBitmap(new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Virtual Set Editor;component/Images/folder_iconPano.png")));
            Newlist.Add(p);
         }

         foreach (string path in files.Select(fs => fs.FullName))
         {
             try
             {
                 string iconPath = System.IO.Path.ChangeExtension(path, ".png");

                 WriteableBitmapUriSource r = new WriteableBitmapUriSource();

                 r.uri = new System.Uri(path);
                 r.writeablebitmap = MakeUnlockedIcon(iconPath);
                 Newlist.Add(r);
             }
             catch
             {

             }
         }


         // A plain List raises no change notifications, so later edits need Items.Refresh, as
         // DeleteFiles does. SelectedIndex -1 leaves nothing preselected, so the first click
         // raises SelectionChanged.
         RecentProjectsListbox.ItemsSource = MRUlist;
         RecentProjectsListbox.SelectedIndex = -1;


         NewProjectsListbox.ItemsSource = Newlist;
         NewProjectsListbox.SelectedIndex = -1;
      }

      /// <summary>
      /// Depth-first and lazy: each subfolder's matches are yielded before the folder's own files,
      /// and folders are read only as the caller enumerates.
      /// </summary>
      private static IEnumerable<FileInfo> GetFilesRecursive(DirectoryInfo dirInfo, string searchPattern)
      {
         foreach (var d in dirInfo.GetDirectories())
            foreach (var f in GetFilesRecursive(d, searchPattern))
               yield return f;

         foreach (var f in dirInfo.GetFiles(searchPattern))
            yield return f;
      }

       /// <summary>
       /// Opens the Win32 open dialog in LastPSDdir. Its callback takes only the first chosen path,
       /// accepts it only if the file exists, and then records it and sets DialogResult true, which
       /// closes the dialog.
       /// </summary>
       private void BrowsePSD()
       {
           string filter = "Adobe® Photoshop®|*.psd";

           Action<List<string>> fCallback = (List<string> openfiles) =>
           {
               if (openfiles.Count > 0)
               {
                   string s = openfiles.First();
                   if (File.Exists(s))
                   {
                       SelectedProject = s;
                       IsPanorama = false;
                       LastPSDdir = Path.GetDirectoryName(s);
                       this.DialogResult = true;
                   }
               }
           };

           Win32OpenFileDialogUtil.ShowOpenFileDialog("Open",
                                                      LastPSDdir,
                                                      filter,
                                                      false,
                                                      fCallback,
                                                      null,
                                                      null);
       }

       /// <summary>
       /// Same flow as BrowsePSD for bitmap images, except a chosen file sets IsPanorama true and
       /// updates LastPanoDir.
       /// </summary>
       private void BrowsePanorama()
       {
           string filter = "VSE Images|*.BMP;*.JPG;*.PNG|All Files|*.*";

           Action<List<string>> fCallback = (List<string> openfiles) =>
           {
               if (openfiles.Count > 0)
               {
                   string s = openfiles.First();
                   if (File.Exists(s))
                   {
                       SelectedProject = s;
                       IsPanorama = true;
                       LastPanoDir = Path.GetDirectoryName(s);
                       this.DialogResult = true;
                   }
               }
           };

           Win32OpenFileDialogUtil.ShowOpenFileDialog("Open",
                                                      LastPanoDir,
                                                      filter,
                                                      false,
                                                      fCallback,
                                                      null,
                                                      null);
       }




       /// <summary>
       /// Holding Shift or running stand-alone uses the Win32 dialog, whose callback handles the
       /// choice before the method returns; otherwise the in-app browser returns its list directly
       /// and the code below handles it. Either way a PSD updates LastPSDdir, any other file
       /// updates LastProjectDir, and IsPanorama is false.
       /// </summary>
       private void BrowseButton_Click(object sender, RoutedEventArgs e)
       {
           List<string> files = new List<string>();

           if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift || StandAlone)
           {
               var filter = "VSE Projects|*.lsproj;*.hsproj|Adobe® Photoshop®|*.psd";

               Action<List<string>> fCallback = (List<string> openfiles) =>
                {
                    if (openfiles.Count > 0)
                        files.Add(openfiles.First());

                    if (files != null && files.Count > 0 && files[0] != null)
                    {
                        // The test is on the lowercased extension, e.g. C:\Art\Set.PSD gives
                        // ".psd" and sets LastPSDdir to C:\Art.
                        if (System.IO.Path.GetExtension(files[0]).ToLower().Contains("psd"))
                        {
                            IsPanorama = false;
                            LastPSDdir = System.IO.Path.GetDirectoryName(files[0]);
                        }
                        else
                        {
                            IsPanorama = false;
                            LastProjectDir = System.IO.Path.GetDirectoryName(files[0]);
                        }
                        SelectedProject = files[0];
                        this.DialogResult = true;
                    }
                };

               Components.UI.Config.Win32OpenFileDialogUtil.ShowOpenFileDialog("Open",
                                                          LastProjectDir,
                                                          filter,
                                                          false,
                                                          fCallback,
                                                          null,
                                                          null);
               return;
           }
           else
           {
               // HiddenExts goes to the browser with this call; the two project extensions are
               // also added to FileBrowser.ListOfHiddenExtensions, which is held on the class
               // rather than passed.
               List<string> HiddenExts = new List<string>();
               HiddenExts.Add(".lsproj");
               HiddenExts.Add(".hsproj");
               HiddenExts.Add(".psd");
               FileBrowser.ListOfHiddenExtensions.Add(".lsproj");
               FileBrowser.ListOfHiddenExtensions.Add(".hsproj");

               files = XDFileBrowserController.StartFileBrowser(this,
           SelectionMode.Single,
           DirectoryProperties.ShortcutType.LAST_USED_PROJECT,
           DirectoryProperties.ShortcutType.LAST_USED_PROJECT,
           HiddenExts);
           }

           // Reached only from the in-app browser branch, because the dialog branch returns early.
           if (files != null && files.Count > 0 && files[0] != null)
           {
               if (System.IO.Path.GetExtension(files[0]).ToLower().Contains("psd"))
               {
                   IsPanorama = false;
                   LastPSDdir = System.IO.Path.GetDirectoryName(files[0]);
               }
               else
               {
                   IsPanorama = false;
                   LastProjectDir = System.IO.Path.GetDirectoryName(files[0]);
               }
               SelectedProject = files[0];
               this.DialogResult = true;
           }
       }

       /// <summary>
       /// Maps the selection to MRUlist by index. For a browse entry it opens the dialog and then
       /// clears the selection so the entry can be picked again; clearing raises this event once
       /// more with -1, which the early return ignores.
       /// </summary>
       private void RecentProjectsListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
       {
           ListBox l = sender as ListBox;
           if (l == null) return;

           int i = l.SelectedIndex;
           if (i == -1) return;
           SelectedProject = MRUlist[i].uri.LocalPath;

           if (SelectedProject.ToLower() == @"c:\from photoshop....png")
           {
               // browse for PSD 
               this.BrowsePSD();
               l.SelectedIndex = -1;
               return;
           }
           if (SelectedProject.ToLower() == @"c:\from panorama....png")
           {
               // browse for panorama
               this.BrowsePanorama();
               l.SelectedIndex = -1;
               return;
           }

          // An ordinary entry does not close the dialog here; closing waits for
          // OnMouseLeftButtonUp.
          needsSelectedClose = true;
       }

        /// <summary>
        /// Same flow as the recent list, indexing Newlist instead.
        /// </summary>
        private void NewProjectsListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox l = sender as ListBox;
            if (l == null) return;

            int i = l.SelectedIndex;
            if (i == -1) return;
            SelectedProject = Newlist[i].uri.LocalPath;

            if (SelectedProject.ToLower() == @"c:\from photoshop....png")
            {
                // browse for PSD 
                this.BrowsePSD();
                l.SelectedIndex = -1;
                return;
            }
            if (SelectedProject.ToLower() == @"c:\from panorama....png")
            {
                // browse for panorama
                this.BrowsePanorama();
                l.SelectedIndex = -1;
                return;
            }
            needsSelectedClose = true;
        }

       /// <summary>
       /// Reads the "product" value under HKEY_LOCAL_MACHINE; any exception gives an empty string,
       /// and a non-string value gives null through the as cast.
       /// </summary>
       private string GetProductNameFromRegistry()
       {
          string product = string.Empty;
          try
          {
             // to check the installed product
             using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\ZennoNia\Version\"))
             {
                if (key != null)
                {
                   object keyValObj = key.GetValue("product");
                   if (keyValObj != null)
                      product = keyValObj as string;
                }
             }
          }
          catch
          {
             return product;
          }

          return product;
       }
        /// <summary>
        /// Handles releases on the window itself. When a selection is pending and the mouse is over
        /// a list, the dialog closes only if the pointer is over that list's selected item
        /// container; a release elsewhere in that list clears its selection instead.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is StartupDialog))
                return;
            
            if (needsSelectedClose)   
             {
                if (NewProjectsListbox.IsMouseOver && NewProjectsListbox.SelectedItem != null)
                {
                    ListBoxItem newItem = NewProjectsListbox.ItemContainerGenerator.ContainerFromItem(NewProjectsListbox.SelectedItem) as ListBoxItem;
                    if (newItem != null && newItem.IsMouseOver)
                    {
                        this.DialogResult = true;
                        e.Handled = true;
                    }
                    else
                    {
                        NewProjectsListbox.SelectedIndex = -1;
                    }                
                }           
                else if (RecentProjectsListbox.IsMouseOver && RecentProjectsListbox.SelectedItem != null)
                {
                    ListBoxItem recentItem = RecentProjectsListbox.ItemContainerGenerator.ContainerFromItem(RecentProjectsListbox.SelectedItem) as ListBoxItem;
                    if (recentItem != null && recentItem.IsMouseOver)
                    {
                        this.DialogResult = true;
                        e.Handled = true;
                    }
                    else
                    {
                        RecentProjectsListbox.SelectedIndex = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Marks a double-click handled when it lands on an image with a data context, on a list
        /// item's border named Bd whose item has data, or on a text block whose Tag Uri has a
        /// non-empty path; any other double-click passes on unhandled.
        /// </summary>
        private void lstbx_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.MouseDevice.DirectlyOver is System.Windows.Controls.Image)
            {
                if (!IsVisible) return;
                if ((e.MouseDevice.DirectlyOver as System.Windows.Controls.Image).DataContext == null)
                    return;

                e.Handled = true;
            }
            else if (e.MouseDevice.DirectlyOver is System.Windows.Controls.Border && (e.MouseDevice.DirectlyOver as Border).Name.Equals("Bd"))
            {
                if (!IsVisible) return;
                if ((e.MouseDevice.DirectlyOver as Border).TemplatedParent == null)
                    return;
                if ((e.MouseDevice.DirectlyOver as Border).TemplatedParent is System.Windows.Controls.ListBoxItem)
                {
                    if (!IsVisible) return;
                    if (((e.MouseDevice.DirectlyOver as Border).TemplatedParent as System.Windows.Controls.ListBoxItem).DataContext == null)
                        return;

                    e.Handled = true;
                }
            }
            else if (e.MouseDevice.DirectlyOver is System.Windows.Controls.TextBlock)
            {
                if (!IsVisible) return;
                if (String.IsNullOrEmpty(((e.MouseDevice.DirectlyOver as TextBlock).Tag as System.Uri).LocalPath))
                    return;

                e.Handled = true;
            }
            else if (e.MouseDevice.DirectlyOver is System.Windows.Controls.Border && (e.MouseDevice.DirectlyOver as Border).Name.Equals("b2"))
            {
                ControlsHelper.FindSpecificParentByNameAndDoAction<Grid>(e.MouseDevice.DirectlyOver as Border, "NotSoTop", (grid) =>
                {
                    ControlsHelper.FindAllCntrlsOfTypeTAndDoAction<TextBlock>(grid, (tb) =>
                    {
                        if (!String.IsNullOrEmpty((tb.Tag as System.Uri).LocalPath))
                        {
                        }
                    });
                }
                 );
            }
        }

        /// <summary>
        /// Both branches mark the double-click handled when the window is visible and the item has
        /// data, so it goes no further.
        /// </summary>
        private void listBoxItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.MouseDevice.DirectlyOver is System.Windows.Controls.Image)
            {
                if (!IsVisible) return;
                if ((sender as System.Windows.Controls.ListBoxItem).DataContext == null)
                    return;

                e.Handled = true;
            }

            else if (sender is System.Windows.Controls.ListBoxItem)
            {
                if (!IsVisible) return;
                if ((sender as System.Windows.Controls.ListBoxItem).DataContext == null)
                    return;

                e.Handled = true;
            }
        }

        private void listBoxItem_Selected(object sender, RoutedEventArgs e)
        {
        }
        private void listBoxItem_Unselected(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Pressing the left button on any part of the window that does not handle the press starts
        /// dragging the window.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Walks up from the element under the mouse to find a context menu; focus that came from
        /// one is left to bubble, all other focus changes on an item are stopped here.
        /// </summary>
        private void listBoxItem_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            bool bCameHereFromContextMenu = false;
            ControlsHelper.FindSpecificParentOrTemplatedParentAndDoAction<ContextMenu>(System.Windows.Input.Mouse.DirectlyOver as FrameworkElement, (cm) =>
            {
                bCameHereFromContextMenu = true;
            });
            if (bCameHereFromContextMenu)
            {
                return;
            }
            else e.Handled = true; //  so it doesn't go all the way up to outermost window and bring the main window to the front.

        }

        /// <summary>
        /// Deletes the project the context menu was opened on and the thumbnail beside it, and
        /// takes its item out of the list. The "From Photoshop..." and "From Panorama..." entries
        /// are not files and stay; so does a project that cannot be deleted.
        /// </summary>
        private void DeleteFiles(object sender, RoutedEventArgs e)
        {
            // PlacementTarget is the list item the context menu was opened on, and its DataContext
            // is the entry that item shows.
            ListBoxItem item = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as ListBoxItem;
            WriteableBitmapUriSource source = item.DataContext as WriteableBitmapUriSource;
            string path = source.uri.LocalPath;
            if (!File.Exists(path)) return;

            try
            {
                // A failed project delete returns before the thumbnail or the list changes.
                File.Delete(path);
            }
            catch
            {
                return;
            }
            try
            {
                // A failure to delete the thumbnail is ignored, and the entry is still removed
                // from the list.
                File.Delete(Path.ChangeExtension(path, ".png"));
            }
            catch
            {
            }

            // Removes the entry from whichever list box owns the item; Refresh is needed because
            // the backing List raises no change notifications.
            ListBox list = ItemsControl.ItemsControlFromItemContainer(item) as ListBox;
            (list.ItemsSource as List<WriteableBitmapUriSource>).Remove(source);
            list.Items.Refresh();
        }

        /// <summary>
        /// Asks for a new name over the item the context menu was opened on, and renames its
        /// project and the thumbnail beside it within their folder. Escape or an empty name keeps
        /// the old one, as does a project that cannot be renamed.
        /// </summary>
        private void RenameFile(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as ListBoxItem;
            WriteableBitmapUriSource source = item.DataContext as WriteableBitmapUriSource;
            string path = source.uri.LocalPath;
            if (!File.Exists(path)) return;

            var tbpp = new TextBoxPopup();
            tbpp.txtbx.Text = Path.GetFileNameWithoutExtension(path);
            // StaysOpen false closes the popup when the user clicks elsewhere; the rename runs on
            // close, not on a confirm button.
            var popup = new System.Windows.Controls.Primitives.Popup { PlacementTarget = item, Child = tbpp, Placement = System.Windows.Controls.Primitives.PlacementMode.Center, StaysOpen = false };
            tbpp.Tag = popup;
            popup.IsOpen = true;

            popup.Closed += (zender, ee) =>
            {
                if (Keyboard.IsKeyDown(Key.Escape) || string.IsNullOrEmpty(tbpp.txtbx.Text)) return;

                // Keeps the folder and extension, e.g. C:\Sets\News.lsproj renamed to "Evening"
                // becomes C:\Sets\Evening.lsproj, and News.png becomes Evening.png. If the project
                // move throws, for example because that name is already taken, nothing changes.
                string newpath = Path.Combine(Path.GetDirectoryName(path), tbpp.txtbx.Text + Path.GetExtension(path));
                try
                {
                    File.Move(path, newpath);
                }
                catch
                {
                    return;
                }
                try
                {
                    File.Move(Path.ChangeExtension(path, ".png"), Path.ChangeExtension(newpath, ".png"));
                }
                catch
                {
                }

                // The item is unselected so that picking it now opens the project under its new name.
                item.IsSelected = false;
                // uri is a dependency property, so bindings on it pick up the new name without
                // refreshing the list.
                source.uri = new System.Uri(newpath);
            };
        }

        /// <summary>
        /// Closes the dialog, then the program, as File > Exit does.
        /// </summary>
        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            // Owner is read before Close and must be a MainWindow, or this cast throws.
            MainWindow main = (MainWindow)Owner;
            Close();
            main.OnCloseClick(sender, e);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Closing without setting DialogResult makes a modal ShowDialog return false.
            if (e.Key == System.Windows.Input.Key.Escape)
                Close();
        }

    }

    /// <summary>
    /// Pairs a thumbnail with a project Uri as dependency properties so that bindings follow
    /// changes. writeablebitmap is typed as ImageSource, which lets it hold both the BitmapImage
    /// from MakeUnlockedIcon and the WriteableBitmap of the browse entries.
    /// </summary>
    public class WriteableBitmapUriSource : DependencyObject
   {
      public WriteableBitmapUriSource()
      {
      }

      public WriteableBitmapUriSource(WriteableBitmap bit, Uri u)
      {
         this.writeablebitmap = bit;
         this.uri = u;
      }

      public static readonly DependencyProperty writeablebitmapProperty = DependencyProperty.Register("writeablebitmap", typeof(ImageSource), typeof(WriteableBitmapUriSource), new UIPropertyMetadata());
      public ImageSource writeablebitmap
      {
         set { SetValue(writeablebitmapProperty, value); }

         get { return (ImageSource)GetValue(writeablebitmapProperty); }
      }

      public static readonly DependencyProperty uriProperty = DependencyProperty.Register("uri", typeof(Uri), typeof(WriteableBitmapUriSource), new UIPropertyMetadata());
      public Uri uri
      {
         set { SetValue(uriProperty, value); }
         get { return (Uri)GetValue(uriProperty); }
      }
   }

   public class UriSourceToJustFileNameConverter : System.Windows.Data.IValueConverter
   {

      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         if (value != DependencyProperty.UnsetValue && value is Uri)
         {
            return Path.GetFileNameWithoutExtension((value as Uri).LocalPath);
         }
         return String.Empty;
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         throw new Exception("The method or operation is not implemented.");
      }
   }
}
