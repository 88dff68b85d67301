/*
 * Mouse handlers that move courses between the offer, confirmed, preferred and waiting lists, and
 * keep CourseClasses in step with the first confirmed course. Confirming the first course switches
 * the grid to the confirm layout; removing the last one restores it and refills CourseClasses from
 * ClassesInEnglish. Clicking a class makes it the selected class of its confirmed course. Courses
 * are matched by AdmissionsPlusId throughout, and most moves end with FilterOfferProcessCourses so
 * the filtered view reflects the changed lists. Other handlers edit, copy or remove a second
 * contact's telephone number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Views.UserControls;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Humanizer;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    ///     Interaction logic for EnrolmentProcessDialog.xaml
    /// </summary>
    public partial class EnrolmentProcessDialog : BaseDialog
    {
        #region Border PreviewMouseLeftButtonDown

        private void BdrAddToConfirmCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event($"Border AddToConfirmCourses is {nameof(BdrAddToConfirmCourses_OnPreviewMouseLeftButtonDown)}");
            // The clicked border's DataContext must be a Course; the cast throws otherwise.
            var course = (Course) ((Border) sender).DataContext;
            AddToConfirmCoursesByCourse(course);
        }

        /// <summary>
        /// Duplicates by id are ignored. The first confirmed course is captured before adding,
        /// because the path taken depends on whether the list was empty.
        /// </summary>
        private void AddToConfirmCoursesByCourse(Course course)
        {
            if (ConfirmedCourses.Any(c => c.AdmissionsPlusId == course.AdmissionsPlusId))
            {
                return;
            }

            var existingSelectedCourse = ConfirmedCourses.FirstOrDefault();
            ConfirmedCourses.Add(course);
            OfferListCourses.Remove(course);
            FilterOfferProcessCourses();
            // First course confirmed: the top row takes the remaining height, the second row
            // collapses to zero and the confirm panel appears; CourseClasses is not touched on
            // this path.
            if (existingSelectedCourse.IsNull() && ConfirmedCourses.Count > 0)
            {
                ProcessMainGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                ProcessMainGrid.RowDefinitions[1].Height = new GridLength(0);
                AllConfirmEnrolmentGrid.Visibility = Visibility.Visible;
                return;
            }

            // Later courses are appended, so the first course is unchanged; e.g. with A first,
            // confirming B removes A's classes and re-adds A's classes at the end of
            // CourseClasses.
            var newClasses = ConfirmedCourses.FirstOrDefault()?.Classes;
            if (newClasses.IsNull())
            {
                var confirmCourse = ConfirmedCourses.LastOrDefault();
                Log.Event($"new Classes is null {confirmCourse?.Title}");
            }
            else
            {
                // Copied into a new collection so CourseClasses can be changed while looping;
                // classes with a null course id never match and stay in place.
                var existingClasses = new ObservableCollection<Class>(CourseClasses.Where(c =>
                    c.AdmissionsPlusCourseId != null &&
                    existingSelectedCourse.AdmissionsPlusId != null &&
                    c.AdmissionsPlusCourseId == existingSelectedCourse.AdmissionsPlusId));
                Log.Event(
                    $"Removing Classes from CourseClasses {existingClasses.Count} {existingSelectedCourse.IsNotNull()}");
                foreach (var ec in existingClasses)
                {
                    CourseClasses.Remove(ec);
                }

                Log.Event($"Adding Classes to CourseClasses {newClasses.Count}");
                // The first course's classes are appended after any classes of other courses still
                // present.
                foreach (var newClass in newClasses)
                {
                    CourseClasses.Add(newClass);
                }
            }
        }

        /// <summary>
        /// Removes the course from the offer list and, by id, from the preferred list; the
        /// confirmed and waiting lists are left as they are.
        /// </summary>
        private void BdrRemoveFromOfferListCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event(
                $"Border RemoveFromOfferListCourses is {nameof(BdrRemoveFromOfferListCourses_OnPreviewMouseLeftButtonDown)}");
            var course = (Course) ((Border) sender).DataContext;
            var preferCourse = PreferredCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
            if (preferCourse.IsNotNull())
            {
                PreferredCourses.Remove(preferCourse);
            }

            OfferListCourses.Remove(course);
            FilterOfferProcessCourses();
        }

        private void BdrRemoveFromConfirmCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event(
                $"Border RemoveFromConfirmCourses is {nameof(BdrRemoveFromConfirmCourses_OnPreviewMouseLeftButtonDown)}");
            var course = (Course) ((Border) sender).DataContext;
            RemoveCourseFromConfirmList(course);
        }

        /// <summary>
        /// The first course is captured before removal; the removed course goes back to the top of
        /// the offer list.
        /// </summary>
        private void RemoveCourseFromConfirmList(Course course)
        {
            var existingSelectedCourse = ConfirmedCourses.FirstOrDefault();
            ConfirmedCourses.Remove(course);
            OfferListCourses.Insert(0, course);
            // Last confirmed course removed: the second row regains star height, CourseClasses
            // reverts to ClassesInEnglish and the confirm, final offer and final offer search
            // panels collapse.
            if (ConfirmedCourses.Count == 0)
            {
                ProcessMainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                CourseClasses.Clear();
                foreach (var c in ClassesInEnglish)
                {
                    CourseClasses.Add(c);
                }

                AllConfirmEnrolmentGrid.Visibility = Visibility.Collapsed;
                FinalOfferGrid.Visibility = Visibility.Collapsed;
                FinalOfferSearchGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                var newCourse = course.Title;
                Log.Event($"Removed new course {newCourse}");
                // Otherwise CourseClasses is rebuilt from whichever course is now first, e.g.
                // removing A from [A, B] shows B's classes.
                var newClasses = ConfirmedCourses.FirstOrDefault()?.Classes;
                Log.Event($"Moving new Classes from {newCourse} to CourseClasses {newClasses?.Count}");
                if (newClasses.IsNotNull())
                {
                    CourseClasses.Clear();
                    // Keeps only the new first course's classes whose course id matches that
                    // course.
                    var existingClasses = newClasses.Where(c =>
                                c.AdmissionsPlusCourseId.IsNotNullOrWhiteSpace() && existingSelectedCourse.IsNotNull())
                            .Where(c => c.AdmissionsPlusCourseId == ConfirmedCourses.First().AdmissionsPlusId)
                            .ToList() ??
                        new List<Class>();
                    Log.Event($"Adding From CourseClasses {existingClasses.Count}");
                    foreach (var ec in existingClasses)
                    {
                        CourseClasses.Add(ec);
                    }
                }
                else
                {
                    var confirmCourse = ConfirmedCourses.LastOrDefault();
                    Log.Event($"new Classes is null {confirmCourse?.Title}");
                }
            }

            FilterOfferProcessCourses();
        }

        private void BdrClassContainer_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a class whose course id matches a confirmed course goes beyond setting its own
            // IsSelected flag.
            var classContainer = (Border)sender;
            var @class = (Class)classContainer.DataContext;
            Log.Event($"Border ClassContainer is {nameof(BdrClassContainer_OnPreviewMouseLeftButtonDown)} {@class.IsSelected} {@class.ClassName}");
            @class.IsSelected = true;
            var course = ConfirmedCourses.FirstOrDefault(c => c.AdmissionsPlusId == @class.AdmissionsPlusCourseId);
            if (course.IsNull())
            {
                return;
            }

            // The previously selected class loses its student classes and its selection flag
            // before the switch; a null or empty Studentclasses is skipped.
            if (course.SelectedClass.IsNotNull())
            {
                if (course.SelectedClass.Studentclasses.IsNotNull() && course.SelectedClass.Studentclasses.Count > 0)
                {
                    course.SelectedClass.Studentclasses.Clear();
                }

                course.SelectedClass.IsSelected = false;
            }

            if (!@class.IsSelected)
            {
                course.SelectedClass = null;
                return;
            }

            course.SelectedClass = @class;
            course.SelectedClass.AdmissionsPlusCourseId = @class.AdmissionsPlusCourseId;
            // When CanBackConfigClass is false and a previous class exists, its student classes
            // get status 7 and it joins its course's GiveUpClasses. With several confirmed
            // courses, that course is removed and re-added, which passes it through the offer
            // list, appends it to the end of the confirmed list and refreshes CourseClasses.
            if (!CanBackConfigClass && previousSelectedClass.IsNotNull())
            {
                var currentCourse =
                    ConfirmedCourses.FirstOrDefault(
                        c => c.AdmissionsPlusId == previousSelectedClass.AdmissionsPlusCourseId);
                if (currentCourse.IsNotNull())
                {
                    foreach (var sc in previousSelectedClass.Studentclasses)
                    {
                        sc.AdmissionPlusClassStatus = 7;
                    }

                    currentCourse.GiveUpClasses.Add(previousSelectedClass);
                    if (ConfirmedCourses.Count > 1)
                    {
                        RemoveCourseFromConfirmList(currentCourse);
                        AddToConfirmCoursesByCourse(currentCourse);
                    }
                }
            }

            // Clears the flag on this course's other classes in CourseClasses, then re-marks the
            // clicked one, so one class per course stays highlighted.
            var existingClasses = CourseClasses.Where(c => c.AdmissionsPlusCourseId == course.AdmissionsPlusId)
                .ToList();
            foreach (var c in existingClasses.Where(c => c.IsSelected))
            {
                c.IsSelected = false;
            }

            @class.IsSelected = true;
            if (!ReferenceEquals(course.SelectedClass, @class))
            {
                foreach (var studentClass in @class.Studentclasses)
                {
                    course.SelectedClass.Studentclasses.Add(studentClass);
                }
            }
        }

        private void BdrEditTelephone_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event($"Border EditTelephone is {nameof(BdrEditTelephone_OnPreviewMouseLeftButtonDown)}");
            // The dialog's Parent must be a SecondContactControl; its mobile number seeds the
            // telephone dialog, and the ShowDialog result is discarded.
            var secondContact = (SecondContactControl)Parent;
            var dialog = new SecondContactTelephoneDialog(secondContact.StudentContactMobileNumber)
            {
                Owner = App.MainWindow
            };
            _ = dialog.ShowDialog();
        }

        private void BdrCopyTelephoneNumber_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event($"Border CopyTelephoneNumber is {nameof(BdrCopyTelephoneNumber_OnPreviewMouseLeftButtonDown)}");
            // Blank text copies nothing; otherwise spaces are stripped, e.g. "01 23 45" is copied
            // as "012345".
            if (!TxblTelephone.Text.IsNotNullOrWhiteSpace())
            {
                return;
            }

            var telephone = TxblTelephone.Text.Replace(" ", string.Empty);
            telephone.ToClipboard();
        }

        private void BdrDeleteTelephone_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event($"Border DeleteTelephone is {nameof(BdrDeleteTelephone_OnPreviewMouseLeftButtonDown)}");
            // Walks up five parents (contact control, stack panel, user control, border, grid) and
            // removes that border from the grid; each cast throws if the tree has a different
            // shape.
            var secondContact = (SecondContactControl)Parent;
            var stackPanel = (StackPanel)secondContact.Parent;
            var userControl = (UserControl)stackPanel.Parent;
            var border = (Border)userControl.Parent;
            var grid = (Grid)border.Parent;
            grid.Children.Remove(border);
            TxtOtherContactsMobile = null; //remove contact 2 mobile number value with null
        }

        private void BdrAddToOfferListCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event(
                $"Border AddToOfferListCourses is {nameof(BdrAddToOfferListCourses_OnPreviewMouseLeftButtonDown)}");
            var course = (Course) ((Border) sender).DataContext;
            AddCourseToOfferList(course);
            FilterOfferProcessCourses();
        }

        private void BdrUpdateWaitingList_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event(
                $"Border UpdateWaitingList is {nameof(BdrUpdateWaitingList_OnPreviewMouseLeftButtonDown)}");
            // The status is set on the clicked course and again on the offer list entry with the
            // same id, covering a different instance held in that list.
            var course = (Course) ((Border) sender).DataContext;
            AddCourseToOfferList(course);
            course.Status = 6; //waiting list status
            Log.Event($"Update Status in Waiting List {course.AdmissionCourseId}");
            var updatedCourse = OfferListCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
            if (updatedCourse.IsNotNull())
            {
                updatedCourse.Status = 6; //waiting list status
            }

            FilterOfferProcessCourses();
        }

        /// <summary>
        /// A confirmed course is only moved back to the offer list. Otherwise the course is added
        /// by id to PreferredCourses and OfferListCourses when absent, and any waiting-list entry
        /// with that id is removed.
        /// </summary>
        private void AddCourseToOfferList(Course course)
        {
            if (ConfirmedCourses.Any(c => c.AdmissionsPlusId == course.AdmissionsPlusId))
            {
                RemoveCourseFromConfirmList(course);
                return;
            }

            var preferCourse = PreferredCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
            if (preferCourse.IsNull())
            {
                PreferredCourses.Add(course);
            }

            // An offer list course already present keeps its waiting-list entry, because the
            // method returns before that check.
            if (OfferListCourses.Any(c => c.AdmissionsPlusId == course.AdmissionsPlusId))
            {
                Log.Event($"Already added this offer list course {course.Title}");
                return;
            }

            OfferListCourses.Add(course);
            if (OfferWaitingListCourses.Any(c => c.AdmissionsPlusId == course.AdmissionsPlusId))
            {
                var waitingCourse =
                    OfferWaitingListCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
                if (waitingCourse.IsNotNull())
                {
                    OfferWaitingListCourses.Remove(waitingCourse);
                }
            }
        }

        #endregion Border PreviewMouseLeftButtonDown
    }
}
