/*
 * Lets the user pick one form group from the caller's list, which is copied into an observable
 * collection and bound when the dialog loads. Selecting an item keeps the IsSelected flags in step
 * with the list. Confirm requires a selection, shows it briefly, then closes with a true result;
 * the caller then reads GetResult and GetSelectedFormGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Telerik.Windows.Controls;
using SharedEnums = Common.Shared.SharedEnums;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for FormGroupSettingsDialog.xaml
    /// </summary>
    public partial class FormGroupSettingsDialog : BaseDialog
    {
        private bool? _dialogResult = null;

        #region Properties

        public System.Collections.ObjectModel.ObservableCollection<FormGroup> FormGroups { get; set; }

        #endregion

        #region Methods

        private async void LoadData()
        {
            Log.Event("Loading data");

            LsbFormGroups.ItemsSource = this.FormGroups;

            // The pause before the scroll viewer is inspected lets the newly bound items be laid
            // out first.
            await ThreadHelpers.Sleep();

            var scrollViewer = LsbFormGroups?.FindChildByType<System.Windows.Controls.ScrollViewer>();
            var hasScrollBar = scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility.ToBoolean() == true;
            // A right margin of 17 keeps the header aligned with the rows when a vertical scroll
            // bar narrows them; otherwise the margin is 0.
            BdrFormGroupsHeader.Margin = new Thickness(0, 0, hasScrollBar ? 17 : 0, 0);

            // When IsDisableCloseButton is set, the information hint appears as soon as the list
            // loads.
            if (IsDisableCloseButton)
            {
                SnbFormGroupSettings.ShowMessage("Please select an form group to continue", Common.Shared.SharedEnums.MessageType.Information);
            }

            OvcLoading.HideLoading();
        }

        public FormGroup GetSelectedFormGroup()
        {
            // Returns the first flagged group, or null when none is flagged, for example when the
            // dialog closed before any selection.
            return this.FormGroups.FirstOrDefault(fg => fg.IsSelected);
        }

        public bool? GetResult()
        {
            return _dialogResult;
        }

        #endregion

        #region Constructors

        public FormGroupSettingsDialog(List<FormGroup> formGroups)
        {
            this.InitializeComponent();
            this.FormGroups = formGroups.ToObservableCollection();

            Log.Event("Initialized");
        }

        #endregion

        #region Events

        private void FormGroupSettingsDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Event("Loaded");
            LoadData();
        }

        private void FormGroupSettingsDialog_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stops tracking the snackbar once the dialog leaves the visual tree.
            SnackbarHelpers.Untrack(SnbFormGroupSettings);
            Log.Event("Unloaded");
        }

        private async void BtnConfirm_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Confirm is OnClick");
            // With nothing selected, the dialog stays open with a warning and its result stays
            // null.
            if (LsbFormGroups.SelectedItem is not FormGroup selectedFormGroup)
            {
                SnbFormGroupSettings.ShowMessage("Please select an form group to continue!", Common.Shared.SharedEnums.MessageType.Warning);
                return;
            }

            OvcLoading.ShowLoading();

            SnbFormGroupSettings.ShowMessage($"Selected {selectedFormGroup.Name}!", Common.Shared.SharedEnums.MessageType.Success);

            await ThreadHelpers.Sleep();

            OvcLoading.HideLoading();

            _dialogResult = true;
            this.Close();
        }

        private void LsbFormGroups_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Log.Event("ListBox FormGroups is OnSelectionChanged");
            if (LsbFormGroups.SelectedItem is not FormGroup selectedFormGroup)
            {
                return;
            }

            // Clears every flag, then re-flags the selected object itself whenever an id matches,
            // including its own entry after its flag was cleared. Only the selected object ends up
            // flagged, so GetSelectedFormGroup returns it.
            foreach (var formGroup in this.FormGroups)
            {
                formGroup.IsSelected = false;
                if(formGroup.AdmissionsPlusId == selectedFormGroup.AdmissionsPlusId) selectedFormGroup.IsSelected = true;
            }
        }

        #endregion
     
    }
}
