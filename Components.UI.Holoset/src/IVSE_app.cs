using System.Collections.Generic;
using System.Windows;

namespace Components.UI.Holoset
{
    /// <summary>
    /// The main window, as the holoset editor calls back to it: its folders, recent projects,
    /// overlays, installer and the commands of its title bar and menus.
    /// </summary>
    public interface IVSE_app
    {
        string GetCommonDocumentsFolder();
        List<string> GetRecentProjects();
        void AddMRUproject(string project);
        void SetOverlays(bool actionSafe, bool titleSafe, bool centerCross);

        /// <summary>Asks for the installer's settings; its working folder, or null when cancelled.</summary>
        string OpenInstallDialog(string projectName);

        void CreateEffectInstaller(string srcEffect);
        void OnUpdateClicked(object sender, RoutedEventArgs e);
        void OnFileNewClick(object sender, RoutedEventArgs e);
        void OnOpenClick(object sender, RoutedEventArgs e);
        void OnOpenHelp(object sender, RoutedEventArgs e);
        void OnAboutBoxOpen(object sender, RoutedEventArgs e);
        void OnCloseClick(object sender, RoutedEventArgs e);
    }
}
