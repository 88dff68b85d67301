/*
 * Handles mouse presses in the enrolment dialog's course lists and popups. It moves courses
 * between the offer-list, confirm, selected, eligible and waiting-list collections on
 * EnrolmentProcessViewModel, toggles class and form group selection, and opens the telephone
 * editor. Entries in different collections are matched by AdmissionsPlusId rather than by
 * reference, because ConfirmCourses and SelectedCourses receive clones. Handlers that change
 * confirm or waiting-list state call ReUpdateTimetableAndRequirements, while offer-list changes
 * only set TimetableUpdated. Every way of closing a popup hides the overlay, clears its filter box
 * and scrolls its list back to the first item.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Common;
using Point = System.Windows.Point;
using Card = MaterialDesignThemes.Wpf.Card;

#pragma warning disable CS0169
#pragma warning disable CS1030
#pragma warning disable CS1058

#endregion

namespace AdmissionsPlus.Views.Dialogs
{
	public partial class EnrolmentProcessDialog
	{
		#region Action Methods

		private void BdrClearFilter_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The clear button reaches its filter box through its Tag. If the Tag is missing or is
			// not a TextBox, the click does nothing.
			var border = sender as Border;
			if (border.IsNull()) { return; }
			var textBox = border.Tag as TextBox;
			if (textBox.IsNull()) { return; }
			textBox.Text = string.Empty;
		}

		private void BdrAddToConfirmCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border AddToConfirmCourses is OnPreviewMouseLeftButtonDown");
			var border = sender as Border;
			if (border.IsNull()) { return; }
			var course = border.DataContext as Course;
			if (course.IsNull()) { return; }
			// The page comes from the Tag of the nearest enclosing Card. Unqualified courses are
			// refused everywhere except the waiting-list popup.
			var page = border.ParentOfType<Card>()?.Tag?.ToString();
			if (!course.IsQualified && page != "WaitingListCoursesPopup")
			{
				SnbEnrolmentProcess.ShowMessage("This course is not qualified!", SharedEnums.MessageType.Error);
				return;
			}
			// Each lookup matches on AdmissionsPlusId, so a clone in one list and the clicked
			// course still count as the same course.
			var existingConfirmCourse = EnrolmentProcessViewModel.ConfirmCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			var existingEligibleCourse = EnrolmentProcessViewModel.EligibleCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			var existingWaitingListCourse = EnrolmentProcessViewModel.WaitingListCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			// From the waiting-list popup an already confirmed course returns here, before any
			// IsConfirmed flag is touched.
			if (page == "WaitingListCoursesPopup" && !existingConfirmCourse.IsNull())
			{
				SnbEnrolmentProcess.ShowMessage("This course has been confirmed!", SharedEnums.MessageType.Information);
				return;
			}
			// The eligible and waiting-list entries are flagged even when the course turns out to
			// be confirmed already. The duplicate check below only stops a second insert.
			if (!existingEligibleCourse.IsNull())
			{
				existingEligibleCourse.IsConfirmed = true;
			}
			if (!existingWaitingListCourse.IsNull())
			{
				existingWaitingListCourse.IsConfirmed = true;
			}
			if (!existingConfirmCourse.IsNull())
			{
				SnbEnrolmentProcess.ShowMessage("This course has been confirmed!", SharedEnums.MessageType.Information);
				return;
			}
			// ConfirmCourses and SelectedCourses each get their own clone, so changing one list's
			// entry does not change the other. The scroll targets the exact instance inserted into
			// ConfirmCourses.
			var confirmCourse = course.Clone();
			InsertCourse(confirmCourse, EnrolmentProcessViewModel.ConfirmCourses);
			InsertCourse(course.Clone(), EnrolmentProcessViewModel.SelectedCourses);
			LsbConfirmCourses.ScrollIntoView(confirmCourse);
			ReUpdateTimetableAndRequirements();
			SnbEnrolmentProcess.ShowMessage("Added " + course.Title + " to the confirm courses.");
		}

		private void BdrCloseAllOfferListCoursesOverlay_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border CloseAllOfferListCoursesOverlay is OnPreviewMouseLeftButtonDown");
			GrdOfferListCoursesOverlay.Hide();
			TxtAllOfferListCoursesFilter.Clear();
			// The count check guards Items[0], which would throw on an empty list.
			if (LsbAllOfferListCourses.Items.Count > 0)
			{
				LsbAllOfferListCourses.ScrollIntoView(LsbAllOfferListCourses.Items[0]);
			}
		}

		private void BdrUpdateWaitingList_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border UpdateWaitingList is OnSelectionChanged");
			var border = sender as Border;
			if (border.IsNull()) { return; }
			var course = border.DataContext as Course;
			if (course.IsNull()) { return; }
			// The toggle applies only to courses present in WaitingListCourses. Any other course
			// is ignored silently.
			var existingCourse = EnrolmentProcessViewModel.WaitingListCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			if (existingCourse.IsNull()) { return; }
			// The new value is computed once from the clicked course and written to both objects,
			// which may be distinct instances. For example, false becomes true on both.
			existingCourse.IsAddedToWaitingList = course.IsAddedToWaitingList = !course.IsAddedToWaitingList;
			ReUpdateTimetableAndRequirements();
			SnbEnrolmentProcess.ShowMessage(course.IsAddedToWaitingList ? "Added " + course.Title + " to the waiting list." : "Removed " + course.Title + " from the waiting list.");
		}

		private void BdrCloseEligibleCoursesOverlay_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border CloseEligibleCoursesOverlay is OnPreviewMouseLeftButtonDown");
			GrdEligibleCoursesOverlay.Hide();
			TxtEligibleCoursesFilter.Clear();
			if (LsbEligibleCourses.Items.Count > 0)
			{
				LsbEligibleCourses.ScrollIntoView(LsbEligibleCourses.Items[0]);
			}
		}

		private void BdrCloseWaitingListCoursesOverlay_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border CloseWaitingListCoursesOverlay is OnPreviewMouseLeftButtonDown");
			GrdWaitingListCoursesOverlay.Hide();
			// Closing this popup also unchecks the unlock toggle, so the waiting list reopens
			// locked.
			TglUnlockWaitingList.Uncheck();
			TxtWaitingListCoursesFilter.Clear();
			if (LsbWaitingListCourses.Items.Count > 0)
			{
				LsbWaitingListCourses.ScrollIntoView(LsbWaitingListCourses.Items[0]);
			}
		}

		private void GrdOfferListCoursesOverlay_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border OfferListCourses is OnPreviewMouseLeftButtonDown");
			// Clicks whose original source is not a FrameworkElement are ignored.
			if (!(e.OriginalSource is FrameworkElement source)) { return; }
			// A click on the popup itself or on anything inside it returns early, so only clicks
			// on the surrounding backdrop close the overlay.
			if (source.Tag != null && source.Tag.ToString() == "OfferListCoursesPopup") { return; }
			var parent = source.FindParentByTag<FrameworkElement>("OfferListCoursesPopup");
			if (!parent.IsNull()) { return; }
			GrdOfferListCoursesOverlay.Hide();
			TxtAllOfferListCoursesFilter.Clear();
			if (LsbAllOfferListCourses.Items.Count > 0)
			{
				LsbAllOfferListCourses.ScrollIntoView(LsbAllOfferListCourses.Items[0]);
			}
		}

		private void BdrOpenAllOfferListCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border OpenOfferListCourses is OnPreviewMouseLeftButtonDown");
			// The position is read at ContextIdle priority, after the scroll to top has been laid
			// out, so the transform reflects the scrolled layout.
			SvCourseSelection.ScrollToTop();
			Dispatcher.InvokeAsync(() =>
			{
				var position = BdrOfferListCoursesContainer.TransformToAncestor(GrdMainContainer).Transform(new Point(0, 0));
				// The popup is placed to the left of the container and 40 units higher. For
				// example, a container at (600, 200) with a popup width of 400 gives a left margin
				// of 200 and a top margin of 160.
				GrdOfferListCoursesContainer.Margin = new Thickness(position.X - GrdOfferListCoursesContainer.Width, position.Y - 40, 0d, 0d);
				GrdOfferListCoursesOverlay.Show();
			}, DispatcherPriority.ContextIdle);
		}

		private void GrdWaitingListCoursesOverlay_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border WaitingListCourses is OnPreviewMouseLeftButtonDown");
			if (!(e.OriginalSource is FrameworkElement source)) { return; }
			if (source.Tag != null && source.Tag.ToString() == "WaitingListCoursesPopup") { return; }
			var parent = source.FindParentByTag<FrameworkElement>("WaitingListCoursesPopup");
			if (!parent.IsNull()) { return; }
			GrdWaitingListCoursesOverlay.Hide();
			TglUnlockWaitingList.Uncheck();
			TxtWaitingListCoursesFilter.Clear();
			if (LsbWaitingListCourses.Items.Count > 0)
			{
				LsbWaitingListCourses.ScrollIntoView(LsbWaitingListCourses.Items[0]);
			}
		}

		private void GrdEligibleCoursesOverlay_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border EligibleCourses is OnPreviewMouseLeftButtonDown");
			if (!(e.OriginalSource is FrameworkElement source)) { return; }
			if (source.Tag != null && source.Tag.ToString() == "EligibleCoursesPopup") { return; }
			var parent = source.FindParentByTag<FrameworkElement>("EligibleCoursesPopup");
			if (!parent.IsNull()) { return; }
			GrdEligibleCoursesOverlay.Hide();
			TxtEligibleCoursesFilter.Clear();
			if (LsbEligibleCourses.Items.Count > 0)
			{
				LsbEligibleCourses.ScrollIntoView(LsbEligibleCourses.Items[0]);
			}
		}

		private void BdrAddToOfferListCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border AddToOfferListCourses is OnPreviewMouseLeftButtonDown");
			var border = sender as Border;
			if (border.IsNull()) { return; }
			var course = border.DataContext as Course;
			if (course.IsNull()) { return; }
			// The flag is set before the duplicate check, so a course already in OfferListCourses
			// is still marked as added.
			course.IsAddedToOfferList = true;
			var existingCourse = EnrolmentProcessViewModel.OfferListCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			if (!existingCourse.IsNull()) { return; }
			InsertCourse(course, EnrolmentProcessViewModel.OfferListCourses, false);
			LsbOfferListCourses.ScrollIntoView(course);
			// Offer-list changes only mark the timetable as updated and do not rerun
			// ReUpdateTimetableAndRequirements.
			EnrolmentProcessViewModel.TimetableUpdated = true;
			SnbEnrolmentProcess.ShowMessage("Added " + course.Title + " to the offer list courses.");
		}

		private void BdrRemoveFromConfirmCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border RemoveFromConfirmCourses is OnPreviewMouseLeftButtonDown");
			var border = sender as Border;
			if (border.IsNull()) { return; }
			var course = border.DataContext as Course;
			if (course.IsNull()) { return; }
			var existingConfirmClass = EnrolmentProcessViewModel.ConfirmCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			if (existingConfirmClass.IsNull()) { return; }
			// The user is asked to confirm the removal only when it comes from the waiting-list
			// popup. Elsewhere it happens at once.
			var page = border.ParentOfType<Card>()?.Tag?.ToString();
			if (page == "WaitingListCoursesPopup")
			{
				const string title = "Confirm";
				const string message = "Do you want to remove this course from the confirm list?";
				var dialog = new ConfirmDialog(message: message, header: title);
				dialog.ShowModal();
				if (!dialog.GetResult().ToBoolean())
				{
					return;
				}
			}
			// The flag is cleared on both the clicked course and the ConfirmCourses entry, because
			// these can be different objects.
			course.IsConfirmed = false;
			existingConfirmClass.IsConfirmed = false;
			EnrolmentProcessViewModel.ConfirmCourses.Remove(existingConfirmClass);
			var existingEligibleCourse = EnrolmentProcessViewModel.EligibleCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			var existingWaitingListCourse = EnrolmentProcessViewModel.WaitingListCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			var existingSelectedCourse = EnrolmentProcessViewModel.SelectedCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			if (!existingEligibleCourse.IsNull())
			{
				existingEligibleCourse.IsConfirmed = false;
			}
			if (!existingWaitingListCourse.IsNull())
			{
				existingWaitingListCourse.IsConfirmed = false;
			}
			// A course's student classes are dropped only when it was also in SelectedCourses.
			// They are matched by class id through every class of that course in AllClasses.
			if (!existingSelectedCourse.IsNull())
			{
				EnrolmentProcessViewModel.SelectedCourses.Remove(existingSelectedCourse);
				// Both queries are materialised with ToList so that StudentClasses is not modified
				// while it is still being enumerated.
				var existingClasses = EnrolmentProcessViewModel.AllClasses
					.Where(t => t.CourseAdmissionsPlusId == existingSelectedCourse.AdmissionsPlusId).ToList();
				var existingStudentClasses = EnrolmentProcessViewModel.StudentClasses
					.Where(t => existingClasses.Any(c => c.AdmissionsPlusId == t.AdmissionsPlusClassId)).ToList();
				foreach (var existingStudentClass in existingStudentClasses)
				{
					EnrolmentProcessViewModel.StudentClasses.Remove(existingStudentClass);
				}
			}
			ReUpdateTimetableAndRequirements();
			SnbEnrolmentProcess.ShowMessage("Removed " + course.Title + " from the confirm courses.");
		}

		private void BdrRemoveFromOfferListCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border RemoveFromOfferListCourses is OnPreviewMouseLeftButtonDown");
			var border = sender as Border;
			if (border.IsNull()) { return; }
			var course = border.DataContext as Course;
			if (course.IsNull()) { return; }
			// The flag is cleared on the clicked course, the OfferListCourses entry and the
			// AllOfferListCourses entry, since all three can be separate instances.
			course.IsAddedToOfferList = false;
			var existingCourse = EnrolmentProcessViewModel.OfferListCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			var existingSelectedCourses = EnrolmentProcessViewModel.AllOfferListCourses.FirstOrDefault(c => c.AdmissionsPlusId == course.AdmissionsPlusId);
			if (!existingCourse.IsNull())
			{
				existingCourse.IsAddedToOfferList = false;
				EnrolmentProcessViewModel.OfferListCourses.Remove(existingCourse);
			}
			if (!existingSelectedCourses.IsNull())
			{
				existingSelectedCourses.IsAddedToOfferList = false;
			}
			// TimetableUpdated is set even when the course was not found in either list.
			EnrolmentProcessViewModel.TimetableUpdated = true;
			SnbEnrolmentProcess.ShowMessage("Removed " + course.Title + " from the offer list courses.");
		}

		private void BdrClassContainer_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border ClassContainer is OnPreviewMouseLeftButtonDown");
			if (!(sender is Border border)) { return; }
			if (!(border.DataContext is Class currentClass)) { return; }
			// The clicked class is located inside SelectedCourses through their blocks. Classes
			// with a null AdmissionsPlusId never match, so a class without an id always produces
			// the error message.
			var existingClass = EnrolmentProcessViewModel.SelectedCourses
				.Where(cc => cc.Blocks.IsNotEmpty())
				.SelectMany(cc => cc.Blocks)
				.Where(b => b.Classes.IsNotEmpty())
				.SelectMany(b => b.Classes)
				.FirstOrDefault(c => c.AdmissionsPlusId != null && currentClass.AdmissionsPlusId != null && c.AdmissionsPlusId == currentClass.AdmissionsPlusId);
			if (existingClass == null)
			{
				SnbEnrolmentProcess.ShowMessage("Cannot find existing class for this student.", SharedEnums.MessageType.Error);
				return;
			}
			// An invalid class is forced to unselected, and the timetable and validation are not
			// refreshed.
			if (existingClass.IsInvalid)
			{
				existingClass.IsSelected = false;
				return;
			}
			// The selection is toggled first, then the timetable is updated for this class, and
			// then course validation and requirements are recomputed in that order.
			existingClass.IsSelected = !existingClass.IsSelected;
			EnrolmentProcessViewModel.UpdateTimetableData(existingClass);
			EnrolmentProcessViewModel.UpdateCoursesValidation();
			IsValidRequirements(false);
		}

		private void BdrClearFormGroup_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Both the index and the text are reset, so that neither the selected item nor any
			// typed text remains in the combo box.
			CboFormGroup.SelectedIndex = -1;
			CboFormGroup.Text = string.Empty;
		}

		private void BdrFormGroupIcon_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border FormGroupIcon is OnPreviewMouseLeftButtonDown");
			// The current selection is captured before the dialog opens, because the dialog
			// receives the same FormGroups collection and can change IsSelected on its items.
			var existingFormGroup = EnrolmentProcessViewModel.FormGroups.FirstOrDefault(fg => fg.IsSelected);
			var dialog = new FormGroupSettingsDialog(EnrolmentProcessViewModel.FormGroups);
			dialog.ShowModal();
			if (!dialog.GetResult().ToBoolean())
			{
				// On cancel, every group is deselected and the previously selected group is
				// reselected by id. If nothing was selected before, all groups stay cleared and
				// the combo box gets null.
				foreach (var formGroup in EnrolmentProcessViewModel.FormGroups)
				{
					formGroup.IsSelected = false;
					if (existingFormGroup != null && formGroup.AdmissionsPlusId != null && existingFormGroup.AdmissionsPlusId != null && formGroup.AdmissionsPlusId == existingFormGroup.AdmissionsPlusId)
					{
						existingFormGroup.IsSelected = true;
					}
				}
				CboFormGroup.SelectedItem = existingFormGroup;
				return;
			}
			var selectedFormGroup = dialog.GetSelectedFormGroup();
			// If the accepted dialog returns no group, the IsSelected flags stay as the dialog
			// left them and the combo box is not changed.
			if (selectedFormGroup.IsNull()) { return; }
			foreach (var formGroup in EnrolmentProcessViewModel.FormGroups)
			{
				// Exactly the groups whose id equals the chosen group's id end up selected.
				formGroup.IsSelected = formGroup.AdmissionsPlusId == selectedFormGroup.AdmissionsPlusId;
			}
			CboFormGroup.SelectedItem = selectedFormGroup;
		}

		private void BdrEditTelephone_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border EditTelephone is OnPreviewMouseLeftButtonDown");
			if (!(sender is Border border)) { return; }
			if (!(border.DataContext is Telephone telephone)) { return; }
			var dialog = new UpdateStudentTelephoneDataDialog(_student, telephone);
			dialog.ShowModal();
			// The telephone data is passed on only when the dialog reports a true result.
			if (!dialog.GetResult().ToBoolean()) { return; }
			UpdateTelephoneData(dialog.GetTelephone(), true);
		}

		#endregion
	}
}
