/*
 * Handles the mouse, selection, toggle, timer and scroll events of the enrolment process dialog
 * and pushes their results into the controls and into EnrolmentProcessViewModel. The handlers
 * cover several areas: copying and deleting telephones, limiting expander toggling to the header
 * icon, and filtering the course lists with their clear and not-found overlays. They also switch
 * between the two enrolment steps, place the eligible, waiting-list and offer-list overlays, and
 * keep timetable rows scrolled together. Shared dialog state includes _lastStepIndex, which
 * remembers the shown step, and _loadingTimer, which is stopped and dropped on its first tick
 * before LoadData runs. After a student-name edit, the affected property controls are refreshed so
 * their displayed and stored values match the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Helpers;
using System.Windows.Input;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Views.Controls;
using AdmissionsPlus.Views.Controls.PropertyControls;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using static Common.Shared.SharedEnums;
using MaterialDesignThemes.Wpf;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;
using YamlDotNet.Serialization;

namespace AdmissionsPlus.Views.Dialogs
{
	public partial class EnrolmentProcessDialog : BaseDialog
	{
		#region Event Handlers

		#region Common

		/// <summary>
		/// Ignores clicks whose sender is not a Border or whose DataContext is not a Telephone, so
		/// only a bound telephone row copies anything.
		/// </summary>
		private void BdrCopyTelephoneNumber_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border CopyTelephoneNumber is OnPreviewMouseLeftButtonDown");

			if (!(sender is Border bdr) || !(bdr.DataContext is Telephone telephone)) return;
			System.Windows.Clipboard.SetText(telephone.Number);
			SnbEnrolmentProcess.ShowMessage($"Copied number: {telephone.Number}");
		}
		
		private void BdrDeleteTelephone_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("Border DeleteTelephone is OnPreviewMouseLeftButtonDown");

			if (!(sender is Border bdr) || !(bdr.DataContext is Telephone telephone)) return;
			// ShowModal blocks until the user answers, so GetResult below reads the final choice.
			var confirmDialog = new ConfirmDialog($"Are you sure you want to delete this telephone: {telephone.Number}?");
			confirmDialog.ShowModal();

			// Deleting changes only the in-memory list; the telephone box and the header's phone are then redrawn to
			// match it.
			if (!confirmDialog.GetResult().ToBoolean()) return;

			EnrolmentProcessViewModel.Student.Telephones.Remove(telephone);
			UpdateTelephoneBoxUI();
			EnrolmentProcessViewModel.CalculateDisplayTelephone();
		}

		/// <summary>
		/// Lets the courses expander toggle only when the press lands on the border tagged
		/// "ExpanderIconBorder" or inside it. Presses outside any RadToggleButton pass through
		/// untouched, while presses elsewhere on the header are swallowed.
		/// </summary>
		private void ExpCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!(e.OriginalSource is FrameworkElement element))
			{
				return;
			}

			if (element.ParentOfType<RadToggleButton>() == null)
			{
				return;
			}

			Border target;

			// The pressed element may itself be the tagged border, so it is checked first;
			// otherwise VisualTreeHelpers looks for a parent border with that tag.
			if (element is Border border)
			{
				if (border.Tag != null &&
				    border.Tag.ToString() == "ExpanderIconBorder")
				{
					target = border;
				}
				else
				{
					target = VisualTreeHelpers.FindParentByTag<Border>(element, "ExpanderIconBorder");
				}
			}
			else
			{
				target = VisualTreeHelpers.FindParentByTag<Border>(element, "ExpanderIconBorder");
			}

			// Marking the preview event handled stops the toggle button from receiving the press,
			// so the expander keeps its state.
			if (target == null)
			{
				e.Handled = true;
			}
		}
		
		#endregion
		
		#region Section 2

		#region Section 2 Common

		/// <summary>
		/// The auto-allocate and un-enrol buttons are visible only while the timetable is expanded;
		/// the collapsed handler hides them again.
		/// </summary>
		private void ExpTimetable_OnExpanded(object sender, RadRoutedEventArgs e)
		{
			BtnAutoAllocateClasses.Show();
			BtnUnEnrol.Show();
		}

		private void ExpTimetable_OnCollapsed(object sender, RadRoutedEventArgs e)
		{
			BtnAutoAllocateClasses.Hide();
			BtnUnEnrol.Hide();
		}
		
		/// <summary>
		/// Works like the courses expander handler, except that presses on a Button or inside a
		/// RadButton in the header still go through. This keeps header buttons clickable without
		/// toggling the timetable.
		/// </summary>
		private void ExpTimetable_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!(e.OriginalSource is FrameworkElement element))
			{
				return;
			}

			if (element.ParentOfType<RadToggleButton>() == null)
			{
				return;
			}

			Border target;

			if (element is Border border)
			{
				if (border.Tag != null &&
				    border.Tag.ToString() == "ExpanderIconBorder")
				{
					target = border;
				}
				else
				{
					target = VisualTreeHelpers.FindParentByTag<Border>(element, "ExpanderIconBorder");
				}
			}
			else
			{
				target = VisualTreeHelpers.FindParentByTag<Border>(element, "ExpanderIconBorder");
			}

			if (target == null)
			{
				if (element is Button)
				{
					return;
				}

				if (VisualTreeHelpers.FindParentByType<RadButton>(element) != null)
				{
					return;
				}

				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Shared by all eight course filter boxes; the sender's Tag tells FilterCourses which list
		/// to filter. Afterwards every list's clear-filter border and not-found overlay is
		/// recomputed, not only the sender's.
		/// </summary>
		private void TxtCoursesFilter_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (!(sender is TextBox textBox))
			{
				return;
			}

			var type = textBox.Tag?.ToString();
			EnrolmentProcessViewModel.FilterCourses(textBox.Text, type);
			
			// A clear-filter border shows whenever its filter box contains any text.
			var displayApplicationFormCoursesClearFilter = !TxtApplicationFormCoursesFilter.Text.IsNullOrEmpty();
			var displayEnrolmentFormCoursesClearFilter = !TxtEnrolmentFormCoursesFilter.Text.IsNullOrEmpty();
			var displayReserveCoursesClearFilter = !TxtReserveCoursesFilter.Text.IsNullOrEmpty();
			var displayOfferListCoursesClearFilter = !TxtOfferListCoursesFilter.Text.IsNullOrEmpty();
			var displayConfirmCoursesClearFilter = !TxtConfirmCoursesFilter.Text.IsNullOrEmpty();
			var displayAllOfferListCoursesClearFilter = !TxtAllOfferListCoursesFilter.Text.IsNullOrEmpty();
			var displayEligibleCoursesClearFilter = !TxtEligibleCoursesFilter.Text.IsNullOrEmpty();
			var displayWaitingListCoursesClearFilter = !TxtWaitingListCoursesFilter.Text.IsNullOrEmpty();
			
			// Each of these is true when at least one course in that list is still not hidden
			// after filtering.
			var displayApplicationFormCoursesEmptyOverlay = EnrolmentProcessViewModel.ApplicationFormCourses.Any(c => !c.IsHidden);
			var displayEnrolmentFormCoursesEmptyOverlay = EnrolmentProcessViewModel.EnrolmentFormCourses.Any(c => !c.IsHidden);
			var displayReserveCoursesEmptyOverlay = EnrolmentProcessViewModel.ReserveCourses.Any(c => !c.IsHidden);
			var displayOfferListCoursesEmptyOverlay = EnrolmentProcessViewModel.OfferListCourses.Any(c => !c.IsHidden);
			var displayConfirmCoursesEmptyOverlay = EnrolmentProcessViewModel.ConfirmCourses.Any(c => !c.IsHidden);
			var displayAllOfferListCoursesEmptyOverlay = EnrolmentProcessViewModel.AllOfferListCourses.Any(c => !c.IsHidden);
			var displayEligibleCoursesEmptyOverlay = EnrolmentProcessViewModel.EligibleCourses.Any(c => !c.IsHidden);
			var displayWaitingListCoursesEmptyOverlay = EnrolmentProcessViewModel.WaitingListCourses.Any(c => !c.IsHidden);
			
			BdrApplicationFormCoursesClearFilter.Visibility = displayApplicationFormCoursesClearFilter.ToVisibility();
			BdrEnrolmentFormCoursesClearFilter.Visibility = displayEnrolmentFormCoursesClearFilter.ToVisibility();
			BdrReserveCoursesClearFilter.Visibility = displayReserveCoursesClearFilter.ToVisibility();
			BdrOfferListCoursesClearFilter.Visibility = displayOfferListCoursesClearFilter.ToVisibility();
			BdrConfirmCoursesClearFilter.Visibility = displayConfirmCoursesClearFilter.ToVisibility();
			BdrAllOfferListCoursesClearFilter.Visibility = displayAllOfferListCoursesClearFilter.ToVisibility();
			BdrEligibleCoursesClearFilter.Visibility = displayEligibleCoursesClearFilter.ToVisibility();
			BdrWaitingListCoursesClearFilter.Visibility = displayWaitingListCoursesClearFilter.ToVisibility();
			
			// Not-found shows only when a filter is typed and no course remains visible. For
			// example, a reserve filter that hides all three reserve courses gives true && !false,
			// so the overlay is Visible. An empty filter never shows not-found, even for an empty
			// list.
			BdrApplicationFormCoursesNotFound.Visibility = (displayApplicationFormCoursesClearFilter && !displayApplicationFormCoursesEmptyOverlay).ToVisibility();
			BdrEnrolmentFormCoursesNotFound.Visibility = (displayEnrolmentFormCoursesClearFilter && !displayEnrolmentFormCoursesEmptyOverlay).ToVisibility();
			BdrReserveCoursesNotFound.Visibility = (displayReserveCoursesClearFilter && !displayReserveCoursesEmptyOverlay).ToVisibility();
			BdrOfferListCoursesNotFound.Visibility = (displayOfferListCoursesClearFilter && !displayOfferListCoursesEmptyOverlay).ToVisibility();
			BdrConfirmCoursesNotFound.Visibility = (displayConfirmCoursesClearFilter && !displayConfirmCoursesEmptyOverlay).ToVisibility();
			BdrAllOfferListCoursesNotFound.Visibility = (displayAllOfferListCoursesClearFilter && !displayAllOfferListCoursesEmptyOverlay).ToVisibility();
			BdrEligibleCoursesNotFound.Visibility = (displayEligibleCoursesClearFilter && !displayEligibleCoursesEmptyOverlay).ToVisibility();
			BdrWaitingListCoursesNotFound.Visibility = (displayWaitingListCoursesClearFilter && !displayWaitingListCoursesEmptyOverlay).ToVisibility();
		}

		private void CboSections_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		private void CboFormGroup_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, which hides the clear border.
			BdrClearFormGroup.Visibility = (CboFormGroup.SelectedIndex >= 0).ToVisibility();
			var selectedFormGroup = CboFormGroup.SelectedItem as FormGroup;
            
			// Marks only the groups whose AdmissionsPlusId equals the selected one; a null
			// selection clears IsSelected on every group.
			foreach (var formGroup in EnrolmentProcessViewModel.FormGroups)
			{
				formGroup.IsSelected = selectedFormGroup != null && formGroup.AdmissionsPlusId == selectedFormGroup.AdmissionsPlusId;
			}
		}
		
		#endregion
		
		#region Section 2 Waiting List

		/// <summary>
		/// Checking removes the overlay and the blur so the waiting list can be used; unchecking
		/// restores both.
		/// </summary>
		private void TglUnlockWaitingList_OnChecked(object sender, RoutedEventArgs e)
		{
			Log.Event("Toggle UnlockWaitingList is OnChecked");
			
			GrdUnlockWaitingListCoursesOverlay.Hide();
			GrdWaitingListCoursesWrapper.Effect = null;
		}

		private void TglUnlockWaitingList_OnUnchecked(object sender, RoutedEventArgs e)
		{
			Log.Event("Toggle UnlockWaitingList is OnUnchecked");

			GrdUnlockWaitingListCoursesOverlay.Show();
			// A fresh blur with radius 4 is assigned each time; checking the toggle sets Effect
			// back to null.
			GrdWaitingListCoursesWrapper.Effect = new BlurEffect {Radius = 4};
		}
		
		#endregion
		
		#endregion
		#region RibbonTab

		#region Section 0

		/// <summary>
		/// Runs the load only once: the timer is stopped and dropped before LoadData. If stopping
		/// throws, for example because _loadingTimer is already null, the error is logged and
		/// InitTimers is called. LoadData still runs in both cases.
		/// </summary>
		private void LoadingTimer_OnTick(object sender, EventArgs e)
		{
			try
			{
				_loadingTimer.Stop();
				_loadingTimer = null;
			}
			catch (Exception ex)
			{
				Log.Event("Loading timer crashed. Try to initialize again", ex);
				InitTimers();
			}
			LoadData();
		}
		
		#endregion

		#region Section 3
		
		/// <summary>
		/// The step index is the checked radio button's position among SpnEnrolmentHeaders'
		/// children, and the cast throws if the sender is not a RadioButton. Re-checking the
		/// current step returns early. Index 0 shows the student profile, and index 1 shows course
		/// selection and runs IsValidRequirements(false). Any other index only updates
		/// _lastStepIndex.
		/// </summary>
		private void RbtnEnrolment_OnChecked(object sender, RoutedEventArgs e)
		{
			Log.Event("RadioButton Enrolment is OnChecked");

			var index = SpnEnrolmentHeaders.Children.IndexOf((RadioButton) sender);

			if (_lastStepIndex == index)
			{
				return;
			}
			
			_lastStepIndex = index;
			Log.Event($"RadioButton Enrolment is OnChecked with index: {_lastStepIndex}");
			
			switch (_lastStepIndex)
			{
				case 0:
					GrdStudentProfile.Show();
					GrdCourseSelection.Hide();
					break;
				
				case 1:
					GrdStudentProfile.Hide();
					GrdCourseSelection.Show();
					IsValidRequirements(false);
					break;
			}
		}
		
		#endregion
		
		#endregion

		#region GrdCourseSelection

		private void TxtOpenEligibleCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("TextBlock OpenEligibleCourses is OnPreviewMouseLeftButtonDown");
			
			// Scrolling first changes where the confirm container sits. The overlay is therefore
			// placed at ContextIdle priority, after layout has settled, so the measured position
			// is current.
			SvCourseSelection.ScrollToTop();

			Dispatcher.InvokeAsync(() =>
			{
				var transform = BdrConfirmCoursesContainer.TransformToAncestor(GrdMainContainer);
				var position = transform.Transform(new Point(0, 0));

				// Puts the overlay's right edge at the confirm container's left edge, 40 units
				// higher. For example, a container at (600, 300) with an overlay width of 350
				// gives a margin of (250, 260).
				GrdEligibleCoursesContainer.Margin = new Thickness(position.X - GrdEligibleCoursesContainer.Width, position.Y - 40, 0, 0);
				GrdEligibleCoursesOverlay.Show();
			}, DispatcherPriority.ContextIdle);
		}
		
		private void TxtOpenWaitingListCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("TextBlock OpenWaitingListCourses is OnPreviewMouseLeftButtonDown");
			
			SvCourseSelection.ScrollToTop();

			Dispatcher.InvokeAsync(() =>
			{
				var transform = BdrConfirmCoursesContainer.TransformToAncestor(GrdMainContainer);
				var position = transform.Transform(new Point(0, 0));

				// Uses the same anchor as the eligible overlay but lifts it 48 units instead of
				// 40.
				GrdWaitingListCoursesContainer.Margin = new Thickness(position.X - GrdWaitingListCoursesContainer.Width, position.Y - 48, 0, 0);
				GrdWaitingListCoursesOverlay.Show();
			}, DispatcherPriority.ContextIdle);
		}

		private void TxtOpenOfferListCourses_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("TextBlock OpenOfferListCourses is OnPreviewMouseLeftButtonDown");

			SvCourseSelection.ScrollToTop();

			Dispatcher.InvokeAsync(() =>
			{
				// Anchored to the offer-list container rather than the confirm container.
				var transform = BdrOfferListCoursesContainer.TransformToAncestor(GrdMainContainer);
				var position = transform.Transform(new Point(0, 0));

				GrdOfferListCoursesContainer.Margin = new Thickness(position.X - GrdOfferListCoursesContainer.Width, position.Y - 40, 0, 0);
				GrdOfferListCoursesOverlay.Show();
			}, DispatcherPriority.ContextIdle);
		}
		
		#endregion
		
		/// <summary>
		/// Keeps the block headers and every timetable row in step with the horizontal scrollbar.
		/// Rows are recognised as ListBoxes whose ItemsSource is an
		/// ObservableCollection&lt;Block&gt;.
		/// </summary>
		private void SbTimetableHorizontal_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			LsbBlockHeaders.FindChildByType<ScrollViewer>()?.ScrollToHorizontalOffset(e.NewValue);
			foreach (var listBox in LsbCourses.ChildrenOfType<ListBox>().ToList().Where(lb => lb.ItemsSource is ObservableCollection<Block>).ToList())
			{
				listBox.FindChildByType<ScrollViewer>()?.ScrollToHorizontalOffset(e.NewValue);
			}
		}
		
		/// <summary>
		/// A sender that is not a ScrollViewer swallows the wheel. While a popup is opening, the
		/// outer view does not move. Normal scrolling moves by half the wheel delta.
		/// </summary>
		private void ScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (!(sender is ScrollViewer scrollView))
			{
				e.Handled = true;
				return;
			}

			if (IsPopUpOpening)
			{
				var element = e.OriginalSource as DependencyObject;
				var listBox = element.ParentOfType<ListBox>();
				var comboBox = element as RadComboBox ?? element.ParentOfType<RadComboBox>();
				// Looks up the combo box's "PopupRoot" template part, so scrolling over an open
				// dropdown moves the dropdown's own list.
				var root = comboBox?.Template.FindName("PopupRoot", comboBox) as Grid;
				
				if (root != null && root.IsMouseOver)
				{
					var targetScroll = root.FindChildByType<ScrollViewer>();

					if (targetScroll != null)
					{
						// Scrolls by a third of the delta; one notch of 120 moves the list 40
						// units up.
						targetScroll.ScrollToVerticalOffset(targetScroll.VerticalOffset - e.Delta / 3);
						e.Handled = true;
						return;
					}
				}

				// Other wheel input during a popup is swallowed, except from a ListBox tagged
				// "PropertyControlPopupScrollViewer", which scrolls itself.
				if (listBox?.Tag == null || listBox.Tag.ToString() != "PropertyControlPopupScrollViewer")
				{
					e.Handled = true;
				}
			}
			else
			{
				// Integer division: a notch of +120 subtracts 60, so wheeling up reduces the
				// offset and moves toward the top.
				var scrollViewerOffset = scrollView.VerticalOffset - e.Delta / 2;
				scrollView.ScrollToVerticalOffset(scrollViewerOffset);
				e.Handled = true;
			}
		}

		private void TxblStudentName_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Log.Event("TextBlock ViewStudentOnAdmissionsPlus is OnClick");
			
			// Opens the name's context menu on a plain left click rather than only on right click.
			if (sender is TextBlock textBlock && textBlock.ContextMenu != null)
			{
				textBlock.ContextMenu.IsOpen = true;
			}
		}
		
		private void CmniViewStudentOnAdmissionsPlus_OnClick(object sender, RoutedEventArgs e)
		{
			Log.Event("Menu ViewStudentOnAdmissionsPlus is OnClick");
			
			// Checks _student's id, not EnrolmentProcessViewModel.Student's; a null id shows an
			// error and opens nothing.
			if (_student.AdmissionsPlusId == null)
			{
				SnbEnrolmentProcess.ShowMessage($"Student {EnrolmentProcessViewModel.Student.FullName} has not been uploaded to Pelvania yet.", MessageType.Error);
				return;
			}
			
			try
			{
				// UseShellExecute hands the URL to the system, which opens it with the default
				// handler; launch failures are only logged.
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Session.SchoolApiUrl + $"students/{_student.AdmissionsPlusId}") { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				Log.Event($"Cannot view student {EnrolmentProcessViewModel.Student.FullName} on Admissions+", ex);
			}
		}

		/// <summary>
		/// After the edit dialog is confirmed, the new names are applied to the view model. The
		/// property controls are then refreshed so their displayed and stored values match it.
		/// </summary>
		private void CmniEditStudentNames_OnClick(object sender, RoutedEventArgs e)
		{
			Log.Event("Menu EditStudentNames is OnClick");

			var confirmDialog = new UpdateStudentInfoDialog(EnrolmentProcessViewModel.Student);
			confirmDialog.ShowModal();

			if (!confirmDialog.GetResult().ToBoolean())
			{
				return;
			}
			
			EnrolmentProcessViewModel.UpdateStudentInfo(confirmDialog.GetStudentInfo());

			// YamlDotNet serializes each text value; SetValueData receives both the raw value and
			// this serialized form.
			var serializer = new SerializerBuilder().Build();

			// Only SectionControl children of SpnStepDetails are searched; their PropertyControls
			// are matched by StudentProperty.Code.
			foreach (var sectionControl in SpnStepDetails.Children)
			{
				if (!(sectionControl is SectionControl section))
				{
					continue;
				}

				foreach (var propertyControl in section.ChildrenOfType<PropertyControl>().ToList())
				{
					// A control whose type does not fit its code is left untouched, and codes
					// other than these six are ignored.
					switch (propertyControl.StudentProperty?.Code)
					{
						case "first_name":
							if (!(propertyControl is SingleLineTextPropertyControl firstNameControl))
							{
								break;
							}

							var forename = EnrolmentProcessViewModel.Student.LegalForename;
							firstNameControl.TxbxValue.Text = forename;

							var serializedForName = serializer.Serialize(forename);
							firstNameControl.SetValueData(forename, serializedForName);
							break;
						
						case "last_name":
							if (!(propertyControl is SingleLineTextPropertyControl lastNameControl))
							{
								break;
							}

							var surname = EnrolmentProcessViewModel.Student.LegalSurname;
							lastNameControl.TxbxValue.Text = surname;
							
							var serializedSurName = serializer.Serialize(surname);
							lastNameControl.SetValueData(surname, serializedSurName);
							break;
						
						case "preferred_forename":
							if (!(propertyControl is SingleLineTextPropertyControl preferredForenameControl))
							{
								break;
							}

							var preferredForename = EnrolmentProcessViewModel.Student.PreferredForename;
							preferredForenameControl.TxbxValue.Text = preferredForename;
							
							var serializedPreferredForename = serializer.Serialize(preferredForename);
							preferredForenameControl.SetValueData(preferredForename, serializedPreferredForename);
							break;

						case "preferred_surname":
							if (!(propertyControl is SingleLineTextPropertyControl preferredSurnameControl))
							{
								break;
							}

							var preferredSurname = EnrolmentProcessViewModel.Student.PreferredSurname;
							preferredSurnameControl.TxbxValue.Text = preferredSurname;
							
							var serializedPreferredSurName = serializer.Serialize(preferredSurname);
							preferredSurnameControl.SetValueData(preferredSurname, serializedPreferredSurName);
							break;
						
						case "birthday":
							if (!(propertyControl is DatePickerPropertyControl birthdayControl))
							{
								break;
							}

							DateTime? birthday = EnrolmentProcessViewModel.Student.Birthday;
							birthdayControl.CldDatePicker.SelectedDate = birthday;
							// The birthday is stored only as a dd-MM-yyyy string, for example 5
							// March 2010 becomes "05-03-2010". An empty string is stored when it
							// is null, and no serialized form is passed.
							birthdayControl.SetValueData(birthday != null ? birthday.Value.ToString("dd-MM-yyyy") : string.Empty);
							break;
						
						case "gender":
							if (!(propertyControl is SingleChoicePropertyControl genderControl))
							{
								break;
							}

							string gender = EnrolmentProcessViewModel.Student.Gender;
							genderControl.LsbOptions.SelectedItem = gender;
							
							var serializedGender = serializer.Serialize(gender);
							genderControl.SetValueData(gender, serializedGender);
							break;
					}
				}
			}
		}

		#endregion
	}
}
