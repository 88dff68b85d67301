/*
 * Shows a student's grade results in a Telerik grid and lets the user add, edit and delete them
 * through modal dialogs, while keeping the empty-state message, the total count and the search
 * watermark in step with what the grid shows. The constructor chosen decides the owner: one
 * constructor ties the control to an enrolment process dialog, the other to an add-new-student
 * dialog plus a student. Later handlers branch on which dialog field is set. Each change shows
 * that dialog's loading overlay and does its work inside Task.Run, then marshals collection
 * changes and snackbar messages back to the UI thread with Dispatcher.Invoke before hiding the
 * overlay.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Views.Dialogs;
using Common;
using Common.Extensions;
using Common.Helpers;
using AdmissionsPlus.ViewModels;
using Common.Shared;
using Humanizer;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using MessageBox = System.Windows.MessageBox;

namespace AdmissionsPlus.Views.Controls;

/// <summary>
/// Interaction logic for GradeResultsPropertyControl.xaml
/// </summary>
public partial class GradeResultsPropertyControl : PropertyControl
{
    /// <summary>
    /// Assigned only once LoadData finishes its background construction; the add, edit and delete
    /// handlers read its ErrorMessage to choose between the error and success snackbar.
    /// </summary>
    public GradeResultsViewModel GradeResultsViewModel;

    /// <summary>
    /// Set only by the add-new-student constructor; for the enrolment constructor the student is
    /// read from the dialog's view model instead.
    /// </summary>
    private readonly Student? _student;
    private readonly EnrolmentProcessDialog? _enrolmentProcessDialog;
    private readonly AddNewStudentDialog? _addNewStudentDialog;

    #region Initializing data

    /// <summary>
    /// Runs from the Loaded event as async void, so exceptions are not observed by the caller; the
    /// view model is built on a thread-pool thread and the rest resumes on the UI thread.
    /// </summary>
    private async void LoadData()
    {
        // Load ViewModel
        await Task.Run(() => GradeResultsViewModel = new GradeResultsViewModel());

        TxblNoResults.Text = "No grades to show!";

        // A null enrolment dialog means the add-new-student constructor was used, so the directly
        // supplied student becomes the binding source.
        if (_enrolmentProcessDialog == null)
        {
            DataContext = _student;
            ShowEmptyGradesMessage();
        }
        else
        {
            DataContext = _enrolmentProcessDialog.EnrolmentProcessViewModel.Student;
            ShowEmptyGradesMessage();
        }
    }

    /// <summary>
    /// Chooses among three states by comparing the rows the grid currently shows against the bound
    /// student's full collection, then shows the message border only when some text was set.
    /// </summary>
    private void ShowEmptyGradesMessage()
    {
        var gradeResultItems = GrdvGradeResults.Items.Cast<GradeResult>().ToList();
        // Falls back to an empty collection when DataContext is not a Student, which lands in the
        // add-a-grade prompt.
        var gradeResultSource = ((DataContext as Student)?.GradeResults) ?? [];
        if (gradeResultSource.IsEmpty()) TxblNoResults.Text = "Click the ➕ icon below to add a grade";
        else
        {
            // Fewer visible rows than source items means a filter or search is hiding rows; for
            // example, 5 grades with 2 shown gives "No grades to show!", while 5 of 5 clears the
            // text and hides the border.
            if (gradeResultItems.Count < gradeResultSource.Count) TxblNoResults.Text = "No grades to show!";
            else TxblNoResults.Text = string.Empty;
        }
        
        BdrGradeResultsNoResults.Visibility = TxblNoResults.Text.IsNotNullOrEmpty().ToVisibility();
    }

    /// <summary>
    /// Polls the grid's visual children for its search panel because it may not exist yet, then
    /// replaces the search box watermark; gives up with a warning log and leaves the watermark
    /// unchanged if nothing is found.
    /// </summary>
    private async Task LoadExtraUI(RadGridView gridView, string watermarkContent)
    {
        GridViewSearchPanel searchPanel = null;
        var timeout = 0F;
        while (searchPanel == null)
        {
            // The counter grows by 0.1 each 100 ms pass, so the search stops after about ten
            // attempts, roughly one second.
            if (timeout >= 1)
            {
                Log.Event("Cannot find search bar until time out", SharedEnums.LogLevel.Warning);
                break;
            }
            
            searchPanel = gridView.FindChildByType<GridViewSearchPanel>();
            timeout += 0.1F;
            
            await ThreadHelpers.Sleep(100.Milliseconds());
        }
        
        var watermarkTextBox = searchPanel?.FindChildByType<RadWatermarkTextBox>();
        if (watermarkTextBox == null) return;
        watermarkTextBox.WatermarkContent = watermarkContent.CreateWaterMarkContent();
    }

    /// <summary>
    /// Requires the enrolment dialog to be set; it is called only on enrolment-path branches after
    /// the student's grades change, so course data and timetable requirements are recomputed from
    /// the new grades.
    /// </summary>
    private void UpdateCourseSelectionData()
    {
        _enrolmentProcessDialog.EnrolmentProcessViewModel.UpdateCourseData();
        _enrolmentProcessDialog.ReUpdateTimetableAndRequirements();
        _enrolmentProcessDialog.EnrolmentProcessViewModel.TimetableUpdated = false;
    }
    #endregion

    #region Implementing class functions

    /// <summary>
    /// Makes the total area visible, then writes the count into the TextBlock tagged "Total: " that
    /// is found under the grid's parent; if no such element exists the text is left alone.
    /// </summary>
    private void UpdateTotalContent(RadGridView gridView, string totalContent)
    {
        GrdTotalGradeResults.Show();
        var txblTotal = (gridView.Parent as FrameworkElement)?.FindChildByTag<TextBlock>("Total: ");
        if (txblTotal == null) return;
        txblTotal.Text = totalContent;
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Enrolment mode: the student comes from the dialog's view model, and the add-new-student
    /// fields stay null.
    /// </summary>
    public GradeResultsPropertyControl(EnrolmentProcessDialog enrolmentProcessDialog)
    {
        InitializeComponent();

        ColumnSize = 3;
        _enrolmentProcessDialog = enrolmentProcessDialog;
    }

    /// <summary>
    /// New-student mode: grades are edited directly on the supplied student, and the enrolment
    /// dialog field stays null.
    /// </summary>
    public GradeResultsPropertyControl(AddNewStudentDialog addNewStudentDialog, Student student)
    {
        InitializeComponent();

        ColumnSize = 3;
        _addNewStudentDialog = addNewStudentDialog;
        _student = student;
    }

    #endregion

    #region UI Events

    private void GradeResultsPropertyControl_OnLoaded(object sender, RoutedEventArgs e) => LoadData();

    private void GrdvGradeResults_OnDataLoaded(object? sender, EventArgs e)
    {
        if (sender is not RadGridView gridView) return;

        Log.Event("GridView Students is OnDataLoaded");

        // After a load the total is the number of items the grid exposes.
        UpdateTotalContent(gridView, gridView.Items.Count.ToString());
    }

    private void GrdvGradeResults_OnFilterOperatorsLoading(object? sender, FilterOperatorsLoadingEventArgs e)
    {
        e.OnFilterOperatorsLoading();
    }

    private void GrdvGradeResults_OnFiltering(object? sender, GridViewFilteringEventArgs e)
    {
        if (sender is not RadGridView gridView) return;

        gridView.OnFiltering(e);
    }

    /// <summary>
    /// After filtering, both the total and the empty-state message are recomputed so they reflect
    /// only the rows that passed the filter.
    /// </summary>
    private void GrdvGradeResults_OnFiltered(object? sender, GridViewFilteredEventArgs e)
    {
        if (sender is not RadGridView gridView) return;

        gridView.OnFiltered();
        UpdateTotalContent(gridView, gridView.Items.Count.ToString());
        ShowEmptyGradesMessage();
    }

    /// <summary>
    /// Runs on each visibility change, so the watermark lookup is repeated whenever the grid is
    /// shown again.
    /// </summary>
    private async void GrdvGradeResults_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not RadGridView gridView) return;
        await LoadExtraUI(gridView, "Search grades");
    }

    private void GrdvGradeResults_OnSearched(object? sender, GridViewSearchedEventArgs e)
    {
        if (sender is not RadGridView) return;
        ShowEmptyGradesMessage();
    }

    /// <summary>
    /// The button's Tag must hold the grid to clear; clearing the filters alone does not empty the
    /// search box text, so it is blanked separately.
    /// </summary>
    private void BtnClearGridViewFilter_OnClick(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button) return;
        Log.Event("Button ClearGridViewFilter is OnClick");

        if (button.Tag is not RadGridView gridView) return;

        gridView.OnClearFilters();
        ShowEmptyGradesMessage();
        
        var watermarkTextBox = gridView.FindChildByType<GridViewSearchPanel>()?.FindChildByType<RadWatermarkTextBox>();
        if (watermarkTextBox == null) return;
        watermarkTextBox.Text = string.Empty;
    }

    private async void BtnAddNewGrade_OnClick(object sender, RoutedEventArgs e)
    {
        Log.Event("Button AddNewGrade is OnClick");

        // Prefers the directly supplied student and otherwise uses the enrolment view model's
        // student; the resulting collection may be null if neither is available.
        var gradeResults = _student?.GradeResults ?? _enrolmentProcessDialog?.EnrolmentProcessViewModel?.Student?.GradeResults;
        
        // Show grade result dialog
        var updateGradeResultDialog = new UpdateGradeResultDialog(gradeResults);
        updateGradeResultDialog.ShowDialog();

        // A dialog result that is not true, such as cancel or close, ends the handler before any
        // overlay is shown.
        if (updateGradeResultDialog.GetResult().ToBoolean() == false) return;

        _enrolmentProcessDialog?.OvcLoading?.ShowLoading(default);
        _addNewStudentDialog?.OvcLoading?.ShowLoading(default);
        // Only fetching the new grade runs off the UI thread; adding to the collection and showing
        // the snackbar go through Dispatcher.Invoke because bound UI objects belong to the UI
        // thread.
        await Task.Run(() =>
        {
            var newGradeResult = updateGradeResultDialog.GetGradeResult();

            Dispatcher.Invoke(() =>
            {
                if (_addNewStudentDialog == null)
                {
                    if (GradeResultsViewModel.ErrorMessage.IsNotNullOrEmpty())
                    {
                        _enrolmentProcessDialog.SnbEnrolmentProcess.ShowMessage(
                            GradeResultsViewModel.ErrorMessage,
                            SharedEnums.MessageType.Error);
                    }
                    else
                    {
                        _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.GradeResults.Add(newGradeResult);
                        // Course selection depends on the grades, so it is refreshed only after
                        // the new grade has been added on the enrolment path.
                        UpdateCourseSelectionData();
                        _enrolmentProcessDialog.SnbEnrolmentProcess.ShowMessage(
                            "The grade data has been created.",
                            SharedEnums.MessageType.Success);
                    }
                }
                else
                {
                    if (GradeResultsViewModel.ErrorMessage.IsNotNullOrEmpty())
                    {
                        _addNewStudentDialog.SnbAddNewStudent.ShowMessage(
                            GradeResultsViewModel.ErrorMessage,
                            SharedEnums.MessageType.Error);
                    }
                    else
                    {
                        _student.GradeResults.Add(newGradeResult);
                        _addNewStudentDialog.SnbAddNewStudent.ShowMessage(
                            "The grade data has been created.",
                            SharedEnums.MessageType.Success);
                    }
                }
            });
        });

        // Runs after the await on the UI thread, so the empty-state message sees the updated
        // collection.
        ShowEmptyGradesMessage();
        _enrolmentProcessDialog?.OvcLoading?.HideLoading();
        _addNewStudentDialog?.OvcLoading?.HideLoading();
    }
    #endregion

    #region Context Menu Events

    private void CmnGradeResults_OnClosed(object sender, RoutedEventArgs e)
    {
    }

    private void CmnGradeResults_OnOpening(object sender, RadRoutedEventArgs e)
    {
    }

    private void CmniDeleteGrade_OnClick(object sender, RadRoutedEventArgs e)
    {
    }

    /// <summary>
    /// Edits the clicked row's grade through the same dialog, prefilled with that grade and given
    /// the whole collection.
    /// </summary>
    private async void BdrEditGradeResult_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event("Border EditGradeResult is OnPreviewMouseLeftButtonDown");

        if (sender is not Border border) return;

        if (border.DataContext is not GradeResult gradeResult) return;
        var gradeResults = _student?.GradeResults ?? _enrolmentProcessDialog?.EnrolmentProcessViewModel?.Student?.GradeResults;

        var updateGradeResultDialog = new UpdateGradeResultDialog(gradeResults, gradeResult);
        updateGradeResultDialog.ShowDialog();

        if (updateGradeResultDialog.GetResult().ToBoolean() == false) return;

        _enrolmentProcessDialog?.OvcLoading?.ShowLoading(default);
        _addNewStudentDialog?.OvcLoading?.ShowLoading(default);
        await Task.Run(() =>
        {
            // Looks up the stored instance by AppId in whichever student owns the collection, so
            // the change lands on the object actually held there rather than on the row's copy.
            var updatingGrade = _addNewStudentDialog != null
                ? _student.GradeResults.FirstOrDefault(g => g.AppId == gradeResult.AppId)
                : _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.GradeResults.FirstOrDefault(g => g.AppId == gradeResult.AppId);
            
            var newGradeResult = updateGradeResultDialog.GetGradeResult();

            // With nothing to update, the overlay is hidden early on the UI thread and the handler
            // still reaches the final HideLoading after the await.
            if (updatingGrade == null || newGradeResult == null)
            {
                Dispatcher.Invoke(() =>
                {
                    _enrolmentProcessDialog?.OvcLoading?.HideLoading();
                    _addNewStudentDialog?.OvcLoading?.HideLoading();
                });
                return;
            }

            // Fields are copied onto the existing object instead of replacing it, so its place in
            // the collection and its AppId are kept.
            updatingGrade.Type = newGradeResult.Type;
            updatingGrade.Title = newGradeResult.Title;
            updatingGrade.QualificationLevel = newGradeResult.QualificationLevel;
            updatingGrade.Grade = newGradeResult.Grade;
            updatingGrade.Status = newGradeResult.Status;
            updatingGrade.ReceivedDate = newGradeResult.ReceivedDate;
            updatingGrade.GradeByReferee = newGradeResult.GradeByReferee;

            if (_addNewStudentDialog == null)
            {
                Dispatcher.Invoke(() =>
                {
                    if (GradeResultsViewModel.ErrorMessage.IsNotNullOrEmpty())
                    {
                        _enrolmentProcessDialog.SnbEnrolmentProcess.ShowMessage(
                            GradeResultsViewModel.ErrorMessage,
                            SharedEnums.MessageType.Error);
                    }
                    else
                    {
                        UpdateCourseSelectionData();
                        _enrolmentProcessDialog.SnbEnrolmentProcess.ShowMessage(
                            "The grade data has been updated.",
                            SharedEnums.MessageType.Success);
                    }
                });
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    if (GradeResultsViewModel.ErrorMessage.IsNotNullOrEmpty())
                    {
                        _addNewStudentDialog.SnbAddNewStudent.ShowMessage(
                            GradeResultsViewModel.ErrorMessage,
                            SharedEnums.MessageType.Error);
                    }
                    else
                    {
                        _addNewStudentDialog.SnbAddNewStudent.ShowMessage(
                            "The grade data has been updated.",
                            SharedEnums.MessageType.Success);
                    }
                });
            }
        });

        _enrolmentProcessDialog?.OvcLoading?.HideLoading();
        _addNewStudentDialog?.OvcLoading?.HideLoading();
    }

    /// <summary>
    /// Deletes the clicked row's grade after a yes in the confirmation dialog, removing the
    /// matching AppId entry from the owning student's collection.
    /// </summary>
    private async void BdrDeleteGradeResult_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event("Border DeleteGradeResult is OnPreviewMouseLeftButtonDown");

        if (sender is not Border border) return;

        if (border.DataContext is not GradeResult gradeResult) return;

        // Ask for confirmation
        var confirmDialog = new ConfirmDialog(
            "Do you want to delete this grade?");
        confirmDialog.ShowModal();

        if (confirmDialog.GetResult().ToBoolean() == false) return;

        _enrolmentProcessDialog?.OvcLoading?.ShowLoading(default);
        _addNewStudentDialog?.OvcLoading?.ShowLoading(default);
        await Task.Run(() =>
        {
            // Preparing data
            if (_addNewStudentDialog == null)
            {
                // The lookup runs on the background thread, while the removal itself happens
                // inside Dispatcher.Invoke on the UI thread.
                var existingGradeResult =
                    _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.GradeResults.FirstOrDefault(g => g.AppId == gradeResult.AppId);
                Dispatcher.Invoke(() =>
                {
                    if (GradeResultsViewModel.ErrorMessage.IsNotNullOrEmpty())
                    {
                        _enrolmentProcessDialog.SnbEnrolmentProcess.ShowMessage(
                            GradeResultsViewModel.ErrorMessage,
                            SharedEnums.MessageType.Error);
                    }
                    else
                    {
                        _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.GradeResults.Remove(existingGradeResult);
                        // On the enrolment path, removing a grade also recomputes course data and
                        // timetable requirements.
                        UpdateCourseSelectionData();
                        _enrolmentProcessDialog.SnbEnrolmentProcess.ShowMessage(
                            "The grade data has been deleted.",
                            SharedEnums.MessageType.Success);
                    }
                });
            }
            else
            {
                var existingGradeResult = _student.GradeResults.FirstOrDefault(g => g.AppId == gradeResult.AppId);
                Dispatcher.Invoke(() =>
                {
                    if (GradeResultsViewModel.ErrorMessage.IsNotNullOrEmpty())
                    {
                        _addNewStudentDialog.SnbAddNewStudent.ShowMessage(
                            GradeResultsViewModel.ErrorMessage,
                            SharedEnums.MessageType.Error);
                    }
                    else
                    {
                        _student.GradeResults.Remove(existingGradeResult);
                        _addNewStudentDialog.SnbAddNewStudent.ShowMessage(
                            "The grade data has been deleted.",
                            SharedEnums.MessageType.Success);
                    }
                });
            }
        });

        // Recomputed after the await so an empty collection switches the message to the
        // add-a-grade prompt.
        ShowEmptyGradesMessage();
        _enrolmentProcessDialog?.OvcLoading?.HideLoading();
        _addNewStudentDialog?.OvcLoading?.HideLoading();
    }
    #endregion
}
