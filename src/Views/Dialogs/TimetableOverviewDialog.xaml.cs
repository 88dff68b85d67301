/*
 * A timetable dialog that loads course and block data after a delay, refreshes it periodically and
 * keeps the block header and course rows scrolled together. Once the window is loaded, a
 * one-second loading timer fires once and calls LoadData. LoadData builds the view model off the
 * UI thread, binds it, starts a 10-second refresh timer and lays out the column widths. Each
 * refresh tick reloads the timetable on a worker thread and re-runs UpdateTimetableUI on the
 * dispatcher. Shift+wheel and the custom horizontal scrollbar both push one offset to the header
 * list and to every course's block list. Closing stops the timers and sets a flag that LoadData
 * checks.
 */
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Views.Controls;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Humanizer;
using MaterialDesignThemes.Wpf;
using Telerik.Windows.Controls;
using Common.Shared;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AdmissionsPlus.ViewModels;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for TimetableOverviewDialog.xaml
    /// </summary>
    public partial class TimetableOverviewDialog : BaseDialog
    {
        public TimetableOverviewViewModel TimetableOverviewViewModel;
        private DispatcherTimer _loadingTimer;
        private DispatcherTimer _refreshTimer;
        /// <summary>
        /// The Loaded event handler returns early once this is set, so timers and the loading
        /// overlay are not started again.
        /// </summary>
        private bool _isDataLoaded;
        /// <summary>
        /// Set in OnClosed. LoadData checks it after its awaits so it does not start the refresh
        /// timer or touch the UI of a closed window.
        /// </summary>
        private bool _isClosed;

        private async void LoadData()
        {
            Log.Event("Loading data");

            OvcLoading.ShowLoading();

            // The view model is constructed on the thread pool. The DataContext assignment after
            // the await runs back on the dispatcher thread.
            await Task.Run(() => TimetableOverviewViewModel = new TimetableOverviewViewModel());
            DataContext = TimetableOverviewViewModel;

            await ThreadHelpers.Sleep();

            // The dialog may have closed while the previous awaits were pending.
            if (_isClosed)
                return;

            // InitTimers normally creates this timer already. It is recreated here only if it is
            // null at this point.
            if (_refreshTimer == null)
            {
                _refreshTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = 10.Seconds() };
                _refreshTimer.Tick += RefreshTimer_OnTick;
            }
            _refreshTimer.Start();

            // Widths are computed before the overlay and loading indicator are hidden, so the grid
            // is already laid out when it appears.
            UpdateTimetableUI();

            BdrMainOverlay.Hide(false);
            OvcLoading.HideLoading();

            _isDataLoaded = true;
            Log.Event("Loaded data");
        }

        public void UpdateTimetableUI()
        {
            // These defaults apply when there are more than 8 blocks. Blocks then keep a fixed
            // width of 180 and scroll horizontally.
            var courseWidth = 160d;
            var blockWidth = 180d;

            // Fewer blocks get a wider course column. For example, 5 blocks fall into the "<= 6"
            // case and give 240.
            switch (TimetableOverviewViewModel.Blocks.Count)
            {
                case var b when b <= 4:
                    courseWidth = 280;
                    break;
                case var b when b <= 6:
                    courseWidth = 240;
                    break;
                case var b when b <= 8:
                    courseWidth = 200;
                    break;
            }

            if (TimetableOverviewViewModel.Blocks.Count <= 8)
            {
                // A count of 1 is used for an empty list to avoid dividing by zero. With 5 blocks
                // and a 1240-wide header: (1240 - 240) / 5 = 200 per block.
                var blockCount = TimetableOverviewViewModel.Blocks.IsEmpty() ? 1 : TimetableOverviewViewModel.Blocks.Count;
                blockWidth = (BdrBlockHeaders.ActualWidth - courseWidth) / blockCount;
            }

            // The header list and every course receive the same widths, so header columns line up
            // with each course row.
            LsbBlockHeaders.Tag = blockWidth;
            CdCourseHeader.Width = new GridLength(courseWidth);

            foreach (var course in TimetableOverviewViewModel.Courses)
            {
                course.CourseWidth = courseWidth;
                course.BlockWidth = blockWidth;
            }

            AdjustHorizontalScrollBar(blockWidth, courseWidth);

            BdrTimetableNoData.Visibility = TimetableOverviewViewModel.Courses.IsEmpty().ToVisibility();
        }

        private void AdjustHorizontalScrollBar(double blockWidth, double courseWidth)
        {
            // The method returns early if the header has no items, or if the first item's
            // container has not been generated yet.
            if (LsbBlockHeaders.Items.Count <= 0)
                return;

            if (LsbBlockHeaders.ItemContainerGenerator.ContainerFromIndex(0) is not FrameworkElement firstColumn)
                return;

            var allColumnsWidth = blockWidth * LsbBlockHeaders.Items.Count;
            var visibleWidth = BdrBlockHeaders.ActualWidth - courseWidth;

            SbTimetableHorizontal.Minimum = 0;
            // Maximum is the overflow width. For example, 10 blocks at 180 give 1800; a 1200-wide
            // header minus 160 gives 1040 visible, so Maximum is 760. With 8 or fewer blocks the
            // columns fill the visible width, so Maximum is about 0.
            SbTimetableHorizontal.Maximum = allColumnsWidth - visibleWidth;
            SbTimetableHorizontal.ViewportSize = visibleWidth;
            // Visibility depends on the overflow exceeding 2, which absorbs small rounding
            // differences in the computed widths.
            SbTimetableHorizontal.Visibility = (SbTimetableHorizontal.Maximum - 2 > 0).ToVisibility(true);
        }

        private void InitTimers()
        {
            Log.Event("Initializing timers");

            // This timer is one-shot: its tick handler stops it and then calls LoadData about one
            // second after Loaded.
            _loadingTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = 1.Seconds() };
            _loadingTimer.Tick += LoadingTimer_OnTick;
            _loadingTimer.Start();

            // The refresh timer is created but not started here. LoadData starts it once data is
            // in place.
            _refreshTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = 10.Seconds() };
            _refreshTimer.Tick += RefreshTimer_OnTick;
        }

        public TimetableOverviewDialog()
        {
            InitializeComponent();
            Log.Event("Initialized");
        }

        private void TimetableOverviewDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isDataLoaded)
                return;

            Log.Event("Loaded");

            OvcLoading.ShowLoading();
            InitTimers();
        }

        private void TimetableOverviewDialog_OnClosing(object sender, CancelEventArgs e) => Log.Event("Closing");

        private void TimetableOverviewDialog_OnClosed(object sender, EventArgs e)
        {
            Log.Event("TimetableOverviewDialog_OnClosed");
            _isClosed = true;
            _loadingTimer?.Stop();
            if (_refreshTimer == null)
                return;

            _refreshTimer.Stop();
            // Clearing the reference makes a later LoadData create a fresh timer instead of
            // reusing the stopped one.
            _refreshTimer = null;
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Confirm is OnClick");
            this.Close();
        }

        private void LsbCourses_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only Shift+wheel is taken over. A plain wheel event is left to scroll the course
            // list vertically.
            if (Keyboard.Modifiers != ModifierKeys.Shift) return;
            var timeTableHeaderScroller = LsbBlockHeaders.FindChildByType<ScrollViewer>();
            if (timeTableHeaderScroller == null) return;

            // Each wheel notch moves two line steps, and a positive delta (wheel away from the
            // user) scrolls left.
            if (e.Delta > 0)
            {
                timeTableHeaderScroller.LineLeft();
                timeTableHeaderScroller.LineLeft();
            }
            else
            {
                timeTableHeaderScroller.LineRight();
                timeTableHeaderScroller.LineRight();
            }

            // The course rows that hold block lists are picked out by their
            // ObservableCollection<Block> ItemsSource, and each one is scrolled the same way as
            // the header.
            var courseBlockItemsControls = LsbCourses.ChildrenOfType<ListBox>().ToList().Where(lb => lb.ItemsSource is ObservableCollection<Block>).ToList();
            foreach (var courseBlockItemsControl in courseBlockItemsControls)
            {
                var scrollViewer = courseBlockItemsControl.FindChildByType<ScrollViewer>();
                if (e.Delta > 0)
                {
                    scrollViewer?.LineLeft();
                    scrollViewer?.LineLeft();
                }
                else
                {
                    scrollViewer?.LineRight();
                    scrollViewer?.LineRight();
                }
            }

            // This syncs the custom scrollbar to the header's new offset. Marking the event
            // handled stops the vertical scroll.
            SbTimetableHorizontal.Value = timeTableHeaderScroller.HorizontalOffset;

            e.Handled = true;
        }

        private void LoadingTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                // The timer is stopped and cleared so this tick runs only once. If that throws,
                // InitTimers creates new timers before the load proceeds.
                _loadingTimer.Stop();
                _loadingTimer = null;
            }
            catch (Exception ex)
            {
                Log.Event("Loading timer crashed. Try to initialize again", ex, SharedEnums.LogLevel.Error);
                InitTimers();
            }

            LoadData();
        }

        /// <summary>
        /// This handler is async void, so any exception from the reload must be caught here. A
        /// failed refresh is logged and the timer keeps ticking.
        /// </summary>
        private async void RefreshTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                await Task.Run(() => 
                {
                    TimetableOverviewViewModel.ReloadTimetable();
                    // UpdateTimetableUI reads and sets control properties, so it is marshalled
                    // back to the dispatcher thread from the worker.
                    Dispatcher.Invoke(UpdateTimetableUI);
                });
            }
            catch (Exception ex)
            {
                Log.Event("Cannot reload timetable data", ex, SharedEnums.LogLevel.Error);
            }
        }

        /// <summary>
        /// Applies the scrollbar's new value as the horizontal offset of the header and of every
        /// course block list, so all columns stay aligned.
        /// </summary>
        private void SbTimetableHorizontal_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var timeTableHeaderScroller = LsbBlockHeaders.FindChildByType<ScrollViewer>();
            timeTableHeaderScroller?.ScrollToHorizontalOffset(e.NewValue);

            var courseBlockItemsControls = LsbCourses.ChildrenOfType<ListBox>().ToList().Where(lb => lb.ItemsSource is ObservableCollection<Block>).ToList();
            foreach (var courseBlockItemsControl in courseBlockItemsControls)
            {
                var scrollViewer = courseBlockItemsControl.FindChildByType<ScrollViewer>();
                scrollViewer?.ScrollToHorizontalOffset(e.NewValue);
            }
        }
    }
}
