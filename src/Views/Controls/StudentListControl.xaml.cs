/*
 * Code-behind for a student grid control. Its handlers keep the grid's filter, sort, search and
 * context-menu state in step, and report results to the owning enrolment page through the
 * EnrolmentPage field. Opening the context menu records the clicked row and whether it was
 * selected; closing reads those two fields to undo the highlight, so the two handlers share that
 * state and run as a pair. Filter, search and clear handlers update the page's item total and its
 * not-found border. Clicking the FullName header sorts by LegalSurname. Several handlers
 * dereference EnrolmentPage with !, so it must be assigned before those events fire.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Views.Pages;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Humanizer;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.GridView.SearchPanel;
using Telerik.Windows.Data;

namespace AdmissionsPlus.Views.Controls;

/// <summary>
/// Interaction logic for StudentListControl.xaml
/// </summary>
// ReSharper disable once RedundantExtendsListEntry
public partial class StudentListControl : PropertyControl
{
    /// <summary>
    /// Owning page that receives totals, messages and the not-found visibility. UpdateTotalContent
    /// tolerates null, but the handlers that use ! throw when it is unset.
    /// </summary>
    public EnrolmentPage? EnrolmentPage;
    
    /// <summary>
    /// Row under the last right-click that carried a Student. It is null when the menu opened
    /// anywhere else, which makes the closed handler do nothing.
    /// </summary>
    private GridViewRow? _rightClickedRow;

    /// <summary>
    /// Whether that row was in the persisted selection when the menu opened. This decides which
    /// background property gets highlighted and which one is later cleared.
    /// </summary>
    private bool _isRightClickedRowSelected;
    
    public StudentListControl()
    {
        InitializeComponent();
    }
    
    private void LoadData()
    {
    }
    
    public void ResetStatus()
    {
        // Dropping the right-click tracking stops a later Closed event from touching a row that
        // belonged to the state before the reset.
        _rightClickedRow = null;
        
        _isRightClickedRowSelected = false;
        
        if (GrdvStudents.FilterDescriptors.Any())
        {
            // Notifications are suspended while each column's filters are cleared, so the grid
            // refilters once on resume instead of once per column.
            GrdvStudents.FilterDescriptors.SuspendNotifications();
            
            foreach (var column in GrdvStudents.Columns)
            {
                column.ClearFilters();
            }
            
            GrdvStudents.FilterDescriptors.ResumeNotifications();
        }
        
        if (GrdvStudents.SortDescriptors.Any())
        {
            GrdvStudents.SortDescriptors.Clear();
        }

        // The clear-search command targets the search panel found in the visual tree. When no
        // panel exists, FirstOrDefault passes null as the target.
        if (GridViewSearchPanelCommands.ClearSearchValue is RoutedUICommand clearCommand)
        {
            clearCommand.Execute(null, GrdvStudents.ChildrenOfType<GridViewSearchPanel>().FirstOrDefault());
        }

        GrdvStudents.ScrollIndexIntoView(0);
    }
    
    private bool OpeningMenu(GridViewRow clickedRow)
    {
        var gridView = clickedRow.ParentOfType<RadGridView>();
        
        Log.Event($"ContextMenu Students is OnOpening of GridView: '{gridView.Name}'");

        if (clickedRow.DataContext is not Student student)
        {
            return false;
        }

        _rightClickedRow = clickedRow;
                
        // Selected rows paint SelectedBackground rather than Background, so the highlight goes on
        // whichever property the row is currently showing.
        _isRightClickedRowSelected = gridView.PersistentSelectedItems().Contains(student);

        if (_isRightClickedRowSelected)
        {
            _rightClickedRow.SelectedBackground = SharedConstants.COLOR_GRID_VIEW_ROW_RIGHT_CLICK;
        }
        else
        {
            _rightClickedRow.Background = SharedConstants.COLOR_GRID_VIEW_ROW_RIGHT_CLICK;
        }
        
        return true;
    }

    private async Task LoadExtraUI(RadGridView gridView, string watermarkContent)
    {
        // The search panel may not be in the visual tree yet when visibility changes. It is polled
        // every 100 ms while timeout grows by 0.1 per pass, which gives up after roughly one
        // second.
        GridViewSearchPanel? searchPanel = null;

        var timeout = 0.0f;

        while (searchPanel is null)
        {
            if (timeout >= 1.0f)
            {
                Log.Event(message: $"Cannot find search bar until time out", logLevel: SharedEnums.LogLevel.Error);
                break;
            }

            searchPanel = gridView.FindChildByType<GridViewSearchPanel>();

            timeout += 0.1f;
            
            // The delay runs even after a successful find, so the watermark is set at least 100 ms
            // after the call.
            await ThreadHelpers.Sleep(100.Milliseconds());
        }

        // After a timeout searchPanel is still null, and no watermark is applied.
        var searchBar = searchPanel?.FindChildByType<RadWatermarkTextBox>();

        if (searchBar is not null)
        {
            searchBar.WatermarkContent = watermarkContent.CreateWaterMarkContent();
        }
    }

    public void UpdateTotalContent(string totalContent)
    {
        if (EnrolmentPage is null)
        {
            return;
        }
            
        EnrolmentPage.TxblTotalItems.Text = totalContent;
    }

    private bool ViewOnAdmissionsPlus(GridViewRow clickedRow)
    {
        if (clickedRow.DataContext is not Student student)
        {
            return false;
        }

        // A student without an AdmissionsPlusId gets a warning and a false result, which makes
        // both callers mark their event handled.
        if (student.AdmissionsPlusId == null)
        {
            EnrolmentPage!.SnbEnrolment.ShowMessage($"Student {student.FullName} has not been uploaded to Pelvania yet.", SharedEnums.MessageType.Warning, SharedEnums.MessageMode.Default);
            return false;
        }
            
        try
        {
            // The URL is the session's school API base plus students/{id}, opened through the
            // shell so the default handler for the link takes it. A failure is only logged, and
            // the method still returns true.
            Process.Start(new ProcessStartInfo($"{Session.SchoolApiUrl}students/{student.AdmissionsPlusId}") { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            Log.Event($"Cannot view Student {student.ToLogString} on Admissions+", exception, SharedEnums.LogLevel.Error);
        }

        return true;
    }

    // Event

    private void StudentListControl_OnLoaded(object sender, RoutedEventArgs e)
    {
        LoadData();
    }
    
    private void GrdvStudents_OnHyperlinkClick(object sender, RoutedEventArgs e)
    {
        // Only hyperlinks bound to a Student open the enrolment process; any other hyperlink is
        // ignored.
        if (e.OriginalSource is not Hyperlink { DataContext: Student student })
        {
            return;
        }
        
        EnrolmentPage!.OpenEnrollmentProcess(student);
    }
    
    private void GrdvStudents_OnFilterOperatorsLoading(object? sender, FilterOperatorsLoadingEventArgs e)
    {
        e.OnFilterOperatorsLoading();
    }

    private void GrdvStudents_OnFiltering(object sender, GridViewFilteringEventArgs e)
    {
        if (sender is not RadGridView gridView)
        {
            return;
        }
        e.OnFiltering(gridView);
    }
    
    private void GrdvStudents_OnFiltered(object sender, GridViewFilteredEventArgs e)
    {
        if (sender is not RadGridView gridView)
        {
            return;
        }
        
        gridView.OnFiltered();
        
        // Items holds the rows left after filtering, so the page total shows the filtered count.
        UpdateTotalContent(gridView.Items.Count.ToString());
        
        EnrolmentPage!.BdrStudentsNotFound.Visibility = gridView.Items.IsEmpty.ToVisibility(false);
    }
    
    private void GrdvStudents_OnSearched(object sender, GridViewSearchedEventArgs e)
    {
        if (sender is not RadGridView gridView)
        {
            return;
        }
        
        EnrolmentPage!.BdrStudentsNotFound.Visibility = gridView.Items.IsEmpty.ToVisibility(false);
    }
    
    private void GrdvStudents_OnDistinctValuesLoading(object? sender, GridViewDistinctValuesLoadingEventArgs e)
    {
        if (sender is not RadGridView gridView)
        {
            return;
        }

        // Only the A+ Groups column gets a custom distinct-value list; every other column keeps
        // the grid's default.
        if (e.Column.UniqueName != "A+ Groups")
        {
            return;
        }

        // One cell can hold several groups separated by newlines, so values are trimmed, split on
        // Environment.NewLine and deduplicated again. For example, cells "Art" newline "Music" and
        // "Music" yield Art and Music once each.
        var allDistinctValues = gridView.GetDistinctValues(e.Column, false).OfType<string>()
            .Select(g => g.Trim())
            .Distinct()
            .SelectMany(g => g.Split([Environment.NewLine], StringSplitOptions.None)).Distinct();

        e.ItemsSource = allDistinctValues;
    }

    private void GrdvStudents_OnSorting(object sender, GridViewSortingEventArgs e)
    {
        if (sender is not RadGridView radGridView)
        {
            return;
        }
        
        if (e.Column.UniqueName != "FullName")
        {
            return;
        }
        
        // Clearing first leaves the LegalSurname descriptor as the only sort, which drops any sort
        // on other columns.
        radGridView.SortDescriptors.Clear();
        
        ListSortDirection listSortDirection;

        // Clicks on FullName sort by LegalSurname instead; the header arrow shows the direction
        // sorted. From None the rows sort descending, from Descending ascending, and from
        // Ascending no descriptor is added, so the sort cleared above stays cleared.
        if (e.OldSortingState == SortingState.Descending)
        {
            listSortDirection = ListSortDirection.Ascending;
            e.NewSortingState = SortingState.Ascending;
        }
        else if (e.OldSortingState == SortingState.None)
        {
            listSortDirection = ListSortDirection.Descending;
            e.NewSortingState = SortingState.Descending;
        }
        else
        {
            e.NewSortingState = SortingState.None;
            e.Cancel = true;
            return;
        }
        
        var sortDescriptor = new ColumnSortDescriptor
        {
            Column = radGridView.Columns["LegalSurname"],
            SortDirection = listSortDirection
        };
        
        radGridView.SortDescriptors.Add(sortDescriptor);
        
        // Cancelling stops the grid from adding its own FullName descriptor next to the
        // LegalSurname one, while the NewSortingState set above still updates the header.
        e.Cancel = true;
    }
    
    /// <summary>
    /// Runs on every visibility change, hidden as well as shown. It is async void because it is an
    /// event handler.
    /// </summary>
    private async void GrdvStudents_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not RadGridView gridView)
        {
            return;
        }
        
        await LoadExtraUI(gridView, "Search students");
    }

    private void CmnStudents_OnOpening(object sender, RadRoutedEventArgs e)
    {
        // Resetting first means any early exit leaves nothing for the Closed handler to restore.
        _rightClickedRow = null;
        
        if (sender is not RadContextMenu contextMenu)
        {
            e.Handled = true;
            return;
        }
        
        Log.Event($"ContextMenu Students is OnOpening");
        
        if (contextMenu.GetClickedElement<GridViewRow>() is not {} clickedRow)
        {
            e.Handled = true;
            return;
        }
        
        // OpeningMenu returns false when the row is not bound to a Student.
        if (!OpeningMenu(clickedRow))
        {
            e.Handled = true;
        }
    }
    
    private void CmnStudents_OnClosed(object sender, RoutedEventArgs e)
    {
        if (_rightClickedRow == null)
        {
            return;
        }
        
        Log.Event($"ContextMenu Students is OnClosed");
        
        // The flag chooses the property cleared here, matching the one OpeningMenu highlighted.
        if (_isRightClickedRowSelected)
        {
            // This restores the same property that OpeningMenu changed, clearing the local value so
            // the row's own colour shows again.
            _rightClickedRow.ClearValue(GridViewRow.SelectedBackgroundProperty);
        }
        else
        {
            // Unqualified BackgroundProperty is the inherited Control property, the same
            // dependency property that GridViewRow.Background uses.
            _rightClickedRow.ClearValue(BackgroundProperty);
        }
    }

    private void CmniViewStudentOnAdmissionsPlus_OnClick(object sender, RadRoutedEventArgs e)
    {
        // A menu item's Parent is expected to be the context menu that reports the clicked row.
        if ((sender as FrameworkElement)?.Parent is not RadContextMenu contextMenu)
        {
            e.Handled = true;
            return;
        }
        
        Log.Event($"ContextMenuItem ViewStudentOnAdmissionsPlus is OnClick");
        
        if (contextMenu.GetClickedElement<GridViewRow>() is not {} clickedRow)
        {
            e.Handled = true;
            return;
        }
                
        if (!ViewOnAdmissionsPlus(clickedRow))
        {
            e.Handled = true;
        }
    }

    private void BtnClearGridViewFilter_OnClick(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.Button button)
        {
            return;
        }

        Log.Event($"Button ClearGridViewFilter is OnClick");
        
        // The button's Tag carries the grid it clears.
        if (button.Tag is not RadGridView gridView)
        {
            return;
        }
        
        // Filters are cleared through the shared grid extension, passing the EnrollmentStatus
        // column name. Visibility is then recomputed from the refreshed items.
        gridView.OnClearFilters(["EnrollmentStatus"]);
        
        EnrolmentPage!.BdrStudentsNotFound.Visibility = gridView.Items.IsEmpty.ToVisibility(false);

        var radWatermarkTextBox = gridView.FindChildByType<GridViewSearchPanel>()?.FindChildByType<RadWatermarkTextBox>();

        if (radWatermarkTextBox is null)
        {
            return;
        }
        
        // The search box text is emptied after the filters are cleared. If no search box exists,
        // the method returns without touching it.
        radWatermarkTextBox.Text = string.Empty;
    }
    
    private void BdrViewStudentOnAdmissionsPlus_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not System.Windows.Controls.Border border)
        {
            e.Handled = true;
            return;
        }
        
        Log.Event($"Border ViewStudentOnAdmissionsPlus is OnClick");

        // The border sits inside a row, so the row is found by walking up the visual parents.
        if (border.ParentOfType<GridViewRow>() is not {} clickedRow)
        {
            e.Handled = true;
            return;
        }
        
        if (!ViewOnAdmissionsPlus(clickedRow))
        {
            e.Handled = true;
        }
    }
}
