/*
 * Modal dialog for choosing the current staff member from a searchable list built by
 * StaffSettingsViewModel. Typing in the search box filters the view model's staff, and selecting
 * an item marks it as the only selected staff. Confirm asks for a second confirmation, then saves
 * the choice on a worker thread and updates the main window's staff info. On success the result is
 * true. If nothing is selected but a current staff already exists, the result is null.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using Common;
using Common.Extensions;
using Common.Helpers;
using Telerik.Windows.Controls;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class StaffSettingsDialog
    {
        /// <summary>
        /// Built on a worker thread in LoadData and null before that. The event handlers below
        /// dereference it.
        /// </summary>
        public StaffSettingsViewModel StaffSettingsViewModel;
        private bool? _dialogResult;

        #region =========== CONSTRUCTORS ===========
        public StaffSettingsDialog()
        {
            this.InitializeComponent();
            Log.Event("Initialized");
        }
        #endregion

        #region =========== EVENTS ===========
        
        private void StaffSettingsDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Event("Loaded");
            this.LoadData();
        }

        private void StaffSettingsDialog_OnUnloaded(object sender, RoutedEventArgs e)
        {
            SnackbarHelpers.Untrack(SnbStaffSettings);
            Log.Event("Unloaded");
        }

        private async void BtnConfirm_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Confirm is OnClick");
            
            var selectedStaff = LsbStaffs.SelectedItem as Staff;

            // Without a selection, an existing Session.CurrentStaff lets the dialog close with a
            // null result. Otherwise the user must pick someone.
            if (selectedStaff == null)
            {
                if (Session.CurrentStaff != null)
                {
                    this._dialogResult = null;
                    this.Close();
                    return;
                }

                this.SnbStaffSettings.ShowMessage("Please select an staff to continue!");
                return;
            }

            var confirmDialog = new ConfirmDialog(
                $"Are you sure you want to select { selectedStaff.FullName } (Email: { selectedStaff.Email })? " + Environment.NewLine + Environment.NewLine + 
                "Please note that this also affects embargo checking; any staff members not allowed during the embargo cannot use the app within that period",
                "Confirm", "Confirm");
            confirmDialog.ShowModal();
            // Only a result that converts to true continues; anything else leaves the dialog open
            // and unchanged.
            if (!confirmDialog.GetResult().ToBoolean()) return;
            
            this.OvcLoading.ShowLoading();
            await ThreadHelpers.Sleep();
            
            // Save the selection to database
            await Task.Run(() => this.StaffSettingsViewModel.Save(selectedStaff));
            // The view model reports failure through ErrorMessage, not an exception. Any non-blank
            // message stops the flow before the main window is updated.
            if (StaffSettingsViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
            {
                this.OvcLoading.HideLoading();
                this.SnbStaffSettings.ShowMessage(StaffSettingsViewModel.ErrorMessage, Common.Shared.SharedEnums.MessageType.Error);
                return;
            }
            
            // Runs only after a successful save, so the header never shows an unsaved choice.
            App.MainWindow.UpdateCurrentStaffInfo(selectedStaff.FullName, selectedStaff.Email);
            
            this.SnbStaffSettings.ShowMessage("Updated current staff!", Common.Shared.SharedEnums.MessageType.Success);
            await ThreadHelpers.Sleep();

            this.OvcLoading.HideLoading();
            // This file never sets the result to false, so callers see either true or null.
            this._dialogResult = true;
            this.Close();
        }

        private void BtnClearSearchStaff_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button ClearSearchStaff is OnClick");
            // Resets the search box. Filtering itself happens in TxtSearchStaff_OnTextChanged.
            this.TxtSearchStaff.Text = string.Empty;
        }

        private void LsbStaffs_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Log.Event("ListBox Staffs is OnSelectionChanged");
            
            if (!(LsbStaffs.SelectedItem is Staff selectedStaff)) return;
            // Every staff's flag is cleared, and the selected item's flag is set once a list entry
            // with the same AppId is found. This leaves at most one marked staff.
            foreach (var staff in this.StaffSettingsViewModel.Staffs)
            {
                staff.IsSelected = false;
                if (staff.AppId == selectedStaff.AppId)
                    selectedStaff.IsSelected = true;
            }
        }

        private void TxtSearchStaff_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is RadWatermarkTextBox textBox)) return;
            Log.Event($"TextBox SearchStaff is on Text Changed: '{textBox.Text}'");
            
            // The raw text, including an empty string, is passed to the view model, which decides
            // how to match.
            this.StaffSettingsViewModel.FilterStaff(textBox.Text);
        }

        #endregion

        #region =========== METHODS ===========

        private async void LoadData()
        {
            Log.Event("Loading data");
            await Task.Run(() => StaffSettingsViewModel = new StaffSettingsViewModel());
            this.DataContext = StaffSettingsViewModel;
            // When IsDisableCloseButton is set, the prompt appears right away, because a selection
            // is required.
            if (this.IsDisableCloseButton)
                this.SnbStaffSettings.ShowMessage("Please select a staff to continue");
            this.OvcLoading.HideLoading();
        }

        public bool? GetResult()
        {
            return _dialogResult;
        }
        #endregion
    }
}
