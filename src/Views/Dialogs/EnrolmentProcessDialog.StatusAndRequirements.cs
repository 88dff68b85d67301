/*
 * Shows a student's application and enrolment status, builds the section controls for the selected
 * step, and checks the enrolment requirements for the chosen courses, all within the enrolment
 * process dialog. The two status methods first rewrite the stored status into its canonical
 * spelling, then switch on the exact text to pick colours and decide which status buttons appear.
 * UpdateApplicationStatusUI ends by calling UpdateEnrolmentStatusUI, so both panels refresh
 * together. UpdateRequirementsUI sets which requirement rows are visible, and IsValidRequirements
 * only tests the rules whose rows are visible, so a rule's result depends on that visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Views.Controls;
using AdmissionsPlus.Views.Controls.PropertyControls;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Humanizer;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using Telerik.Windows.Controls.TreeListView;
using Telerik.Windows.Data;
using PropertyChangedCallback = System.Windows.PropertyChangedCallback;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class EnrolmentProcessDialog
    {
        /// <summary>
        /// Each branch compares the stored status and a literal, both passed through ToLowerTrim.
        /// On a match it writes the literal back to the student, so the switch below, which
        /// compares exact strings, can match. Text that matches no branch is left as it is and
        /// falls to the default case.
        /// </summary>
        private void UpdateEnrolmentStatusUI()
        {
            if (EnrolmentProcessViewModel.Student.EnrollmentStatus.ToLowerTrim() == "Pending".ToLowerTrim())
            {
                EnrolmentProcessViewModel.Student.EnrollmentStatus = "Pending";
            }
            else if (EnrolmentProcessViewModel.Student.EnrollmentStatus.ToLowerTrim() == "Details To Be Checked".ToLowerTrim())
            {
                EnrolmentProcessViewModel.Student.EnrollmentStatus = "Details To Be Checked";
            }
            else if (EnrolmentProcessViewModel.Student.EnrollmentStatus.ToLowerTrim() == "Ready To Enrol".ToLowerTrim())
            {
                EnrolmentProcessViewModel.Student.EnrollmentStatus = "Ready To Enrol";
            }
            else if (EnrolmentProcessViewModel.Student.EnrollmentStatus.ToLowerTrim() == "Enrolled".ToLowerTrim())
            {
                EnrolmentProcessViewModel.Student.EnrollmentStatus = "Enrolled";
            }
            else if (EnrolmentProcessViewModel.Student.EnrollmentStatus.ToLowerTrim() == "Enrolment Waiting List".ToLowerTrim())
            {
                EnrolmentProcessViewModel.Student.EnrollmentStatus = "Enrolment Waiting List";
            }
            else if (EnrolmentProcessViewModel.Student.EnrollmentStatus.ToLowerTrim() == "Enrolment Declined".ToLowerTrim())
            {
                EnrolmentProcessViewModel.Student.EnrollmentStatus = "Enrolment Declined";
            }
            
            // Every button and the warning border are hidden first, and the switch then shows only
            // the buttons that fit the current status. Without this reset, buttons from an earlier
            // status would stay visible.
            TxblEnrolmentStatus.Text = EnrolmentProcessViewModel.Student.EnrollmentStatus;
            BtnDetailsToBeChecked.Hide(false);
            BtnReadyToEnrol.Hide(false);
            BtnEnrolmentWaiting.Hide(false);
            BtnDeclineEnrolment.Hide(false);
            BdrEnrolmentWarning.Hide(false);
            // Pending offers all four buttons. Each later stage offers fewer: Details To Be
            // Checked offers three and Ready To Enrol offers two. Enrolled, Waiting List and
            // Declined offer only Ready To Enrol, and an unrecognised status leaves every button
            // hidden.
            switch (EnrolmentProcessViewModel.Student.EnrollmentStatus)
            {
                case "Pending":
                    BdrEnrolmentStatus.Background = SharedConstants.COLOR_BLOCK;
                    TxblEnrolmentStatus.Foreground = SharedConstants.COLOR_CHART_PLUM;
                    TxblEnrolmentStatusTitle.Foreground = SharedConstants.COLOR_CHART_PLUM;
                    BtnDetailsToBeChecked.Show();
                    BtnReadyToEnrol.Show();
                    BtnEnrolmentWaiting.Show();
                    BtnDeclineEnrolment.Show();
                    break;
                case "Details To Be Checked":
                    BdrEnrolmentStatus.Background = SharedConstants.COLOR_BLOCK;
                    TxblEnrolmentStatus.Foreground = SharedConstants.COLOR_TEXT;
                    TxblEnrolmentStatusTitle.Foreground = SharedConstants.COLOR_TEXT;
                    BtnReadyToEnrol.Show();
                    BtnEnrolmentWaiting.Show();
                    BtnDeclineEnrolment.Show();
                    break;
                case "Ready To Enrol":
                    BdrEnrolmentStatus.Background = SharedConstants.COLOR_BLOCK;
                    TxblEnrolmentStatus.Foreground = SharedConstants.COLOR_MAIN;
                    TxblEnrolmentStatusTitle.Foreground = SharedConstants.COLOR_MAIN;
                    BtnEnrolmentWaiting.Show();
                    BtnDeclineEnrolment.Show();
                    break;
                case "Enrolled":
                    BdrEnrolmentStatus.Background = SharedConstants.COLOR_SUCCESS_BACKGROUND;
                    TxblEnrolmentStatus.Foreground = SharedConstants.COLOR_SUCCESS_TEXT;
                    TxblEnrolmentStatusTitle.Foreground = SharedConstants.COLOR_SUCCESS_TEXT;
                    BtnReadyToEnrol.Show();
                    break;
                case "Enrolment Waiting List":
                    BdrEnrolmentStatus.Background = SharedConstants.COLOR_WARNING_BACKGROUND;
                    TxblEnrolmentStatus.Foreground = SharedConstants.COLOR_WARNING_TEXT;
                    TxblEnrolmentStatusTitle.Foreground = SharedConstants.COLOR_WARNING_TEXT;
                    BtnReadyToEnrol.Show();
                    break;
                case "Enrolment Declined":
                    BdrEnrolmentStatus.Background = SharedConstants.COLOR_FAILED_BACKGROUND;
                    TxblEnrolmentStatus.Foreground = SharedConstants.COLOR_FAILED_TEXT;
                    TxblEnrolmentStatusTitle.Foreground = SharedConstants.COLOR_FAILED_TEXT;
                    BtnReadyToEnrol.Show();
                    break;
                default:
                    BdrEnrolmentStatus.Background = SharedConstants.COLOR_CARD;
                    TxblEnrolmentStatus.Foreground = SharedConstants.COLOR_DARK_GRAY;
                    TxblEnrolmentStatusTitle.Foreground = SharedConstants.COLOR_DARK_GRAY;
                    break;
            }
        }

        /// <summary>
        /// Only "Completed" and "Incomplete" are rewritten to their canonical spelling. "Declined"
        /// therefore reaches its case only when it is already stored with that exact text.
        /// </summary>
        private void UpdateApplicationStatusUI()
        {
            if (EnrolmentProcessViewModel.Student.ApplicationStatus.ToLowerTrim() == "Completed".ToLowerTrim())
            {
                EnrolmentProcessViewModel.Student.ApplicationStatus = "Completed";
            }
            else if (EnrolmentProcessViewModel.Student.ApplicationStatus.ToLowerTrim() == "Incomplete".ToLowerTrim())
            {
                EnrolmentProcessViewModel.Student.ApplicationStatus = "Incomplete";
            }
            
            TxblApplicationStatus.Text = EnrolmentProcessViewModel.Student.ApplicationStatus;
            BtnCompletedApplication.Hide(false);
            BtnIncompleteApplication.Hide(false);
            // Completed offers Incomplete and the reverse. Declined offers only Completed, and any
            // other value, empty text included, shows both buttons over a gray background.
            switch (EnrolmentProcessViewModel.Student.ApplicationStatus)
            {
                case "Completed":
                    BdrApplicationStatus.Background = SharedConstants.COLOR_CHART_PURPLE;
                    TxblApplicationStatusHeader.Foreground = SharedConstants.COLOR_WHITE;
                    TxblApplicationStatus.Foreground = SharedConstants.COLOR_WHITE;
                    BtnIncompleteApplication.Show();
                    break;
                case "Incomplete":
                    BdrApplicationStatus.Background = SharedConstants.COLOR_BLOCK;
                    TxblApplicationStatusHeader.Foreground = SharedConstants.COLOR_TEXT;
                    TxblApplicationStatus.Foreground = SharedConstants.COLOR_TEXT;
                    BtnCompletedApplication.Show();
                    break;
                case "Declined":
                    BdrApplicationStatus.Background = SharedConstants.COLOR_CARD;
                    TxblApplicationStatusHeader.Foreground = SharedConstants.COLOR_RED;
                    TxblApplicationStatus.Foreground = SharedConstants.COLOR_RED;
                    BtnCompletedApplication.Show();
                    break;
                default:
                    BdrApplicationStatus.Background = SharedConstants.COLOR_CHART_GRAY;
                    TxblApplicationStatusHeader.Foreground = SharedConstants.COLOR_TEXT;
                    TxblApplicationStatus.Foreground = SharedConstants.COLOR_TEXT;
                    BtnIncompleteApplication.Show();
                    BtnCompletedApplication.Show();
                    break;
            }
            
            // Refreshes the enrolment panel as well, so callers that change the application status
            // need only this one call.
            UpdateEnrolmentStatusUI();
        }

        /// <summary>
        /// Rebuilds the right-hand panel for the step selected in LsbSteps. Pass isSectionLoaded =
        /// true to reuse the sections already in the view model instead of loading them again.
        /// </summary>
        private async Task GenerateSectionUI(bool isSectionLoaded = false)
        {
            if (LsbSteps.SelectedItem is not Step selectedStep)
            {
                // When no step is selected, the error is suppressed if sections were preloaded or
                // the dialog is still loading. The main overlay is removed in every case so the
                // dialog does not stay blocked.
                if (!isSectionLoaded && !_isLoading)
                    SnbEnrolmentProcess.ShowMessage("Cannot load step data", SharedEnums.MessageType.Error);
                BdrMainOverlay.Hide(false);
                return;
            }

            OvcLoading.ShowLoading();
            BdrStepDetailsOverlay.Show();
            
            TxblStepName.Text = selectedStep.Name;
            SpnStepDetails.Children.Clear();
            CboSections.Enable();
            ScvStepDetails.ScrollToTop();
            await 0.Milliseconds().Sleep();

            // Sections are loaded on a thread-pool thread. Only after this await does the method
            // read EnrolmentProcessViewModel.Sections.
            if (!isSectionLoaded)
                await Task.Run(() => EnrolmentProcessViewModel.LoadSections(selectedStep));

            // With no sections, the step overlay and spinner are cleared and section picking is
            // disabled. BdrMainOverlay is not hidden on this path.
            if (EnrolmentProcessViewModel.Sections.IsEmpty())
            {
                CboSections.Disable();
                SnbEnrolmentProcess.ShowMessage("Cannot load section data", SharedEnums.MessageType.Error);
                BdrStepDetailsOverlay.Hide(false);
                OvcLoading.HideLoading();
                return;
            }

            // The SectionControl instances are created inside Dispatcher.Invoke because WPF
            // elements must be created and added on the UI thread. Task.Run only moves the caller
            // that waits on Invoke.
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    foreach (var section in EnrolmentProcessViewModel.Sections)
                    {
                        var control = new SectionControl(section, this);
                        // Every section after the first gets a 16-unit top gap. IndexOf returns
                        // the first match, so a section reference that appears twice would get the
                        // first one's spacing both times.
                        if (EnrolmentProcessViewModel.Sections.IndexOf(section) > 0)
                            control.Margin = new Thickness(0, 16, 0, 0);
                        SpnStepDetails.Children.Add(control);
                    }
                });
            });
            
            await 0.Milliseconds().Sleep();

            // The section picker is reset to the first section only after all controls are added,
            // and then the overlays and spinner are cleared.
            CboSections.SelectedIndex = 0;
            BdrStepDetailsOverlay.Hide(false);
            BdrMainOverlay.Hide(false);
            OvcLoading.HideLoading();

            // A grade-result check that was requested earlier is finished here, once the controls
            // exist. The method switches to the student profile, brings the grade result control
            // into view, shows the saved message, and clears the flag so this runs only once.
            if (_isValidatingGradeResults)
            {
                RbtnStudentProfile.Check();
                await 0.Milliseconds().Sleep();
                
                SpnStepDetails.FindChildByType<GradeResultPropertyControl>()?.BringIntoView();
                SnbEnrolmentProcess.ShowMessage(_gradeResultErrorMessage, SharedEnums.MessageType.Error);
                
                _isValidatingGradeResults = false;
            }
        }

        /// <summary>
        /// Checks every rule whose row is visible and always updates the row icons. It returns true
        /// without checking the flags when needShowMessage is false, so only a call with true gives
        /// a real verdict. With true, the first failing rule in the fixed order below shows its
        /// message and returns false.
        /// </summary>
        public bool IsValidRequirements(bool needShowMessage = false)
        {
            bool showErrorIsFormGroupRequired = false;
            bool showErrorMinimumLearningHours = false;
            bool showErrorMaximumLearningHours = false;
            bool showErrorMinimumRequiredCourses = false;
            bool showErrorMaximumRequiredCourses = false;
            bool showErrorIsAllCompulsorySelected = false;
            bool showErrorIsAllSelectedCoursesAssigned = false;
            bool showErrorMinimumSelectionCourse = false;
            
            List<Course> selectedCourses = EnrolmentProcessViewModel.SelectedCourses.ToList();
            // Only courses with an assigned class add hours, and a missing value counts as 0. For
            // example, 30 hours (assigned), 20 hours (unassigned) and null (assigned) give a total
            // of 30.
            double totalLearningHoursAssigned = EnrolmentProcessViewModel.SelectedCourses.Where(c => c.IsClassSelected).Sum(c => c.LearningHours ?? 0);
            // This is null when there is no enrolment setting. Every comparison against it further
            // down then evaluates to false, so its rule never fails.
            int? requiredNumberOfCourses = EnrolmentProcessViewModel.EnrolmentSetting?.RequiredNumberOfCourses.ToInt();
            
            if (GrdIsFormGroupRequired.IsVisible && CboFormGroup.SelectedIndex < 0)
            {
                showErrorIsFormGroupRequired = true;
            }

            // These are lifted nullable comparisons. A missing setting makes them false, while a
            // total of 30 against a minimum of 40 sets the error.
            if (GrdMinimumLearningHours.IsVisible && totalLearningHoursAssigned < EnrolmentProcessViewModel.EnrolmentSetting?.MinimumLearningHours.ToInt())
            {
                showErrorMinimumLearningHours = true;
            }
            
            if (GrdMaximumLearningHours.IsVisible && totalLearningHoursAssigned > EnrolmentProcessViewModel.EnrolmentSetting?.MaximumLearningHours.ToInt())
            {
                showErrorMaximumLearningHours = true;
            }
            
            // The course-count limits count every selected course, whether or not a class has been
            // assigned to it.
            if (GrdMinimumRequiredCourses.IsVisible && selectedCourses.Count < EnrolmentProcessViewModel.EnrolmentSetting?.MinimumRequiredCourses.ToInt())
            {
                showErrorMinimumRequiredCourses = true;
            }
            
            if (GrdMaximumRequiredCourses.IsVisible && selectedCourses.Count > EnrolmentProcessViewModel.EnrolmentSetting?.MaximumRequiredCourses.ToInt())
            {
                showErrorMaximumRequiredCourses = true;
            }

            if (GrdIsAllCompulsorySelected.IsVisible)
            {
                if (EnrolmentProcessViewModel.CompulsoryCourses.Any(c => !c.IsClassSelected))
                {
                    showErrorIsAllCompulsorySelected = true;
                }
            }
            
            if (GrdIsAllSelectedCoursesAssigned.IsVisible)
            {
                if (EnrolmentProcessViewModel.SelectedCourses.Any(c => !c.IsClassSelected))
                {
                    showErrorIsAllSelectedCoursesAssigned = true;
                }
            }
            
            if (GrdHasCompletedMinimumSelectionCourses.IsVisible)
            {
                // Counts only minimum-selection courses that have an assigned class. With
                // requiredNumberOfCourses = 3 and two assigned courses, the rule fails.
                if (EnrolmentProcessViewModel.MinimumSelectionCourses.Count(c => c.IsClassSelected) < requiredNumberOfCourses)
                {
                    showErrorMinimumSelectionCourse = true;
                }
            }
            
            UpdateRequirementIcon(IcoIsFormGroupRequired, showErrorIsFormGroupRequired);
            UpdateRequirementIcon(IcoMinimumLearningHours, showErrorMinimumLearningHours);
            UpdateRequirementIcon(IcoMaximumLearningHours, showErrorMaximumLearningHours);
            UpdateRequirementIcon(IcoMinimumRequiredCourses, showErrorMinimumRequiredCourses);
            UpdateRequirementIcon(IcoMaximumRequiredCourses, showErrorMaximumRequiredCourses);
            UpdateRequirementIcon(IcoIsAllCompulsorySelected, showErrorIsAllCompulsorySelected);
            UpdateRequirementIcon(IcoIsAllSelectedCoursesAssigned, showErrorIsAllSelectedCoursesAssigned);
            UpdateRequirementIcon(IcoHasCompletedMinimumSelectionCourses, showErrorMinimumSelectionCourse);

            // Every icon has already been refreshed at this point, so a silent call still updates
            // the checklist.
            if (!needShowMessage) return true;
            if (showErrorIsFormGroupRequired)
            {
                SnbEnrolmentProcess.ShowMessage("Choose a form group to proceed",
                    SharedEnums.MessageType.Error);
                return false;
            }

            if (showErrorMinimumLearningHours)
            {
                SnbEnrolmentProcess.ShowMessage("Insufficient learning hours",
                    SharedEnums.MessageType.Error);
                return false;
            }

            if (showErrorMaximumLearningHours)
            {
                SnbEnrolmentProcess.ShowMessage("Exceeded learning hours limit",
                    SharedEnums.MessageType.Error);
                return false;
            }

            if (showErrorMinimumRequiredCourses)
            {
                SnbEnrolmentProcess.ShowMessage("Minimum course selection needed",
                    SharedEnums.MessageType.Error);
                return false;
            }

            if (showErrorMaximumRequiredCourses)
            {
                SnbEnrolmentProcess.ShowMessage("Maximum course limit reached",
                    SharedEnums.MessageType.Error);
                return false;
            }

            if (showErrorIsAllCompulsorySelected)
            {
                SnbEnrolmentProcess.ShowMessage("Select all compulsory courses to proceed",
                    SharedEnums.MessageType.Error);
                return false;
            }     
            
            if (showErrorIsAllSelectedCoursesAssigned)
            {
                SnbEnrolmentProcess.ShowMessage("Assign classes to all chosen courses to continue",
                    SharedEnums.MessageType.Error);
                return false;
            }

            if (showErrorMinimumSelectionCourse)
            {
                // The message takes its number from EnrolmentSetting, while the row label in
                // UpdateRequirementsUI uses EnrolmentProcessViewModel.RequiredNumberOfCourses.
                SnbEnrolmentProcess.ShowMessage($"Assign at least {requiredNumberOfCourses} courses from your selection to continue.",
                    SharedEnums.MessageType.Error);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Shows a red cross for a failing rule and a green check for a passing one.
        /// </summary>
        private void UpdateRequirementIcon(PackIcon icon, bool isInvalid)
        {
            icon.Kind = isInvalid ? PackIconKind.CloseCircle : PackIconKind.CheckCircle;
            icon.Foreground = isInvalid ? SharedConstants.COLOR_RED : SharedConstants.COLOR_GREEN;
        }

        /// <summary>
        /// A threshold row appears only when its setting converts to a number greater than 0. With
        /// no setting the lifted comparison is false, and the form-group row uses ?? false for the
        /// same effect.
        /// </summary>
        public void UpdateRequirementsUI()
        {
            GrdIsFormGroupRequired.Visibility = (EnrolmentProcessViewModel.EnrolmentSetting?.IsFormGroupRequired ?? false).ToVisibility(false);
            GrdMinimumLearningHours.Visibility = (EnrolmentProcessViewModel.EnrolmentSetting?.MinimumLearningHours.ToInt() > 0).ToVisibility(false);
            GrdMaximumLearningHours.Visibility = (EnrolmentProcessViewModel.EnrolmentSetting?.MaximumLearningHours.ToInt() > 0).ToVisibility(false);
            GrdMinimumRequiredCourses.Visibility = (EnrolmentProcessViewModel.EnrolmentSetting?.MinimumRequiredCourses.ToInt() > 0).ToVisibility(false);
            GrdMaximumRequiredCourses.Visibility = (EnrolmentProcessViewModel.EnrolmentSetting?.MaximumRequiredCourses.ToInt() > 0).ToVisibility(false);
            GrdIsAllCompulsorySelected.Visibility = EnrolmentProcessViewModel.CompulsoryCourses.IsNotEmpty().ToVisibility(false);
            GrdIsAllSelectedCoursesAssigned.Visibility = EnrolmentProcessViewModel.SelectedCourses.IsNotEmpty().ToVisibility(false);
            GrdHasCompletedMinimumSelectionCourses.Visibility = EnrolmentProcessViewModel.MinimumSelectionCourses.IsNotEmpty().ToVisibility(false);

            // Humanizer's ToQuantity adds the count and adjusts the noun to it, so 1 gives "1
            // course" and 3 gives "3 courses".
            TxblHasCompletedMinimumSelectionCourses.Text =
                $"Select at least {"courses".ToQuantity(EnrolmentProcessViewModel.RequiredNumberOfCourses)}:";
        }
        
        /// <summary>
        /// Inserts the course into the list in ordinal Title order. With needConfirm true it first
        /// marks the course as confirmed; with false it leaves IsConfirmed as it was.
        /// </summary>
        private void InsertCourse(Course course, ObservableCollection<Course> addToCourses, bool needConfirm = false)
        {
            if (needConfirm)
            {
                course.IsConfirmed = true;
            }
            
            if (addToCourses.Count == 0)
            {
                addToCourses.Add(course);
                return;
            }

            // The course goes in before the first entry whose title is equal to or greater than
            // its own. For example, inserting "Biology" into ["Art", "Maths"] compares greater
            // than "Art" and not greater than "Maths", so it goes in at index 1.
            for (int i = 0; i < addToCourses.Count; i++)
            {
                if (string.CompareOrdinal(course.Title, addToCourses[i].Title) <= 0)
                {
                    addToCourses.Insert(i, course);
                    break;
                }
            }

            // When the loop found no larger title, the course is not in the list yet and is added
            // at the end. When the loop did insert it, its AdmissionsPlusId is present and this
            // append is skipped.
            if (addToCourses.All(c => c.AdmissionsPlusId != course.AdmissionsPlusId))
                addToCourses.Add(course);
        }
        
        private void InitTimers()
        {
            Log.Event("Initializing timers");
            // The timer runs on the UI dispatcher at Background priority and ticks once a second
            // from the moment it starts.
            _loadingTimer = new DispatcherTimer(DispatcherPriority.Background) {Interval = 1.Seconds()};
            _loadingTimer.Tick += LoadingTimer_OnTick;
            _loadingTimer.Start();
        }

        /// <summary>
        /// Refreshes the timetable display and the view model's timetable data, then re-runs course
        /// validation. It then refreshes the requirement icons through a silent IsValidRequirements
        /// call, whose result is ignored, and finally resets row visibility and the
        /// minimum-selection label.
        /// </summary>
        public void ReUpdateTimetableAndRequirements()
        {
            UpdateTimetableUI();
            EnrolmentProcessViewModel.UpdateTimetableData();
            EnrolmentProcessViewModel.UpdateCoursesValidation();
            IsValidRequirements();
            UpdateRequirementsUI();
        }
    }
}
