/*
 * Click, mouse-wheel and hover handlers for the enrolment process dialog, all working on the
 * shared EnrolmentProcessViewModel and its Student. Long work (auto-allocation, un-enrolment) runs
 * on a background task behind the OvcLoading overlay. The dialog then refreshes the timetable and
 * requirements, saves, and reports either a reload modal (when ErrorCode is set) or a snackbar
 * alert (when only ErrorMessage is set). The status buttons ask for confirmation and then change
 * only the in-memory Student status strings and their badges; they make no save call. Enrol checks
 * requirements and grades, saves, and closes the dialog after a short pause when no error is
 * reported.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Views.Controls;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Humanizer;
using Telerik.Windows.Controls;
using ListBox = System.Windows.Controls.ListBox;
using Snackbar = MaterialDesignThemes.Wpf.Snackbar;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class EnrolmentProcessDialog
    {
        #region LOAD SECTION HANDLER

        /// <summary>
        /// Allocates classes automatically but does not save them; the success text asks the user
        /// to press ENROL, which is where the allocation gets persisted.
        /// </summary>
        private async void BtnAutoAllocateClasses_OnClick(object sender, RoutedEventArgs e)
        {            
            Log.Event("Button BtnAutoAllocateClasses is OnClick");

            // The loading overlay goes up first, and the awaited pause gives it a chance to render
            // before the background work starts.
            OvcLoading.ShowLoading();
            await ThreadHelpers.Sleep();

            // The allocation runs on the thread pool so the UI thread stays responsive. The await
            // resumes on the UI thread, so the view refresh after it can touch controls.
            await Task.Run(() =>
            {
                // Process auto allocate classes
                EnrolmentProcessViewModel.HandleAutoAllocateClasses();
            });

            // The timetable and requirement views are rebuilt from the view model's new allocation
            // state before the overlay is removed.
            ReUpdateTimetableAndRequirements();
                
            await ThreadHelpers.Sleep();
            OvcLoading.HideLoading();

            // The view model reports failure through ErrorMessage rather than an exception. A
            // non-blank message replaces the success snackbar.
            if (EnrolmentProcessViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
            {
                SnbEnrolmentProcess.ShowMessage(EnrolmentProcessViewModel.ErrorMessage, SharedEnums.MessageType.Alert);
                return;
            }

            SnbEnrolmentProcess.ShowMessage("Classes have been allocated. Please click 'ENROL' to save classes and enrol student", SharedEnums.MessageType.Success);
        }

        /// <summary>
        /// Un-enrols the student only after confirmation, then persists the result immediately,
        /// unlike auto-allocation.
        /// </summary>
        private async void BtnUnEnrol_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button BtnUnEnrol is OnClick");

            // Show confirm
            var confirm = new ConfirmDialog($"Do you want to un-enrol student {EnrolmentProcessViewModel.Student.FullName}?");
            confirm.ShowModal();
            // A null or false dialog result counts as cancel, so nothing changes.
            if (!confirm.GetResult().ToBoolean())
            {
                return;
            }

            OvcLoading.ShowLoading();
            await ThreadHelpers.Sleep();

            await Task.Run(() =>
            {
                // Process un-enrol classes
                EnrolmentProcessViewModel.HandleUnEnrol();                
            });

            // The status is reset to "Ready To Enrol" and the badge redrawn before saving, so the
            // saved record carries the new status.
            EnrolmentProcessViewModel.Student.EnrollmentStatus = "Ready To Enrol";
            UpdateEnrolmentStatusUI();

            ReUpdateTimetableAndRequirements();
            await SaveChanges();            

            // This flag is set before the error checks, so it stays true even when an error path
            // returns early.
            _dialogResult = true;
            await ThreadHelpers.Sleep();
            OvcLoading.HideLoading();

            // ErrorCode is checked before ErrorMessage: a code sends the user to the reload modal
            // with both values, and only a bare message gets the snackbar alert.
            if (EnrolmentProcessViewModel.ErrorCode.IsNotNullOrWhiteSpace())
            {
                ShowReloadModal(EnrolmentProcessViewModel.ErrorCode, EnrolmentProcessViewModel.ErrorMessage);
                return;
            }
            if (EnrolmentProcessViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
            {
                SnbEnrolmentProcess.ShowMessage(EnrolmentProcessViewModel.ErrorMessage, SharedEnums.MessageType.Alert);
                return;
            }

            SnbEnrolmentProcess.ShowMessage("Classes have been un-enrolled and saved successfully", SharedEnums.MessageType.Success);
        }

        /// <summary>
        /// Enrol checks requirements and grades before any change. On success it marks the student
        /// Enrolled with a Completed application, saves, and closes the dialog.
        /// </summary>
        private async void BtnEnroll_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Enroll is OnClick");

            // When the requirements check fails, the grade row is shrunk to its minimum height,
            // the same layout the "expand requirements" border produces, which puts the
            // requirements area in view.
            if (!IsValidRequirements(true))
            {
                RdGradeDataContainer.Height = new GridLength(RdGradeDataContainer.MinHeight);
                return;
            }

            // Grade validation runs only after the requirements pass, so a student failing both
            // only gets the requirements feedback.
            if (!ValidateGradeResults())
            {
                return;
            }

            // Both statuses are set in memory and the two badges refreshed before SaveChanges, so
            // the saved record includes them.
            EnrolmentProcessViewModel.Student.EnrollmentStatus = "Enrolled";
            EnrolmentProcessViewModel.Student.ApplicationStatus = "Completed";
            UpdateApplicationStatusUI();
            UpdateEnrolmentStatusUI();

            await SaveChanges();
            
            _dialogResult = true;

            // On either error path the dialog stays open with its statuses already changed in
            // memory.
            if (EnrolmentProcessViewModel.ErrorCode.IsNotNullOrWhiteSpace())
            {
                ShowReloadModal(EnrolmentProcessViewModel.ErrorCode, EnrolmentProcessViewModel.ErrorMessage);
                return;
            }
            if (EnrolmentProcessViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
            {
                SnbEnrolmentProcess.ShowMessage(EnrolmentProcessViewModel.ErrorMessage, SharedEnums.MessageType.Alert);
                return;
            }

            // A one-second pause, built with Humanizer's Seconds() extension, comes before
            // closing. The unsaved-change flag is cleared only after a save that reported no
            // error.
            await ThreadHelpers.Sleep(1.Seconds());
            _needSaveChange = false;
            Close();
        }        

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Close is OnClick");

            Close();
        }

        /// <summary>
        /// Saves without closing, passing false to SaveChanges unlike the other save paths. Success
        /// shows no message; only errors are reported.
        /// </summary>
        private async void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Save is OnClick");

            await SaveChanges(false);

            _dialogResult = true;
            
            if (EnrolmentProcessViewModel.ErrorCode.IsNotNullOrWhiteSpace())
            {
                ShowReloadModal(EnrolmentProcessViewModel.ErrorCode, EnrolmentProcessViewModel.ErrorMessage);
                return;
            }

            if (EnrolmentProcessViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
            {
                SnbEnrolmentProcess.ShowMessage(EnrolmentProcessViewModel.ErrorMessage, SharedEnums.MessageType.Alert);
            }
        }

        private void BtnGoToCourseSelection_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button GoToCourseSelection is OnClick");

            // Checking the step radio button switches the dialog to the course selection section.
            RbtnCourseSelection.Check();
        }

        private void BtnBackToStudentProfile_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button BackToStudentProfile is OnClick");

            RbtnStudentProfile.Check();
        }

        private void BtnSaveGeneralNotesOverlay_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button SaveGeneralNotesOverlay is OnClick");

            // Update data
            EnrolmentProcessViewModel.Student.GeneralNotes = TxtGeneralNotes.Text.Trim();
            
            GrdGeneralNotesOverlay.Hide();

            SnbEnrolmentProcess.ShowMessage("General notes updated", SharedEnums.MessageType.Success);
        }

        /// <summary>
        /// The enrolment-status buttons below share one pattern: confirm, lock the UI with both
        /// overlays, set a fixed status string, redraw the badge, unlock, and notify. None of them
        /// saves.
        /// </summary>
        private async void BtnDetailsToBeChecked_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button DetailsToBeChecked is OnClick");

            // Show confirm
            var confirm = new ConfirmDialog($"Do you want to move student {EnrolmentProcessViewModel.Student.FullName} to Details To Be Checked?");
            confirm.ShowModal();
            if (!confirm.GetResult().ToBoolean())
            {
                return;
            }

            // Really move student to new enrolment status
            OvcLoading.ShowLoading();
            // BdrMainOverlay covers the dialog on top of the loading spinner, so no other control
            // can be clicked while the status changes.
            BdrMainOverlay.Show();
            await ThreadHelpers.Sleep();

            // Only this in-memory value changes. It reaches storage on a later Save, Enrol or
            // Un-enrol.
            EnrolmentProcessViewModel.Student.EnrollmentStatus = "Details To Be Checked";
            UpdateEnrolmentStatusUI();
            
            await ThreadHelpers.Sleep();
            BdrMainOverlay.Hide();
            OvcLoading.HideLoading();

            SnbEnrolmentProcess.ShowMessage("Changed enrolment status to Details To Be Checked!");
        }

        private async void BtnReadyToEnrol_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button ReadyToEnrol is OnClick");

            // Show confirm
            var confirm = new ConfirmDialog($"Do you want to move student {EnrolmentProcessViewModel.Student.FullName} to Ready To Enrol?");
            confirm.ShowModal();
            if (!confirm.GetResult().ToBoolean())
            {
                return;
            }

            // Really move student to new enrolment status
            OvcLoading.ShowLoading();
            BdrMainOverlay.Show();
            await ThreadHelpers.Sleep();

            EnrolmentProcessViewModel.Student.EnrollmentStatus = "Ready To Enrol";
            UpdateEnrolmentStatusUI();

            await ThreadHelpers.Sleep();
            BdrMainOverlay.Hide();
            OvcLoading.HideLoading();

            SnbEnrolmentProcess.ShowMessage("Changed enrolment status to Ready To Enrol!");
        }

        private async void BtnEnrolmentWaiting_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button EnrolmentWaiting is OnClick");

            // Show confirm
            var confirm = new ConfirmDialog($"Do you want to add student {EnrolmentProcessViewModel.Student.FullName} to the Enrolment Waiting List list?");
            confirm.ShowModal();
            if (!confirm.GetResult().ToBoolean())
            {
                return;
            }

            // Really move student to new enrolment status
            OvcLoading.ShowLoading();
            BdrMainOverlay.Show();
            await ThreadHelpers.Sleep();

            EnrolmentProcessViewModel.Student.EnrollmentStatus = "Enrolment Waiting List";
            UpdateEnrolmentStatusUI();

            await ThreadHelpers.Sleep();
            BdrMainOverlay.Hide();
            OvcLoading.HideLoading();

            SnbEnrolmentProcess.ShowMessage("Changed enrolment status to Enrolment Waiting List!");
        }

        private async void BtnDeclineEnrolment_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button DeclineEnrolment is OnClick");

            // Show confirm
            var confirm = new ConfirmDialog($"Do you want to decline student {EnrolmentProcessViewModel.Student.FullName}?");
            confirm.ShowModal();
            if (!confirm.GetResult().ToBoolean())
            {
                return;
            }

            // Really move student to new enrolment status            
            OvcLoading.ShowLoading();
            BdrMainOverlay.Show();
            await ThreadHelpers.Sleep();

            EnrolmentProcessViewModel.Student.EnrollmentStatus = "Enrolment Declined";
            UpdateEnrolmentStatusUI();

            await ThreadHelpers.Sleep();
            BdrMainOverlay.Hide();
            OvcLoading.HideLoading();

            SnbEnrolmentProcess.ShowMessage("Changed enrolment status to Enrolment Declined!");
        }

        /// <summary>
        /// The application-status buttons follow the same confirm-and-overlay pattern but change
        /// ApplicationStatus and its badge instead of the enrolment status.
        /// </summary>
        private async void BtnCompletedApplication_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Completed is OnClick");

            // Show confirm
            var confirm = new ConfirmDialog($"Do you want to change application status of the student {EnrolmentProcessViewModel.Student.FullName} to Completed?");
            confirm.ShowModal();
            if (!confirm.GetResult().ToBoolean())
            {
                return;
            }

            // Really move student to new application status            
            OvcLoading.ShowLoading();
            BdrMainOverlay.Show();
            await ThreadHelpers.Sleep();

            EnrolmentProcessViewModel.Student.ApplicationStatus = "Completed";
            UpdateApplicationStatusUI();

            await ThreadHelpers.Sleep();
            BdrMainOverlay.Hide();
            OvcLoading.HideLoading();

            SnbEnrolmentProcess.ShowMessage("Changed application status to Completed!");
        }

        private async void BtnIncompleteApplication_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button IncompleteApplication is OnClick");

            // Show confirm
            var confirm = new ConfirmDialog($"Do you want to change application status of the student {EnrolmentProcessViewModel.Student.FullName} to Incomplete?");
            confirm.ShowModal();
            if (!confirm.GetResult().ToBoolean())
            {
                return;
            }

            // Really move student to new application status            
            OvcLoading.ShowLoading();
            BdrMainOverlay.Show();
            await ThreadHelpers.Sleep();

            EnrolmentProcessViewModel.Student.ApplicationStatus = "Incomplete";
            UpdateApplicationStatusUI();

            await ThreadHelpers.Sleep();
            BdrMainOverlay.Hide();
            OvcLoading.HideLoading();

            SnbEnrolmentProcess.ShowMessage("Changed application status to Incomplete!");
        }

        private void BtnAddNewTelephone_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button AddNewTelephone is OnClick");

            // The telephone dialog gets the dialog's _student field, not
            // EnrolmentProcessViewModel.Student.
            var dialog = new UpdateStudentTelephoneDataDialog(_student);
            dialog.ShowModal();            
            // A null or false result means the user cancelled, and no telephone is added.
            if (!dialog.GetResult().ToBoolean())
            {
                return;
            }            
            // The telephone returned by the dialog is passed to UpdateTelephoneData with false as
            // the second argument.
            UpdateTelephoneData(dialog.GetTelephone(), false);
        }

        /// <summary>
        /// Every change of step selection rebuilds the visible section through GenerateSectionUI,
        /// so section content always matches the selected step.
        /// </summary>
        private async void LsbSteps_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Log.Event("ListBox Steps is OnSelectionChanged");

            // Load data of further
            await GenerateSectionUI();
        }

        /// <summary>
        /// Wheel scrolling over the block headers moves the course-selection scroll viewer
        /// vertically, one line per notch.
        /// </summary>
        private void LsbBlockHeaders_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // If the header list has no ScrollViewer in its visual tree (for example before its
            // template is applied), the wheel is ignored.
            if (LsbBlockHeaders.FindChildByType<ScrollViewer>() == null) return;

            // A negative Delta means the wheel was rolled toward the user, which scrolls down;
            // zero or positive scrolls up.
            if (e.Delta < 0)
            {
                SvCourseSelection.LineDown();
            }
            else
            {
                SvCourseSelection.LineUp();
            }
        }

        /// <summary>
        /// Shift plus wheel over the course rows scrolls the header list and every block row
        /// sideways by the same amount, keeping the columns aligned.
        /// </summary>
        private void LsbCourses_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The comparison covers all modifier flags, so Shift must be held alone; Ctrl+Shift or
            // Alt+Shift falls through to normal wheel handling.
            if (Keyboard.Modifiers != ModifierKeys.Shift) return;

            var scrollViewer = LsbBlockHeaders.FindChildByType<ScrollViewer>();

            if (scrollViewer == null) return;
            // Each notch moves two lines. Delta > 0 (wheel away from the user) goes left, anything
            // else goes right.
            if (e.Delta > 0)
            {
                scrollViewer.LineLeft();
                scrollViewer.LineLeft();
            }
            else
            {
                scrollViewer.LineRight();
                scrollViewer.LineRight();
            }

            // Only child ListBoxes whose ItemsSource is an ObservableCollection<Block> are block
            // rows; other nested list boxes are left alone.
            foreach (var listBoxChild in LsbCourses.ChildrenOfType<ListBox>().ToList().Where(lb => lb.ItemsSource is ObservableCollection<Block>).ToList())
            {
                // A row without a ScrollViewer is skipped by the null-conditional calls instead of
                // throwing.
                var listBoxChildScroll = listBoxChild.FindChildByType<ScrollViewer>();
                
                if (e.Delta > 0)
                {
                    listBoxChildScroll?.LineLeft();
                    listBoxChildScroll?.LineLeft();
                }
                else
                {
                    listBoxChildScroll?.LineRight();
                    listBoxChildScroll?.LineRight();
                }
            }

            // The horizontal scrollbar is synced to the header list's offset so it reflects the
            // new position.
            SbTimetableHorizontal.Value = scrollViewer.HorizontalOffset;
            // Marking the event handled stops the same wheel notch from also scrolling the course
            // list vertically.
            e.Handled = true;
        }

        #endregion

        #region CUSTOMIZE SECTION HANDLER

        /// <summary>
        /// The enrolment and application action overlays follow the mouse: entering the container
        /// shows them and leaving hides them.
        /// </summary>
        private void GrdEnrolmentActionsContainer_OnMouseEnter(object sender, MouseEventArgs e)
        {
            GrdEnrolmentActionsOverlay.Show();
        }

        private void GrdEnrolmentActionsContainer_OnMouseLeave(object sender, MouseEventArgs e)
        {
            GrdEnrolmentActionsOverlay.Hide();
        }

        private void GrdApplicationActionsContainer_OnMouseEnter(object sender, MouseEventArgs e)
        {
            GrdApplicationActionsOverlay.Show();
        }

        private void GrdApplicationActionsContainer_OnMouseLeave(object sender, MouseEventArgs e)
        {
            GrdApplicationActionsOverlay.Hide();
        }

        private void BdrViewTelephones_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border ApplicationStatus is OnPreviewMouseLeftButtonDown");

            // The overlay is shown before its contents are refreshed from the current telephone
            // data.
            GrdTelephonesOverlay.Show();
            UpdateTelephoneBoxUI();
        }

        private void BdrExpandGrades_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border ExpandGrades is OnPreviewMouseLeftButtonDown");

            // The grade row is expanded to its maximum height; the requirements border below sets
            // it back to the minimum. These two heights are the only states these handlers use.
            RdGradeDataContainer.Height = new GridLength(RdGradeDataContainer.MaxHeight);
        }

        private void BdrExpandRequirements_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border ExpandRequirements is OnPreviewMouseLeftButtonDown");

            RdGradeDataContainer.Height = new GridLength(RdGradeDataContainer.MinHeight);
        }

        private void BdrApplicationStatus_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border ApplicationStatus is OnPreviewMouseLeftButtonDown");

            // A click on the status badge also opens the action overlay, and leaving the badge
            // hides it again, for the case where the container's hover events don't fire.
            GrdApplicationActionsOverlay.Show();
        }

        private void BdrApplicationStatus_OnMouseLeave(object sender, MouseEventArgs e)
        {
            GrdApplicationActionsOverlay.Hide();
        }

        private void BdrEnrolmentStatus_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border EnrolmentStatus is OnPreviewMouseLeftButtonDown");

            GrdEnrolmentActionsOverlay.Show();
        }

        private void BdrEnrolmentStatus_OnMouseLeave(object sender, MouseEventArgs e)
        {
            GrdEnrolmentActionsOverlay.Hide();
        }
        
        private void BdrGeneralNotes_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border GeneralNotes is OnPreviewMouseLeftButtonDown");

            // Update UI
            BdrGeneralNotes.ToolTip = TxtGeneralNotes.Text = EnrolmentProcessViewModel.Student.GeneralNotes;
            GrdGeneralNotesOverlay.Show();
        }

        /// <summary>
        /// Clicking the overlay backdrop closes it without saving, like the close border.
        /// </summary>
        private void BdrGeneralNotesOverlay_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border GeneralNotesOverlay is OnPreviewMouseLeftButtonDown");

            GrdGeneralNotesOverlay.Hide();
        }
        private void BdrInterviewNotes_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border InterviewNotes is OnPreviewMouseLeftButtonDown");

            SnbEnrolmentProcess.ShowMessage("Coming soon!");
        }

        private void BdrCloseGeneralNotesOverlay_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border CloseGeneralNotesOverlay is OnPreviewMouseLeftButtonDown");

            GrdGeneralNotesOverlay.Hide();
        }

        private void BdrCloseTelephonesOverlay_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border CloseTelephonesOverlay is OnPreviewMouseLeftButtonDown");

            GrdTelephonesOverlay.Hide();
        }

        #endregion
    }
}
