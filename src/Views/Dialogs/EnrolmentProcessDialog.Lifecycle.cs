/*
 * Runs the enrolment dialog's lifecycle: it opens on a cloned student, offers to save or discard
 * unsaved changes on close, and clears the main window's references once closed. Saving validates
 * grade results first, then runs two view-model saves on a worker thread, stopping at the first
 * error and leaving ErrorCode and ErrorMessage for the caller to read. A save failure that carries
 * an error code leads to a reload prompt, which can discard the changes and reload the profile
 * through the enrolment page. Mouse clicks, loss of activation and window moves all act on
 * ActivePropertyControl: they either commit its edited value or close its popup. Telephone edits
 * are merged into the student's list so that at most the edited number keeps the primary and main
 * flags.
 */
using AdmissionsPlus.Controls;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Views.Controls;
using AdmissionsPlus.Views.Controls.PropertyControls;
using AdmissionsPlus.Views.Pages;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using static Common.Shared.SharedEnums;
using Humanizer;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class EnrolmentProcessDialog
    {
        /// <summary>
        /// Starts at -1, which lies outside any list index, so no step counts as already visited
        /// when the dialog opens.
        /// </summary>
        private int _lastStepIndex = -1;

        public EnrolmentProcessDialog(Student student, EnrolmentPage enrolmentPage)
        {
            InitializeComponent();
            Log.Event("Initialized");
            // Edits go to a clone, so the caller's student object is left untouched until a save
            // succeeds.
            _student = student.Clone();
            _enrolmentPage = enrolmentPage;
            // Tracking gets "FullName || AdmissionsPlusId" from the original student; OnClosed
            // resets it to an empty string.
            App.AppTracking.CurrentStudent = student.FullName + " || " + student.AdmissionsPlusId;
        }

        #region POP UP EVENTS

        private void EnrolmentProcessDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The main window's reference is set on every Loaded event, before the guard, so it
            // points at this dialog even if Loaded fires again.
            App.MainWindow.EnrolmentProcessDialog = this;

            // Loaded can fire more than once for a window, so the loading overlay and timers are
            // started only while no data has been loaded yet.
            if (_isDataLoaded) return;
            Log.Event("Loaded");
            OvcLoading.ShowLoading();
            InitTimers();
        }

        /// <summary>
        /// The handler is async void, and WPF reads e.Cancel only when the synchronous part
        /// returns. So every branch that must keep the window open sets e.Cancel before its first
        /// await, and closing resumes later through the explicit Close() at the end.
        /// </summary>
        private async void EnrolmentProcessDialog_OnClosing(object sender, CancelEventArgs e)
        {
            Log.Event();

            // During a forced database reset, or before the view model or its student exists, the
            // window closes at once without checking for changes.
            if (Session.IsForceResetDatabase)
            {
                Log.Event("Force reset data from Pelvania server");
                return;
            }

            if (EnrolmentProcessViewModel == null)
            {
                Log.Event(
                    "The user clicked on the 'Close X' button too fast, and the EnrolmentProcessViewModel has not been initialized. We will close the popup immediately.");
                return;
            }

            if (EnrolmentProcessViewModel.Student == null)
            {
                Log.Event("Unexpected error while loading student data.");
                return;
            }

            _hasDataChange = CheckDataChange();

            // The prompt appears only when the view model reports changes and _needSaveChange is
            // still set. When the close runs again after a successful save or after "Exit Without
            // Saving" in the reload modal, that flag is false, so the prompt is skipped.
            if (_hasDataChange && _needSaveChange)
            {
                var confirmDialog = new ConfirmDialog(
                    "Make sure to click “Save Changes & Close” to keep them.\r\nTo enrol students into classes, you must use the “Enrol” button.",
                    "Any unsaved changes will be lost!", "Save Changes & Close", "Exit Without Saving", false, false, true);

                confirmDialog.ShowModal();

                // A null result means the dialog's own close button was used, and that cancels the
                // whole close.
                if (confirmDialog.GetResult() == null)
                {
                    e.Cancel = true;
                    Log.Event("User clicked on 'Close X button'");
                    return;
                }

                // "Exit Without Saving" returns without setting e.Cancel, so the window closes and
                // the changes are dropped.
                if (!confirmDialog.GetResult().ToBoolean())
                {
                    Log.Event("User clicked on 'Exit Without Saving'");
                    return;
                }

                // Cancelling here keeps the window open while the save runs, and also when
                // validation or the save fails, so the user can correct the data.
                e.Cancel = true;
                Log.Event("User clicked on 'Save Changes & Close'");
                // This check also runs inside SaveChanges. Running it here first means an invalid
                // grade result stops the close before SaveChanges and before _dialogResult is set.
                if (!ValidateGradeResults())
                {
                    return;
                }

                // isEnrol is false here, so this save stores the data without enrolling; the
                // prompt's text points to the separate Enrol button for enrolment.
                await SaveChanges(false);
                _dialogResult = true;

                // An error code outranks a plain message: a code opens the reload modal, while a
                // message without a code only shows in the snackbar and keeps the dialog open.
                if (EnrolmentProcessViewModel.ErrorCode.IsNotNullOrWhiteSpace())
                {
                    ShowReloadModal(EnrolmentProcessViewModel.ErrorCode, EnrolmentProcessViewModel.ErrorMessage);
                    return;
                }

                if (EnrolmentProcessViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
                {
                    SnbEnrolmentProcess.ShowMessage(EnrolmentProcessViewModel.ErrorMessage, MessageType.Error);
                    return;
                }

                // Clearing the flag makes the re-entered Closing handler skip the prompt when
                // Close() runs below.
                _needSaveChange = false;
            }

            // After a successful save this one-second pause lets the success snackbar from
            // SaveChanges show before the window closes again.
            await ThreadHelpers.Sleep(1.Seconds());
            Close();
        }

        private void EnrolmentProcessDialog_OnClosed(object sender, EventArgs e)
        {
            Log.Event();
            // Clears every app-level reference to this dialog and its student, so nothing outside
            // points at a closed window.
            App.AppTracking.CurrentStudent = string.Empty;
            App.MainWindow.EnrolmentProcessDialog = null;
            App.MainWindow.CurrentStudent = null;
        }

        /// <summary>
        /// Order matters: the live-sync push runs first, and the local Save runs only when it left
        /// ErrorMessage empty. Each step runs on a worker thread so the loading overlay stays
        /// responsive. On any failure the overlay is hidden and the method returns quietly, leaving
        /// callers to read ErrorCode and ErrorMessage.
        /// </summary>
        private async Task SaveChanges(bool isEnrol = true)
        {
            // When validation fails the overlay is never shown, so nothing here needs to hide it.
            if (!ValidateGradeResults())
            {
                return;
            }

            OvcLoading.ShowLoading();
            // Yielding once before the worker-thread call gives the overlay a chance to render.
            await ThreadHelpers.Sleep();
            await Task.Run(() => { EnrolmentProcessViewModel.SaveStudentDataToLiveSync(isEnrol); });

            if (EnrolmentProcessViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
            {
                OvcLoading.HideLoading();
                return;
            }

            await ThreadHelpers.Sleep();
            await Task.Run(() => { EnrolmentProcessViewModel.Save(isEnrol); });

            if (EnrolmentProcessViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
            {
                OvcLoading.HideLoading();
                return;
            }

            // After a save, each PropertyControl inside the SectionControl children of the step
            // panel reloads its data, so the fields show the saved values. Other kinds of children
            // are skipped.
            foreach (var child in SpnStepDetails.Children)
            {
                if (child is not SectionControl sectionControl) continue;
                // ToList takes a snapshot, so reloading a control cannot change the sequence while
                // it is being walked.
                foreach (var propertyControl in sectionControl.ChildrenOfType<PropertyControl>().ToList())
                {
                    propertyControl.ReloadData();
                }
            }

            await ThreadHelpers.Sleep(1.Seconds());

            SnbEnrolmentProcess.ShowMessage("Successfully saved " + EnrolmentProcessViewModel.Student.FullName + "'s information.",
                MessageType.Info);

            OvcLoading.HideLoading();
        }

        /// <summary>
        /// Stops at the first invalid grade result, because ShowGradeResultErrorMessage always
        /// returns false. Duplicates are checked before required fields, so a result that fails
        /// both shows the duplicate message. An empty GradeResults list passes.
        /// _isValidatingGradeResults is reset to false on success, but when the user is only moved
        /// to the education step the flag stays true.
        /// </summary>
        private bool ValidateGradeResults()
        {
            _isValidatingGradeResults = true;

            foreach (var gradeResult in EnrolmentProcessViewModel.Student.GradeResults)
            {
                if (gradeResult.IsDuplicated)
                {
                    _gradeResultErrorMessage = "You cannot enter the same grade more than once.";
                    if (ShowGradeResultErrorMessage() == false) return false;
                }

                // Each of the six validity flags must be true; any one false counts as a missing
                // required field.
                if (!gradeResult.IsTypeValid || !gradeResult.IsTitleValid || !gradeResult.IsGradeValid ||
                    !gradeResult.IsStatusValid || !gradeResult.IsQualificationLevelValid ||
                    !gradeResult.IsReceivedDateValid)
                {
                    _gradeResultErrorMessage = "Please fill in all required fields.";
                    if (ShowGradeResultErrorMessage() == false) return false;
                }
            }

            _isValidatingGradeResults = false;
            return true;
        }

        /// <summary>
        /// Always returns false. When the education step is already selected, it switches to the
        /// student profile tab and shows the stored message. Otherwise it only selects the
        /// education step and shows no message. Steps are compared by reference, so if no step has
        /// code "education" and nothing is selected, the first branch runs.
        /// </summary>
        private bool ShowGradeResultErrorMessage()
        {
            if (LsbSteps.SelectedItem as Step == EnrolmentProcessViewModel.Steps.FirstOrDefault(s => s.Code == "education"))
            {
                RbtnStudentProfile.Check();
                SnbEnrolmentProcess.ShowMessage(_gradeResultErrorMessage, MessageType.Error);
                _isValidatingGradeResults = false;
                return false;
            }

            LsbSteps.SelectedItem = EnrolmentProcessViewModel.Steps.FirstOrDefault(s => s.Code == "education");
            return false;
        }

        /// <summary>
        /// After the user has finished the process of adding and editing data, if data cannot be saved due to some reason, we need to force the user to reload the profile!
        /// </summary>
        /// <param name="errorCode">error code</param>
        /// <param name="errorMessage">error message</param>
        private async void ShowReloadModal(string errorCode, string errorMessage)
        {
            var message = string.Empty;

            // The server's message is shown only for codes e100 and e101. For any other code the
            // text starts with the appended question.
            if (errorCode is "e100" or "e101")
            {
                // Show error message
                message = errorMessage;
            }

            message += ". \r\n \r\nDo you want to reload the student profile now?";

            var confirmDialog = new ConfirmDialog(message, "Reload Student Profile?",
                "Discard Changes and Reload", "Discard Changes and Exit", false, false, false);

            confirmDialog.ShowModal();

            // Any result that ToBoolean does not turn into true, including the dialog being
            // dismissed, counts as "Discard Changes and Exit". _needSaveChange is cleared so the
            // Close() call skips the unsaved-changes prompt.
            if (confirmDialog.GetResult().ToBoolean() == false)
            {
                Log.Event("User clicked on 'Discard Changes and Exit'");
                _needSaveChange = false;
                Close();
                return;
            }

            Log.Event("User clicked on 'Discard Changes and Reload'");

            OvcLoading.ShowLoading();

            // The enrolment page syncs its data on a worker thread first, so that LoadData(true)
            // rebuilds the dialog from fresh data and drops the unsaved edits.
            await Task.Run(() => _enrolmentPage.SyncData(false, false));

            LoadData(true);
        }

        #endregion

        #region NON-POP UP EVENTS
        /// <summary>
        /// The preview event sees a click anywhere in the window before the clicked element does.
        /// For the active editor it decides between three outcomes: clear the value, keep the
        /// editor open, or commit or close it. A click on the editor's own wrapper, its tagged
        /// container or its popup keeps the editor open; a click anywhere else commits or closes
        /// it.
        /// </summary>
        private void EnrolmentProcessDialog_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ActivePropertyControl == null) return;

            var originalSource = e.OriginalSource as DependencyObject;

            switch (ActivePropertyControl)
            {
                case SingleLineTextPropertyControl singleLineTextPropertyControl:
                    // The clear-values ContentControl is matched by name, first as the clicked
                    // element itself and then as its nearest ContentControl ancestor, because the
                    // click often lands on an inner element of that control. Marking the event
                    // handled keeps the click from reaching anything else.
                    if (originalSource is ContentControl {Name: var selectNullControlName} selectNullControl &&
                        selectNullControlName == singleLineTextPropertyControl.CtcClearValues.Name)
                    {
                        singleLineTextPropertyControl.ClearValues();
                        e.Handled = true;
                        return;
                    }

                    if (originalSource!.FindParentByType<ContentControl>() is {Name: var selectNullControlName2} selectNullControl2 &&
                        selectNullControlName2 == singleLineTextPropertyControl.CtcClearValues.Name)
                    {
                        singleLineTextPropertyControl.ClearValues();
                        e.Handled = true;
                        return;
                    }

                    // Wrapper grids are matched by Tag rather than by reference, so any grid that
                    // carries the same Tag counts as part of this editor.
                    if (originalSource is Grid {Tag: var textBoxContainerGridTag} textBoxContainerGrid &&
                        textBoxContainerGridTag == singleLineTextPropertyControl.GrdWrapper.Tag)
                    {
                        return;
                    }

                    // To To prevent immediate closing when clicking on the input textbox
                    if (originalSource!.FindParentByTag<Grid>("PropertyControlTextContainer") != null)
                    {
                        return;
                    }

                    // Reached only for clicks outside this editor, so the edited text is
                    // committed.
                    singleLineTextPropertyControl.ConfirmValue();
                    break;

                case MultipleLineTextPropertyControl multipleLineTextPropertyControl:
                    if (originalSource is ContentControl {Name: var multilineSelectNullControlName} multilineSelectNullControl &&
                        multilineSelectNullControlName == multipleLineTextPropertyControl.CtcClearValues.Name)
                    {
                        multipleLineTextPropertyControl.ClearValues();
                        e.Handled = true;
                        return;
                    }

                    if (originalSource!.FindParentByType<ContentControl>() is {Name: var multilineSelectNullControlName2} multilineSelectNullControl2 &&
                        multilineSelectNullControlName2 == multipleLineTextPropertyControl.CtcClearValues.Name)
                    {
                        multipleLineTextPropertyControl.ClearValues();
                        e.Handled = true;
                        return;
                    }

                    if (originalSource is Grid {Tag: var multilineTextBoxContainerGridTag} multilineTextBoxContainerGrid &&
                        multilineTextBoxContainerGridTag == multipleLineTextPropertyControl.GrdWrapper.Tag)
                    {
                        return;
                    }

                    // To To prevent immediate closing when clicking on the input textbox
                    if (originalSource!.FindParentByTag<Grid>("PropertyControlTextContainer") != null)
                    {
                        return;
                    }

                    multipleLineTextPropertyControl.ConfirmValue();
                    break;

                // Numeric, currency and percent editors follow the same steps as the text editors
                // but share the "PropertyControlNumericContainer" tag.
                case NumericPropertyControl numericPropertyControl:
                    if (originalSource is ContentControl {Name: var numericSelectNullControlName} numericSelectNullControl &&
                        numericSelectNullControlName == numericPropertyControl.CtcClearValues.Name)
                    {
                        numericPropertyControl.ClearValues();
                        e.Handled = true;
                        return;
                    }

                    if (originalSource!.FindParentByType<ContentControl>() is {Name: var numericSelectNullControlName2} numericSelectNullControl2 &&
                        numericSelectNullControlName2 == numericPropertyControl.CtcClearValues.Name)
                    {
                        numericPropertyControl.ClearValues();
                        e.Handled = true;
                        return;
                    }

                    if (originalSource is Grid {Tag: var numericTextBoxContainerGridTag} numericTextBoxContainerGrid &&
                        numericTextBoxContainerGridTag == numericPropertyControl.GrdWrapper.Tag)
                    {
                        return;
                    }

                    // To To prevent immediate closing when clicking on the input textbox
                    if (originalSource!.FindParentByTag<Grid>("PropertyControlNumericContainer") != null)
                    {
                        return;
                    }

                    numericPropertyControl.ConfirmValue();
                    break;

                case CurrencyPropertyControl currencyPropertyControl:
                    if (originalSource is ContentControl {Name: var currencySelectNullControlName} currencySelectNullControl &&
                        currencySelectNullControlName == currencyPropertyControl.CtcClearValues.Name)
                    {
                        currencyPropertyControl.ClearValues();
                        e.Handled = true;
                        return;
                    }

                    if (originalSource!.FindParentByType<ContentControl>() is {Name: var currencySelectNullControlName2} currencySelectNullControl2 &&
                        currencySelectNullControlName2 == currencyPropertyControl.CtcClearValues.Name)
                    {
                        currencyPropertyControl.ClearValues();
                        e.Handled = true;
                        return;
                    }

                    if (originalSource is Grid {Tag: var currencyTextBoxContainerGridTag} currencyTextBoxContainerGrid &&
                        currencyTextBoxContainerGridTag == currencyPropertyControl.GrdWrapper.Tag)
                    {
                        return;
                    }

                    // To To prevent immediate closing when clicking on the input textbox
                    if (originalSource!.FindParentByTag<Grid>("PropertyControlNumericContainer") != null)
                    {
                        return;
                    }

                    currencyPropertyControl.ConfirmValue();
                    break;

                case PercentPropertyControl percentPropertyControl:
                    if (originalSource is ContentControl {Name: var percentSelectNullControlName} percentSelectNullControl &&
                        percentSelectNullControlName == percentPropertyControl.CtcClearValues.Name)
                    {
                        percentPropertyControl.ClearValues();
                        e.Handled = true;
                        return;
                    }

                    if (originalSource!.FindParentByType<ContentControl>() is { Name: var percentSelectNullControlName2 } percentSelectNullControl2 &&
                        percentSelectNullControlName2 == percentPropertyControl.CtcClearValues.Name)
                    {
                        percentPropertyControl.ClearValues();
                        e.Handled = true;
                        return;
                    }

                    if (originalSource is Grid { Tag: var percentTextBoxContainerGridTag } percentTextBoxContainerGrid &&
                        percentTextBoxContainerGridTag == percentPropertyControl.GrdWrapper.Tag)
                    {
                        return;
                    }

                    // To To prevent immediate closing when clicking on the input textbox
                    if (originalSource!.FindParentByTag<Grid>("PropertyControlNumericContainer") != null)
                    {
                        return;
                    }

                    percentPropertyControl.ConfirmValue();
                    break;

                // For the date picker a click on the clear-values control just returns, leaving
                // the event unhandled so the control handles the click itself.
                case DatePickerPropertyControl datePickerPropertyControl:
                    if (originalSource is ContentControl {Name: var datePickerSelectNullControlName} datePickerSelectNullControl &&
                        datePickerSelectNullControlName == datePickerPropertyControl.CtcClearValues.Name)
                    {
                        return;
                    }

                    if (originalSource!.FindParentByType<ContentControl>() is {Name: var datePickerSelectNullControlName2} datePickerSelectNullControl2 &&
                        datePickerSelectNullControlName2 == datePickerPropertyControl.CtcClearValues.Name)
                    {
                        return;
                    }

                    if (originalSource is Border {Tag: var textBoxContainerBorderTag} datePickerTextBoxContainerBorder &&
                        textBoxContainerBorderTag == datePickerPropertyControl.BdrWrapper.Tag)
                    {
                        return;
                    }

                    // Do not close the date picker when the user clicks on the input textbox
                    if (originalSource!.FindParentByTag<Border>("PropertyControlDatePickerContainer") != null)
                    {
                        return;
                    }

                    // Do not close the date picker when the user clicks on the Month and Year picker
                    if (originalSource!.ParentOfType<RadCalendar>() is { } dialogTitle)
                    {
                        if (dialogTitle.FindParentByTag<Border>("PropertyControlDatePickerContainer") != null)
                        {
                            return;
                        }
                    }

                    // To prevent immediate closing when clicking on the calendar icon
                    if (datePickerPropertyControl.PuDatePicker.IsOpen)
                    {
                        datePickerPropertyControl.PuDatePicker.IsOpen = false;
                    }

                    break;

                // Clicks on the options popup are recognised three ways: the popup itself, an
                // element whose logical Parent is the popup, or any popup ancestor with the same
                // name.
                case BooleanPropertyControl booleanPropertyControl:
                    if (originalSource is ContentControl { Name: var booleanControlSelectNullControlName} booleanControlSelectNullControl &&
                        booleanControlSelectNullControlName == booleanPropertyControl.CtcClearValues.Name)
                    {
                        return;
                    }

                    if (originalSource!.FindParentByType<ContentControl>() is {Name: var booleanControlSelectNullControlName2} booleanControlSelectNullControl2 &&
                        booleanControlSelectNullControlName2 == booleanPropertyControl.CtcClearValues.Name)
                    {
                        return;
                    }

                    if (originalSource is Popup { Name: var authorizedConactBooleanControlPopupName } authorizedConactBooleanControlPopup &&
                        authorizedConactBooleanControlPopupName == booleanPropertyControl.PuOptions.Name)
                    {
                        return;
                    }

                    if (originalSource is FrameworkElement { Parent: Popup { Name: var authorizedConactBooleanControlPopupName2 } authorizedConactBooleanControlPopup2 } &&
                        authorizedConactBooleanControlPopupName2 == booleanPropertyControl.PuOptions.Name)
                    {
                        return;
                    }

                    if (originalSource!.FindParentByType<Popup>() is { Name: var authorizedConactBooleanControlPopupName3 } authorizedConactBooleanControlPopup3 &&
                        authorizedConactBooleanControlPopupName3 == booleanPropertyControl.PuOptions.Name)
                    {
                        return;
                    }

                    // To prevent immediate closing when clicking on the input textbox
                    if (originalSource!.FindParentByType<Popup>() is { Name: var booleanPropertyControlPopupName } booleanPropertyControlPopup &&
                        booleanPropertyControlPopupName == booleanPropertyControl.PuOptions.Name)
                    {
                        return;
                    }

                    // For the boolean, single-choice and date-picker editors an outside click only
                    // closes the popup; no confirm call is made.
                    if (booleanPropertyControl.PuOptions.IsOpen)
                    {
                        booleanPropertyControl.PuOptions.IsOpen = false;
                    }

                    break;

                case SingleChoicePropertyControl singleChoicePropertyControl:
                    if (originalSource is ContentControl {Name: var singleChoiceSelectNullControlName} singleChoiceSelectNullControl &&
                        singleChoiceSelectNullControlName == singleChoicePropertyControl.CtcClearValues.Name)
                    {
                        return;
                    }

                    if (originalSource!.FindParentByType<ContentControl>() is {Name: var singleChoiceSelectNullControlName2} singleChoiceSelectNullControl2 &&
                        singleChoiceSelectNullControlName2 == singleChoicePropertyControl.CtcClearValues.Name)
                    {
                        return;
                    }

                    if (originalSource is Border {Tag: var singleChoiceTextBoxContainerBorderTag} singleChoiceTextBoxContainerBorder &&
                        singleChoiceTextBoxContainerBorderTag == singleChoicePropertyControl.BdrWrapper.Tag)
                    {
                        return;
                    }

                    // To prevent immediate closing when clicking on the input textbox
                    if (originalSource.FindParentByTag<Border>("PropertyControlSingleChoiceContainer") != null)
                    {
                        return;
                    }

                    if (singleChoicePropertyControl.PuOptions.IsOpen)
                    {
                        singleChoicePropertyControl.PuOptions.IsOpen = false;
                    }

                    break;

                // The multiple-choices editor has no clear-values check; any click outside its
                // tagged grid confirms the selections.
                case MultipleChoicesPropertyControl multipleChoicesPropertyControl:
                    if (originalSource is Grid {Tag: var multiChoiceTextBoxContainerGridTag} multiChoiceTextBoxContainerGrid &&
                        multiChoiceTextBoxContainerGridTag == multipleChoicesPropertyControl.GrdWrapper.Tag)
                    {
                        return;
                    }

                    // To Prevent the control from closing when clicking on the multiple choices textbox
                    if (originalSource!.FindParentByTag<Grid>("PropertyControlMultipleChoicesContainer") != null)
                    {
                        return;
                    }

                    multipleChoicesPropertyControl.ConfirmValues();
                    break;
            }
        }

        /// <summary>
        /// When the window loses activation the active editor is settled the same way as an outside
        /// click: text and number editors commit, popup editors close and multiple choices confirm.
        /// </summary>
        private void EnrolmentProcessDialog_OnDeactivated(object sender, EventArgs e)
        {
            switch (ActivePropertyControl)
            {
                case SingleLineTextPropertyControl singleLineTextPropertyControl:
                    singleLineTextPropertyControl.ConfirmValue();
                    break;

                case MultipleLineTextPropertyControl multipleLineTextPropertyControl:
                    multipleLineTextPropertyControl.ConfirmValue();
                    break;

                case NumericPropertyControl numericPropertyControl:
                    numericPropertyControl.ConfirmValue();
                    break;

                case CurrencyPropertyControl currencyPropertyControl:
                    currencyPropertyControl.ConfirmValue();
                    break;

                case PercentPropertyControl percentPropertyControl:
                    percentPropertyControl.ConfirmValue();
                    break;

                case DatePickerPropertyControl datePickerPropertyControl:
                    datePickerPropertyControl.PuDatePicker.IsOpen = false;
                    break;

                case BooleanPropertyControl booleanPropertyControl:
                    booleanPropertyControl.PuOptions.IsOpen = false;
                    break;

                case SingleChoicePropertyControl singleChoicePropertyControl:
                    singleChoicePropertyControl.PuOptions.IsOpen = false;
                    break;

                case MultipleChoicesPropertyControl multipleChoicesPropertyControl:
                    multipleChoicesPropertyControl.ConfirmValues();
                    break;
            }
        }

        /// <summary>
        /// A Popup stays at its screen position when its owner window moves, so open popups are
        /// closed rather than left behind. Text editors keep their state.
        /// </summary>
        private void EnrolmentProcessDialog_OnLocationChanged(object sender, EventArgs e)
        {
            switch (ActivePropertyControl)
            {
                case DatePickerPropertyControl datePickerPropertyControl:
                    datePickerPropertyControl.PuDatePicker.IsOpen = false;
                    break;

                case BooleanPropertyControl booleanPropertyControl:
                    booleanPropertyControl.PuOptions.IsOpen = false;
                    break;

                case SingleChoicePropertyControl singleChoicePropertyControl:
                    singleChoicePropertyControl.PuOptions.IsOpen = false;
                    break;
            }
        }
        #endregion

        #region NONE-OVERRIDE METHODS

        private bool CheckDataChange() => EnrolmentProcessViewModel.CheckDataChange();

        /// <summary>
        /// Null input is ignored. When the incoming number is primary or main, that flag is cleared
        /// on every existing entry. When isUpdated is true, the entry with the same AppId then
        /// takes the new values, and because this happens later in the same iteration it keeps the
        /// new flags. A new number is added only after the loop, so its flags are never cleared.
        /// Example: editing entry 2 to primary clears IsPrimary on entries 1 and 3 and leaves entry
        /// 2 primary.
        /// </summary>
        private void UpdateTelephoneData(Telephone updatedTelephone, bool isUpdated)
        {
            if (updatedTelephone == null)
            {
                return;
            }

            foreach (var existingTelephone in EnrolmentProcessViewModel.Student.Telephones)
            {
                if (updatedTelephone.IsPrimary.ToBoolean())
                {
                    existingTelephone.IsPrimary = false;
                }

                if (updatedTelephone.IsMain.ToBoolean())
                {
                    existingTelephone.IsMain = false;
                }

                if (isUpdated && updatedTelephone.AppId == existingTelephone.AppId)
                {
                    existingTelephone.Type = updatedTelephone.Type;
                    existingTelephone.Number = updatedTelephone.Number;
                    existingTelephone.IsPrimary = updatedTelephone.IsPrimary;
                    existingTelephone.DisplayType = updatedTelephone.DisplayType;
                    existingTelephone.IsMain = updatedTelephone.IsMain;
                    existingTelephone.UpdatedAt = updatedTelephone.UpdatedAt;
                }
            }

            if (!isUpdated)
            {
                EnrolmentProcessViewModel.Student.Telephones.Add(updatedTelephone);
            }

            UpdateTelephoneBoxUI();

            // The display telephone is recalculated after the list changes, so it reflects the
            // primary and main flags just set.
            EnrolmentProcessViewModel.CalculateDisplayTelephone();
        }

        /// <summary>
        /// The 200 ms wait lets the list lay out the changed items before the scroll bar's
        /// visibility is read.
        /// </summary>
        private async void UpdateTelephoneBoxUI()
        {
            await ThreadHelpers.Sleep(200.Milliseconds());
            var scrollViewer = LsbTelephones?.FindChildByType<ScrollViewer>();
            var scrollBarVisibility = scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility.ToBoolean();
            // When the vertical scroll bar shows, the header gets a right margin of 17 so its
            // columns line up with the rows beside the bar; the bottom separator's visibility
            // follows the same flag.
            BdrTelephonesHeader.Margin = new Thickness(0, 0, scrollBarVisibility ? 17 : 0, 0);
            BdrBottomSeparator.Visibility = scrollBarVisibility.ToVisibility(false);
        }
        #endregion
    }
}
