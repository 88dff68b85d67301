/*
 * Loads one student's enrolment data into a view model, binds it to the dialog, and lays out the
 * course-list columns and the timetable from the enrolment settings and the number of blocks.
 * LoadData drives the flow: it resets the load flags, builds the view model on a background
 * thread, sets it as DataContext, and then either shows the error overlay or refreshes each UI
 * section. The EnrolmentProcessViewModel field is state shared by all the Update methods, so they
 * can only run after LoadData has assigned it. UpdateTimetableUI works out the column widths and
 * passes them to AdjustHorizontalScrollBar, which sizes the horizontal scrollbar.
 */
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Views.Pages;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using MaterialDesignThemes.Wpf;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace AdmissionsPlus.Views.Dialogs
{
	/// <summary>
	/// Interaction logic for EnrolmentProcessDialog.xaml
	/// </summary>
	public partial class EnrolmentProcessDialog : BaseDialog
	{

		/// <summary>
		/// Assigned only inside LoadData's background task, so it is unset until the first load
		/// finishes constructing it.
		/// </summary>
		public EnrolmentProcessViewModel EnrolmentProcessViewModel;
		public PropertyControl? ActivePropertyControl;
		public bool IsPopUpOpening;

		private readonly Student _student;

		private System.Windows.Threading.DispatcherTimer _loadingTimer;
		private bool _isDataLoaded;
		private bool? _dialogResult;
		private bool _needSaveChange;
		private bool _hasDataChange;
		private bool _isLoading;
		private bool _isValidatingGradeResults;
		private string _gradeResultErrorMessage;

		private readonly EnrolmentPage _enrolmentPage;

		public bool? GetResult() => _dialogResult;

		/// <summary>
		/// Because this is async void, callers cannot await it: control returns to them at the
		/// first await while loading continues on the dispatcher.
		/// </summary>
		private async void LoadData(bool isReload = false)
		{
			Log.Event("Loading data");

			// These flags are reset on every call, including reloads, before any work starts.
			_isLoading = true;
			_needSaveChange = true;
			_hasDataChange = false;

			OvcLoading.ShowLoading();

			GrdTelephonesOverlay.Hide(false);

			RbtnStudentProfile.Check();

			// The view model constructor runs on the thread pool so the UI stays responsive; the
			// binding is assigned only after the await resumes on the UI thread.
			await Task.Run(() => EnrolmentProcessViewModel = new EnrolmentProcessViewModel(_student));

			DataContext = EnrolmentProcessViewModel;

			// When the view model has no student, its ErrorMessage is shown over the error overlay
			// and the method stops, so _isDataLoaded is not set to true by this call.
			if (EnrolmentProcessViewModel.Student is null)
			{
				BdrMainOverlay.Show();

				OvcLoading.HideLoading();

				GrdErrorOverlay.Show();

				SnbEnrolmentProcess.ShowMessage(EnrolmentProcessViewModel.ErrorMessage, SharedEnums.MessageType.Error);

				return;
			}

			App.MainWindow.CurrentStudent = EnrolmentProcessViewModel.Student;

			UpdateCoursesListUI();
			UpdateApplicationStatusUI();
			UpdateEnrolmentStatusUI();
			UpdateTimetableUI();
			UpdateRequirementsUI();

			await ThreadHelpers.Sleep();
			LsbSteps.SelectedIndex = 0;

			// Selects the form group whose AdmissionsPlusId matches the student's; if none
			// matches, FirstOrDefault gives null and the combo box is left unselected.
			CboFormGroup.SelectedItem = EnrolmentProcessViewModel.FormGroups.FirstOrDefault(fg => EnrolmentProcessViewModel.Student is not null && fg.AdmissionsPlusId == EnrolmentProcessViewModel.Student.AdmissionsPlusFormGroupId);

			IsValidRequirements();

			// Enrolled students open on the course selection tab instead of the profile tab
			// checked earlier.
			if (EnrolmentProcessViewModel.Student.EnrollmentStatus == "Enrolled")
			{
				RbtnCourseSelection.Check();
			}

			await ThreadHelpers.Sleep();

			_isDataLoaded = true;

			Log.Event("Loaded data");

			_isLoading = false;

			if (isReload)
			{
				SnbEnrolmentProcess.ShowMessage("Reloaded student data successfully");
            }

			// The main overlay and loading indicator are hidden here only when there are no steps.
			if (EnrolmentProcessViewModel.Steps.IsEmpty())
			{
				BdrMainOverlay.Hide(false);

				OvcLoading.HideLoading();
			}
        }

		private void UpdateCoursesListUI()
		{
			// A null EnrolmentSetting counts as both waiting lists disabled.
			bool isVisibleReserveCoursesWatingList = EnrolmentProcessViewModel.EnrolmentSetting?.IsEnabledReserveList ?? false;
			bool isVisibleOfferListCoursesWatingList = EnrolmentProcessViewModel.EnrolmentSetting?.IsEnabledOfferListing ?? false;

			BdrReserveCoursesContainer.Visibility = isVisibleReserveCoursesWatingList.ToVisibility(false);
			BdrOfferListCoursesContainer.Visibility = isVisibleOfferListCoursesWatingList.ToVisibility(false);

			// In every branch the star weights add up to 100, and any hidden list gets weight 0;
			// with only the reserve list visible the split is 20/20/20/0/40.
			if (isVisibleReserveCoursesWatingList && isVisibleOfferListCoursesWatingList)
			{
				CdApplicationFormCourses.Width = new GridLength(18, GridUnitType.Star);
				CdEnrolmentFormCourses.Width = new GridLength(18, GridUnitType.Star);
				CdReserveCourses.Width = new GridLength(18, GridUnitType.Star);
				CdOfferListCourses.Width = new GridLength(22, GridUnitType.Star);
				CdConfirmCourses.Width = new GridLength(24, GridUnitType.Star);
			}
			else if (isVisibleReserveCoursesWatingList)
			{
				//	Visible ReserveList Only
				CdApplicationFormCourses.Width = new GridLength(20, GridUnitType.Star);
				CdEnrolmentFormCourses.Width = new GridLength(20, GridUnitType.Star);
				CdReserveCourses.Width = new GridLength(20, GridUnitType.Star);
				CdOfferListCourses.Width = new GridLength(0, GridUnitType.Star);
				CdConfirmCourses.Width = new GridLength(40, GridUnitType.Star);
			}
			else if (isVisibleOfferListCoursesWatingList)
			{
				//  Visible OfferList Only
				CdApplicationFormCourses.Width = new GridLength(20, GridUnitType.Star);
				CdEnrolmentFormCourses.Width = new GridLength(20, GridUnitType.Star);
				CdReserveCourses.Width = new GridLength(0, GridUnitType.Star);
				CdOfferListCourses.Width = new GridLength(30, GridUnitType.Star);
				CdConfirmCourses.Width = new GridLength(30, GridUnitType.Star);
			}
			else
			{
				CdApplicationFormCourses.Width = new GridLength(30, GridUnitType.Star);
				CdEnrolmentFormCourses.Width = new GridLength(30, GridUnitType.Star);
				CdReserveCourses.Width = new GridLength(0, GridUnitType.Star);
				CdOfferListCourses.Width = new GridLength(0, GridUnitType.Star);
				CdConfirmCourses.Width = new GridLength(40, GridUnitType.Star);
			}
		}

		public void UpdateTimetableUI()
		{
			double courseWidth = 160;
			double blockWidth = 180;

			// With more than 8 blocks, courseWidth stays 160 and blockWidth stays a fixed 180,
			// which lets the blocks overflow and scroll.
			if (EnrolmentProcessViewModel.Blocks.Count <= 4)
			{
				courseWidth = 320;
			}
			else if (EnrolmentProcessViewModel.Blocks.Count <= 6)
			{
				courseWidth = 240;
			}
			else if (EnrolmentProcessViewModel.Blocks.Count <= 8)
			{
				courseWidth = 200;
			}

			if (EnrolmentProcessViewModel.Blocks.Count <= 8)
			{
				// Blocks share the width left after the course column, so with a header width of
				// 1280 and 4 blocks the result is (1280 - 320) / 4 = 240.
				blockWidth = (BdrBlockHeaders.ActualWidth - courseWidth) / EnrolmentProcessViewModel.Blocks.Count;
			}

			// Calculate total learning hours for selected courses
			double totalLearningHours = EnrolmentProcessViewModel.SelectedCourses.Sum(c => c.LearningHours ?? 0);

			// Update course width and block width
			LsbBlockHeaders.Tag = blockWidth;
			CdCourseHeader.Width = new GridLength(courseWidth);
			foreach (var course in EnrolmentProcessViewModel.SelectedCourses)
			{
				course.CourseWidth = courseWidth;
				course.BlockWidth = blockWidth;
			}

			// Adjust the horizontal scrollbar
			AdjustHorizontalScrollBar(blockWidth, courseWidth);

			// Update visibility of timetable no data
			BdrTimetableNoData.Visibility = EnrolmentProcessViewModel.ConfirmCourses
					.Where(c => c.IsConfirmed)
					.IsEmpty().ToVisibility(false);

			// Update visibility and text of Total Learning Hours
			TxblTotalLearningHours.Visibility = EnrolmentProcessViewModel.SelectedCourses.Any().ToVisibility(false);
            // Null LearningHours count as 0; a total of 1.5 shows "(1.5 hours)", while 1 or 0
            // shows "hour".
            TxblTotalLearningHours.Text = EnrolmentProcessViewModel.SelectedCourses.Any() ? $"({totalLearningHours} {(totalLearningHours > 1 ? "hours" : "hour")})" : string.Empty;
        }

		/// <summary>
		/// Returns early if the list has no items or its first container has not been generated
		/// yet.
		/// </summary>
		private void AdjustHorizontalScrollBar(double itemWidth, double courseWidth)
		{
			// Check LsbBlockHeaders has items
			if (LsbBlockHeaders.Items.Count <= 0)
			{
				return;
			}

			//	First container
			if (LsbBlockHeaders.ItemContainerGenerator.ContainerFromIndex(0) is not FrameworkElement headerItem)
			{
				return;
			}

			double totalItemWidth = itemWidth * LsbBlockHeaders.Items.Count;
			double visibleItemWidth = BdrBlockHeaders.ActualWidth - courseWidth;

			// Update SbTimetableHorizontal properties
			SbTimetableHorizontal.Minimum = 0;
			// With 8 or fewer blocks the total width equals the visible width, so Maximum is 0;
			// with 10 blocks at 180 and a visible width of 1120 it is 680.
			SbTimetableHorizontal.Maximum = (totalItemWidth - visibleItemWidth);
			SbTimetableHorizontal.ViewportSize = visibleItemWidth;
			// The bar is shown only when the overflow is more than 2 units, which keeps it hidden
			// when the widths match except for rounding.
			SbTimetableHorizontal.Visibility = ((SbTimetableHorizontal.Maximum - 2) > 0d).ToVisibility(true);
		}
	}
}
