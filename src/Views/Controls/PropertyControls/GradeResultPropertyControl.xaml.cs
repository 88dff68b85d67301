/*
 * Code-behind for a WPF control that lists a student's grade results and lets the user add, edit
 * and delete rows through cascading combo boxes. The parameterless constructor ties the control to
 * the main window's enrolment dialog, while the Student constructor binds it to that student. On
 * Loaded, LoadData builds the view model on a worker thread and makes it the DataContext. Each
 * selection handler writes the chosen value into the row's GradeResult, clears the fields that
 * depend on it, revalidates the row, and then calls UpdateCourseSelectionData so the enrolment
 * dialog can refresh its course, timetable and requirement data.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Views.Dialogs;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AdmissionsPlus.Controls;
using Common;
using Common.Extensions;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.App;
using Telerik.Windows.Controls;
using Common.Helpers;
using Humanizer;


namespace AdmissionsPlus.Views.Controls.PropertyControls;

/// <summary>
/// Interaction logic for GradeResultPropertyControl.xaml
/// </summary>
public partial class GradeResultPropertyControl
{
    /// <summary>
    /// Stays null until LoadData has finished, so the handlers that dereference it with ! assume
    /// the control has already loaded.
    /// </summary>
    public GradeResultViewModel? GradeResultsViewModel;
    /// <summary>
    /// Set only by the Student constructor, and it takes precedence over the dialog's student in
    /// LoadData.
    /// </summary>
    private readonly Student? _student;
    /// <summary>
    /// Set only by the parameterless constructor; while it is null, the scrolling, popup and
    /// refresh steps in the handlers are skipped.
    /// </summary>
    private readonly EnrolmentProcessDialog? _enrolmentProcessDialog;
    
    private async void LoadData()
    {
        // Falls back to the enrolment dialog's student when no student was passed in; if both are
        // missing, null goes to the view model.
        var gradeResults = _student?.GradeResults ?? _enrolmentProcessDialog?.EnrolmentProcessViewModel?.Student?.GradeResults;
        
        // Only the construction runs off the UI thread; after the await, execution resumes on the
        // dispatcher, so setting DataContext on the next line is allowed.
        await Task.Run(() => GradeResultsViewModel = new GradeResultViewModel(gradeResults));

        DataContext = GradeResultsViewModel;

        // The add button is enabled only when there is at least one row and every row allows
        // editing; otherwise it keeps the state it had before.
        if (GradeResultsViewModel.GradeResults.IsNotEmpty() &&
            GradeResultsViewModel.GradeResults.All(gr => gr.IsEditingEnabled))
        {
            BtnAddNewGrade.Enable();
        }
        
        // Adding or removing rows can make the list's scrollbar appear or disappear, so the header
        // padding is recomputed on each change.
        GradeResultsViewModel.GradeResults.CollectionChanged += LsbGradeResults_OnCollectionChanged;
    }

    private void UpdateCourseSelectionData()
    {
        // In student mode there is no dialog, so nothing is recomputed there.
        if (_enrolmentProcessDialog is not null)
        {
            _enrolmentProcessDialog.EnrolmentProcessViewModel.UpdateCourseData();
            // Course data is updated first so that the timetable and requirements are rebuilt from
            // the new selection before the flag is reset.
            _enrolmentProcessDialog.ReUpdateTimetableAndRequirements();
            _enrolmentProcessDialog.EnrolmentProcessViewModel.TimetableUpdated = false;
        }
    }

    public GradeResultPropertyControl()
    {
        InitializeComponent();
        ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;
        BtnAddNewGrade.Disable();
            
        // Captured once at construction; if the main window later switches to another dialog, this
        // control does not see it.
        _enrolmentProcessDialog = App.MainWindow.EnrolmentProcessDialog;
    }
        
    public GradeResultPropertyControl(Student student)
    {
        InitializeComponent();
        ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;
        _student = student;
    }

    private void GradeResultsPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
    {
        LoadData();
    }

    private void BtnAddNewGrade_OnClick(object sender, RoutedEventArgs e)
    {
        Log.Event("Button AddNewGrade is OnClick");
            
        // The new row's container may not be generated yet, in which case the null-conditional
        // call skips BringIntoView.
        var gradeResult = GradeResultsViewModel!.AddNewGrade();

        (LsbGradeResults.ItemContainerGenerator.ContainerFromItem(gradeResult) as FrameworkElement)?.BringIntoView();

        if (_enrolmentProcessDialog is not null)
        {
            // Uses the first row's height as the step size; an ungenerated or unmeasured row gives
            // 0, and the constant is used instead, e.g. offset 200 with height 0 scrolls to 200 +
            // SIZE_GRADE_RESULT_ROW_HEIGHT.
            var height = (LsbGradeResults.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement)?.ActualHeight ?? 0;

            var offset = _enrolmentProcessDialog.ScvStepDetails.VerticalOffset +
                         (height <= 0 ? Helpers.Constants.SIZE_GRADE_RESULT_ROW_HEIGHT : height);

            _enrolmentProcessDialog.ScvStepDetails.ScrollToVerticalOffset(offset);
        }

        UpdateCourseSelectionData();
    }

    private void ComboBox_OnDropDownClosed(object sender, EventArgs e)
    {
        if (_enrolmentProcessDialog is not null)
        {
            _enrolmentProcessDialog.IsPopUpOpening = false;
        }
    }

    private void ComboBox_OnDropDownOpened(object sender, EventArgs e)
    {
        if (_enrolmentProcessDialog is not null)
        {
            _enrolmentProcessDialog.IsPopUpOpening = true;
        }
    }

    private async void ComboBox_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not RadComboBox comboBox) return;
        // A combo box that is already open is left to its default click handling.
        if (comboBox.IsDropDownOpen) return;

        // After a 100 ms wait the drop-down is opened, so a click anywhere on the combo box opens
        // it.
        await ThreadHelpers.Sleep(100.Milliseconds());
        comboBox.IsDropDownOpen = true;
    }

    private void CboTypes_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not RadComboBox comboBox) return;

        if (comboBox.DataContext is not GradeResult gradeResult) return;

        var selectedType = comboBox.SelectedItem as string;

        gradeResult.Type = selectedType;
        // Titles come from qualifications whose type matches, ignoring case and surrounding
        // whitespace, then are de-duplicated and sorted; every field below depends on the type, so
        // each one is cleared.
        gradeResult.Titles = App.MainWindow.GradeQualifications
                               .Where(q => q.Type.ToLowerTrim() == selectedType.ToLowerTrim())
                               .Select(q => q.Title)
                               .Distinct()
                               .OrderBy(t => t)
                               .ToObservableCollection();
        gradeResult.Title = null;
        gradeResult.Grades = [];
        gradeResult.Grade = null;
        gradeResult.Status = null;
        gradeResult.QualificationLevels = [];
        gradeResult.QualificationLevel = null;
        gradeResult.IsQualificationLevelVisible = false;
        gradeResult.ReceivedDate = null;
        GradeResultsViewModel!.ValidateGradeResult(gradeResult);

        UpdateCourseSelectionData();
    }

    private void CboTitles_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not RadComboBox comboBox) return;

        var dataContext = comboBox.DataContext;
        if (dataContext is not GradeResult gradeResult) return;

        var selectedTitle = comboBox.SelectedItem as string;
        gradeResult.Title = selectedTitle;
        // Grade options come from the first qualification that matches both type and title; when
        // none matches, the null-conditional chain leaves Grades null.
        gradeResult.Grades = App.MainWindow.GradeQualifications
                               .FirstOrDefault(q => q.Type.ToLowerTrim() == gradeResult.Type.ToLowerTrim() &&
                                                    q.Title.ToLowerTrim() == selectedTitle.ToLowerTrim())?.GradeOptions
                               .Distinct().ToObservableCollection();
        gradeResult.Grade = null;
        gradeResult.Status = null;
        gradeResult.QualificationLevels = App.MainWindow.GradeQualifications
                                              .Where(q => q.Type.ToLowerTrim() == gradeResult.Type.ToLowerTrim() &&
                                                         q.Title.ToLowerTrim() == gradeResult.Title.ToLowerTrim() &&
                                                         q.QualificationLevel.IsNotNullOrWhiteSpace())
                                              .Select(q => q.QualificationLevel)
                                              .Distinct()
                                              .ToObservableCollection();
        // The level picker is shown only when the chosen type and title have at least one
        // non-blank level.
        gradeResult.IsQualificationLevelVisible = gradeResult.QualificationLevels.IsNotEmpty();
        gradeResult.QualificationLevel = null;
        gradeResult.ReceivedDate = null;

        // A single available level is chosen automatically; ToObservableCollection never returns
        // null, so the ! is safe here.
        if (gradeResult.QualificationLevels!.Count == 1)
        {
            gradeResult.QualificationLevel = gradeResult.QualificationLevels.First();
        }

        GradeResultsViewModel!.ValidateGradeResult(gradeResult);
            
        UpdateCourseSelectionData();
    }

    private void CboGrades_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not RadComboBox comboBox) return;

        if (comboBox.DataContext is not GradeResult gradeResult) return;

        var grade = comboBox.SelectedItem as string;
        gradeResult.Grade = grade;

        GradeResultsViewModel!.ValidateGradeResult(gradeResult);
            
        UpdateCourseSelectionData();
    }

    private void CboStatuses_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not RadComboBox comboBox) return;

        if (comboBox.DataContext is not GradeResult gradeResult) return;

        var status = comboBox.SelectedItem as string;
        gradeResult.Status = status;

        // Only the status Achieved, compared ignoring case and surrounding whitespace, keeps a
        // received date; any other status or a blank status clears it.
        if (status.IsNullOrWhiteSpace() ||
            status.ToLowerTrim() != "Achieved".ToLowerTrim())
        {
            gradeResult.ReceivedDate = null;
        }
        else
        {
            // Defaults to the first offered received date; an empty list leaves both the date data
            // and the date null.
            gradeResult.ReceivedDateData = gradeResult.ReceivedDates.FirstOrDefault();
            gradeResult.ReceivedDate = gradeResult.ReceivedDateData?.Value;
        }

        GradeResultsViewModel!.ValidateGradeResult(gradeResult);
            
        UpdateCourseSelectionData();
    }

    private void CboQualificationLevels_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not RadComboBox comboBox) return;

        if (comboBox.DataContext is not GradeResult gradeResult) return;

        var qualificationLevel = comboBox.SelectedItem as string;
        gradeResult.QualificationLevel = qualificationLevel;

        GradeResultsViewModel!.ValidateGradeResult(gradeResult);
            
        UpdateCourseSelectionData();
    }

    private void CboReceivedDates_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not RadComboBox comboBox) return;

        if (comboBox.DataContext is not GradeResult gradeResult) return;

        // The items are ReceivedDate objects rather than strings, and clearing the selection sets
        // the date to null.
        var receivedDate = comboBox.SelectedItem as ReceivedDate;
        gradeResult.ReceivedDate = receivedDate?.Value;

        GradeResultsViewModel!.ValidateGradeResult(gradeResult);
            
        UpdateCourseSelectionData();
    }

    private async void LsbGradeResults_OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        try
        {
            // The wait lets layout catch up with the changed rows, so the scrollbar visibility
            // read below is current.
            await ThreadHelpers.Sleep(100.Milliseconds());

            var scrollViewer = LsbGradeResults?.FindChildByType<ScrollViewer>();

            var isScrollBarVisible = scrollViewer is not null && scrollViewer.ComputedVerticalScrollBarVisibility.ToBoolean();

            // A 17 px right padding keeps the header columns lined up with the rows while a
            // vertical scrollbar takes up space.
            BdrGradeResultsHeader.Padding = new Thickness(0, 0, isScrollBarVisible ? 17 : 0, 0);
        }
        catch (Exception exception)
        {
            // The handler is async void, so any exception is logged here rather than surfacing to
            // the caller.
            Log.Event("Cannot update UI after grade results data changed", exception);
        }
    }

    private void BdrDeleteGradeResult_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event("Border DeleteGradeResult is OnPreviewMouseLeftButtonDown");

        if (sender is not Border border) return;

        if (border.DataContext is not GradeResult gradeResult) return;

        var confirmDialog = new ConfirmDialog("Do you want to delete this grade?");
        // Blocks until the dialog closes; the row is removed only when the result converts to
        // true.
        confirmDialog.ShowModal();

        var res = confirmDialog.GetResult().ToBoolean();

        if (!res) return;

        GradeResultsViewModel!.RemoveGrade(gradeResult);
            
        UpdateCourseSelectionData();
    }
}
