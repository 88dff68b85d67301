// Stand-in for Ookii.Dialogs.Wpf.VistaFolderBrowserDialog: the folder picker, over WPF's Microsoft.Win32.OpenFolderDialog.
using System;
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>Lets the user pick a folder.</summary>
    public class VistaFolderBrowserDialog
    {
        /// <summary>Where browsing starts when <see cref="SelectedPath"/> is empty.</summary>
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;

        /// <summary>The folder picked; also the folder the dialog opens in.</summary>
        public string SelectedPath { get; set; } = string.Empty;

        /// <summary>Shows the picker; true when a folder was picked.</summary>
        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog
            {
                InitialDirectory = string.IsNullOrEmpty(SelectedPath) ? Environment.GetFolderPath(RootFolder) : SelectedPath
            };
            var result = dialog.ShowDialog();
            if (result == true)
            {
                SelectedPath = dialog.FolderName;
            }

            return result;
        }
    }
}
