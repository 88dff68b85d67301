/*
 * Lets the user choose which application form is current. On load, the forms are fetched on a
 * background task and listed with the default form first, then by descending student count, and
 * the header is padded to match any visible scroll bar. Selecting a row flags that form as
 * selected. Confirm saves the chosen form on a background task and closes with a true result, or
 * shows the view model's error message and stays open. With no selection and a form already in the
 * session, Confirm closes with a null result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class ApplicationFormSettingsDialog : BaseDialog
    {
        #region Private Members

        public MainViewModel MainViewModel;
        /// <summary>
        /// Stays null until a form is saved, then true; GetResult reads it after the dialog closes,
        /// so closing without saving yields null.
        /// </summary>
        private bool? _dialogResult;

        #endregion Private Members

        #region Methods

        /// <summary>
        /// The fetch runs off the UI thread; the ItemsSource assignment and layout steps after the
        /// await run back on the UI context.
        /// </summary>
        private async void LoadData()
        {
            Log.Event("Loading data");
            await Task.Run(() => App.MainWindow.MainViewModel.LoadApplicationFormData());
            // Descending on a bool puts IsDefault true before false; ties go to the higher
            // TotalStudents, e.g. a default form with 10 students precedes a non-default one with
            // 50.
            LsbApplicationForms.ItemsSource = App.MainWindow.MainViewModel.ApplicationForms
                .OrderByDescending(af => af.IsDefault)
                .ThenByDescending(af => af.TotalStudents);
            // The pause lets the list apply its template, so the inner ScrollViewer exists and its
            // computed scroll bar visibility is current when read.
            await ThreadHelpers.Sleep();
            ScrollViewer scrollViewer = LsbApplicationForms?.FindChildByType<ScrollViewer>();
            var isScrollBarVisible = scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility.ToBoolean();
            // The header gets a right margin of 17 only while the vertical scroll bar is shown, so
            // it shifts in step with the rows.
            BdrApplicationFormsHeader.Margin = new Thickness(0, 0, isScrollBarVisible ? 17 : 0, 0);
            // With the close button disabled the user can only leave by choosing a form, so the
            // prompt is shown up front.
            if (IsDisableCloseButton)
            {
                SnbApplicationFormSettings.ShowMessage("Please select an application form to continue", SharedEnums.MessageType.Info);
            }

            OvcLoading.HideLoading();
        }

        public bool? GetResult()
        {
            return _dialogResult;
        }

        #endregion Methods

        #region Constructors

        public ApplicationFormSettingsDialog()
        {
            InitializeComponent();
            Log.Event($"{nameof(Initialized)}");
        }

        #endregion Constructors

        #region Events

        private void ApplicationFormSettingsDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Event($"{nameof(Loaded)}");
            LoadData();
        }

        private void ApplicationFormSettingsDialog_OnUnloaded(object sender, RoutedEventArgs e)
        {
            SnackbarHelpers.Untrack(SnbApplicationFormSettings);
            Log.Event($"{nameof(Unloaded)}");
        }

        #endregion Events

        #region Button Click

        private async void BtnConfirm_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Confirm is OnClick");

            // The as cast yields null when nothing is selected, which routes to the no-selection
            // branch.
            var selectedApplicationForm = LsbApplicationForms.SelectedItem as ApplicationForm;
            if (selectedApplicationForm.IsNull())
            {
                // No selection: an existing session form lets the dialog close unchanged with a
                // null result; without one the user is held here with a warning.
                if (Session.CurrentApplicationForm.IsNotNull())
                {
                    _dialogResult = null;
                    Close();
                    return;
                }

                SnbApplicationFormSettings.ShowMessage("Please select an application form to continue!", SharedEnums.MessageType.Warning);
                return;
            }

            OvcLoading.ShowLoading();
            await ThreadHelpers.Sleep();
            // Success is judged afterwards only by the view model's ErrorMessage, so that property
            // must describe this save.
            await Task.Run(() => App.MainWindow.MainViewModel.SaveApplicationForm(selectedApplicationForm));
            if (App.MainWindow.MainViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
            {
                OvcLoading.HideLoading();
                SnbApplicationFormSettings.ShowMessage(App.MainWindow.MainViewModel.ErrorMessage, SharedEnums.MessageType.Warning);
                return;
            }

            SnbApplicationFormSettings.ShowMessage("Updated current application form!", SharedEnums.MessageType.Success);
            // The pause keeps the success message and overlay visible briefly before the window
            // closes.
            await ThreadHelpers.Sleep();
            OvcLoading.HideLoading();
            _dialogResult = true;
            Close();
        }

        #endregion Button Click

        #region ListBox SelectionChanged

        private void LsbApplicationForms_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Log.Event("ListBox ApplicationForms is OnSelectionChanged");

            if (!(LsbApplicationForms.SelectedItem is ApplicationForm selectedApplicationForm))
            {
                return;
            }

            // Every loaded form has IsSelected cleared; the selected item is flagged again when
            // its AdmissionsPlusId matches an entry in the list.
            foreach (var applicationForm in App.MainWindow.MainViewModel.ApplicationForms)
            {
                applicationForm.IsSelected = false;
                if (applicationForm.AdmissionsPlusId == selectedApplicationForm.AdmissionsPlusId)
                {
                    selectedApplicationForm.IsSelected = true;
                }
            }
        }

        #endregion ListBox SelectionChanged
    }
}
