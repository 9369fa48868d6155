using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace Components.UI.Config
{
    /// <summary>
    /// The system's open-file dialog. This WPF part of Components.UI.Config ships with the file
    /// browsers, beside which it is used.
    /// </summary>
    public static class Win32OpenFileDialogUtil
    {
        /// <summary>
        /// Shows the dialog and hands onClosed the chosen paths, an empty list on cancel.
        /// </summary>
        public static void ShowOpenFileDialog(string title, string initialDirectory, string filter, bool multiSelect,
            Action<List<string>> onClosed, string fileName, Window owner)
        {
            var dialog = new OpenFileDialog
            {
                Title = title,
                Filter = filter,
                Multiselect = multiSelect,
                InitialDirectory = initialDirectory ?? string.Empty,
                FileName = fileName ?? string.Empty,
            };
            bool chosen = owner == null ? dialog.ShowDialog() == true : dialog.ShowDialog(owner) == true;
            onClosed(chosen ? dialog.FileNames.ToList() : new List<string>());
        }
    }
}
