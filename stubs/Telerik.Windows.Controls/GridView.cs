// Stand-in for Telerik UI for WPF: RadGridView over WPF's DataGrid, with its columns, rows, column filters (a funnel in
// each data column's header), search panel, sort descriptors and events (namespaces Telerik.Windows.Controls,
// .GridView, .GridView.SearchPanel).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.GridView.SearchPanel;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>The sort shown in a column header.</summary>
    public enum SortingState
    {
        /// <summary>Ascending.</summary>
        Ascending,
        /// <summary>Descending.</summary>
        Descending,
        /// <summary>Not sorted.</summary>
        None
    }

    /// <summary>Arguments of an event whose handler can cancel what the grid is about to do.</summary>
    public class CancelRoutedEventArgs : RadRoutedEventArgs
    {
        /// <summary>Set to stop the grid's own action.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>Arguments of <see cref="RadGridView.Sorting"/>.</summary>
    public class GridViewSortingEventArgs : CancelRoutedEventArgs
    {
        /// <summary>Arguments for a click on <paramref name="column"/>'s header.</summary>
        public GridViewSortingEventArgs(GridViewColumn column, SortingState oldSortingState, SortingState newSortingState)
        {
            Column = column;
            OldSortingState = oldSortingState;
            NewSortingState = newSortingState;
        }

        /// <summary>The column clicked.</summary>
        public GridViewColumn Column { get; }

        /// <summary>The sort its header showed.</summary>
        public SortingState OldSortingState { get; }

        /// <summary>The sort its header will show (also when the sort is cancelled).</summary>
        public SortingState NewSortingState { get; set; }
    }

    /// <summary>A grid column; its cells come from <see cref="DataGridTemplateColumn.CellTemplate"/>.</summary>
    public class GridViewColumn : DataGridTemplateColumn
    {
        private string _uniqueName;
        private ColumnFilterDescriptor _columnFilterDescriptor;

        /// <summary>The name the column is found by; by default the path of its data member.</summary>
        public string UniqueName
        {
            get => _uniqueName ?? SortMemberPath;
            set => _uniqueName = value;
        }

        /// <summary>The filter the user set on this column.</summary>
        public ColumnFilterDescriptor ColumnFilterDescriptor => _columnFilterDescriptor ??= new ColumnFilterDescriptor(this);

        internal RadGridView Owner { get; set; }

        /// <summary>Removes this column's filter.</summary>
        public void ClearFilters() => ColumnFilterDescriptor.SetFilters(Array.Empty<object>(), null);
    }

    /// <summary>A column that shows, sorts, filters and searches the member named by <see cref="DataMemberBinding"/>.</summary>
    public class GridViewDataColumn : GridViewColumn
    {
        private BindingBase _dataMemberBinding;

        /// <summary>The row member shown in the column.</summary>
        public BindingBase DataMemberBinding
        {
            get => _dataMemberBinding;
            set
            {
                _dataMemberBinding = value;

                if (value is Binding { Path: { } path } && string.IsNullOrEmpty(SortMemberPath))
                {
                    SortMemberPath = path.Path;
                }
            }
        }

        /// <inheritdoc />
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate != null || CellTemplateSelector != null || DataMemberBinding == null)
            {
                return base.GenerateElement(cell, dataItem);
            }

            var text = new TextBlock { Margin = new Thickness(4, 2, 4, 2), VerticalAlignment = VerticalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, DataMemberBinding);
            return text;
        }

        /// <inheritdoc />
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => GenerateElement(cell, dataItem);
    }

    /// <summary>The columns of a <see cref="RadGridView"/>.</summary>
    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        /// <summary>The column with <paramref name="uniqueName"/>, or null.</summary>
        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(column => column.UniqueName == uniqueName);
    }

    /// <summary>
    /// A data grid whose rows are filtered by <see cref="FilterDescriptors"/> (set through the funnel in each data column's
    /// header) and by the search panel, and sorted by <see cref="SortDescriptors"/>.
    /// </summary>
    public class RadGridView : DataGrid
    {
        /// <summary>Identifies <see cref="ShowSearchPanel"/>.</summary>
        public static readonly DependencyProperty ShowSearchPanelProperty =
            DependencyProperty.Register(nameof(ShowSearchPanel), typeof(bool), typeof(RadGridView), new PropertyMetadata(false));

        /// <summary>Identifies <see cref="RowIndicatorVisibility"/>.</summary>
        public static readonly DependencyProperty RowIndicatorVisibilityProperty =
            DependencyProperty.Register(nameof(RowIndicatorVisibility), typeof(Visibility), typeof(RadGridView),
                new PropertyMetadata(Visibility.Visible, (d, e) => ((DataGrid)d).HeadersVisibility =
                    (Visibility)e.NewValue == Visibility.Visible ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.Column));

        private readonly Predicate<object> _filter;
        private string _searchText = string.Empty;
        private DataTemplate _filterHeaderTemplate;

        /// <summary>An empty grid.</summary>
        public RadGridView()
        {
            _filter = PassesFilters;
            Columns.CollectionChanged += Columns_OnCollectionChanged;
            FilterDescriptors.CollectionChanged += (sender, e) => ApplyFilters();
            SortDescriptors.CollectionChanged += (sender, e) => ApplySorts();
            CellStyle = CreateCellStyle();
        }

        /// <summary>Raised when a column's filter opens, with the operators it offers.</summary>
        public event EventHandler<FilterOperatorsLoadingEventArgs> FilterOperatorsLoading;

        /// <summary>Raised before the user's column filter is applied; it can be cancelled.</summary>
        public event EventHandler<GridViewFilteringEventArgs> Filtering;

        /// <summary>Raised after the user's column filter is applied.</summary>
        public event EventHandler<GridViewFilteredEventArgs> Filtered;

        /// <summary>Raised after the search text has been applied.</summary>
        public event EventHandler<GridViewSearchedEventArgs> Searched;

        /// <summary>Raised when a column's filter opens, with the values it lists.</summary>
        public event EventHandler<GridViewDistinctValuesLoadingEventArgs> DistinctValuesLoading;

        /// <summary>Raised when the user clicks a column header to sort.</summary>
        public new event EventHandler<GridViewSortingEventArgs> Sorting;

        /// <summary>The columns.</summary>
        public new GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        /// <summary>The filters every shown row meets.</summary>
        public CompositeFilterDescriptorCollection FilterDescriptors { get; } = new CompositeFilterDescriptorCollection();

        /// <summary>The sort keys of the rows.</summary>
        public SortDescriptorCollection SortDescriptors { get; } = new SortDescriptorCollection();

        /// <summary>Whether the search box shows above the rows.</summary>
        public bool ShowSearchPanel
        {
            get => (bool)GetValue(ShowSearchPanelProperty);
            set => SetValue(ShowSearchPanelProperty, value);
        }

        /// <summary>Whether the row headers show.</summary>
        public Visibility RowIndicatorVisibility
        {
            get => (Visibility)GetValue(RowIndicatorVisibilityProperty);
            set => SetValue(RowIndicatorVisibilityProperty, value);
        }

        /// <summary>Whether a group panel shows; this grid does not group, so none ever shows.</summary>
        public bool ShowGroupPanel { get; set; }

        /// <summary>Scrolls the shown row at <paramref name="index"/> into view.</summary>
        public void ScrollIndexIntoView(int index)
        {
            if (index >= 0 && index < Items.Count)
            {
                ScrollIntoView(Items[index]);
            }
        }

        /// <summary>
        /// The distinct values of <paramref name="column"/>'s member, sorted; with <paramref name="filter"/>, only over rows
        /// that meet the other columns' filters.
        /// </summary>
        public IEnumerable GetDistinctValues(GridViewColumn column, bool filter)
        {
            var others = filter ? FilterDescriptors.Where(d => d != column.ColumnFilterDescriptor).ToList() : new List<IFilterDescriptor>();
            var rows = (ItemsSource ?? Items.SourceCollection).Cast<object>().Where(row => others.All(d => d.SatisfiesFilter(row)));

            return rows.Select(row => FilterDescriptor.GetMemberValue(row, column.SortMemberPath))
                .Distinct()
                .OrderBy(value => value, Comparer<object>.Create(FilterDescriptor.CompareValues))
                .ToList();
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The stock template is a border round the scroll viewer; the search panel goes above the scroll viewer.
            if (VisualTreeHelper.GetChildrenCount(this) == 0 || VisualTreeHelper.GetChild(this, 0) is not Decorator { Child: { } rows } root)
            {
                return;
            }

            var searchPanel = new GridViewSearchPanel();
            searchPanel.SetBinding(VisibilityProperty, new Binding(nameof(ShowSearchPanel)) { Source = this, Converter = new BooleanToVisibilityConverter() });
            DockPanel.SetDock(searchPanel, Dock.Top);
            root.Child = null;
            root.Child = new DockPanel { Children = { searchPanel, rows } };
        }

        /// <summary>Applies the search panel's text: shown rows have it in one of their data columns.</summary>
        internal void Search(string text)
        {
            _searchText = text ?? string.Empty;
            ApplyFilters();
            Searched?.Invoke(this, new GridViewSearchedEventArgs());
        }

        internal IEnumerable<object> LoadDistinctValues(GridViewColumn column)
        {
            var loading = new GridViewDistinctValuesLoadingEventArgs(column, GetDistinctValues(column, true));
            DistinctValuesLoading?.Invoke(this, loading);
            return loading.Cancel || loading.ItemsSource == null ? Enumerable.Empty<object>() : loading.ItemsSource.Cast<object>();
        }

        internal FilterOperatorsLoadingEventArgs LoadFilterOperators()
        {
            var loading = new FilterOperatorsLoadingEventArgs(new ObservableCollection<FilterOperator>(Enum.GetValues<FilterOperator>()), null);
            FilterOperatorsLoading?.Invoke(this, loading);
            return loading;
        }

        /// <summary>Sets the user's filter on <paramref name="column"/>: rows with one of <paramref name="values"/>, and meeting the operator and text if given.</summary>
        internal void FilterColumn(GridViewColumn column, IList<object> values, FilterOperator? fieldOperator, string fieldText)
        {
            var field = fieldOperator is { } op && !string.IsNullOrEmpty(fieldText) ? new FilterDescriptor(column.SortMemberPath, op, fieldText) : null;
            var filtering = new GridViewFilteringEventArgs();
            Filtering?.Invoke(this, filtering);

            if (filtering.Cancel)
            {
                return;
            }

            column.ColumnFilterDescriptor.SetFilters(values.ToList(), field);
            Filtered?.Invoke(this, new GridViewFilteredEventArgs());
        }

        /// <inheritdoc />
        protected override DependencyObject GetContainerForItemOverride() => new GridViewRow();

        /// <inheritdoc />
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ApplySorts();
            ApplyFilters();
        }

        /// <summary>Header click: raises <see cref="Sorting"/>, then sorts by the column alone unless the handler cancels.</summary>
        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            eventArgs.Handled = true;

            if (eventArgs.Column is not GridViewColumn column)
            {
                return;
            }

            var oldState = column.SortDirection switch
            {
                ListSortDirection.Ascending => SortingState.Ascending,
                ListSortDirection.Descending => SortingState.Descending,
                _ => SortingState.None
            };
            var newState = oldState switch
            {
                SortingState.None => SortingState.Ascending,
                SortingState.Ascending => SortingState.Descending,
                _ => SortingState.None
            };
            var sorting = new GridViewSortingEventArgs(column, oldState, newState);
            Sorting?.Invoke(this, sorting);

            var direction = sorting.NewSortingState switch
            {
                SortingState.Ascending => ListSortDirection.Ascending,
                SortingState.Descending => ListSortDirection.Descending,
                _ => (ListSortDirection?)null
            };

            if (!sorting.Cancel)
            {
                SortDescriptors.Clear();

                if (direction != null)
                {
                    SortDescriptors.Add(new ColumnSortDescriptor { Column = column, SortDirection = direction.Value });
                }
            }

            column.SortDirection = direction;
        }

        private static Style CreateCellStyle()
        {
            // A selected cell is painted with its row's SelectedBackground and keeps the row's text colour.
            Binding FromRow(string path) => new Binding(path) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(GridViewRow), 1) };

            var selected = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            selected.Setters.Add(new Setter(BackgroundProperty, FromRow(nameof(GridViewRow.SelectedBackground))));
            selected.Setters.Add(new Setter(BorderBrushProperty, FromRow(nameof(GridViewRow.SelectedBackground))));
            selected.Setters.Add(new Setter(ForegroundProperty, FromRow(nameof(Foreground))));

            var style = new Style(typeof(DataGridCell));
            style.Triggers.Add(selected);
            return style;
        }

        private DataTemplate CreateFilterHeaderTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var dropDown = new FrameworkElementFactory(typeof(FilteringDropDown));
            dropDown.SetValue(DockPanel.DockProperty, Dock.Right);
            panel.AppendChild(dropDown);
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetBinding(ContentPresenter.ContentProperty, new Binding());
            header.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(header);
            return new DataTemplate { VisualTree = panel };
        }

        private void Columns_OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                base.Columns.Clear();
            }

            foreach (var column in e.OldItems?.Cast<GridViewColumn>() ?? Enumerable.Empty<GridViewColumn>())
            {
                base.Columns.Remove(column);
                column.Owner = null;
            }

            var index = Math.Max(0, e.NewStartingIndex);

            foreach (var column in e.NewItems?.Cast<GridViewColumn>() ?? Enumerable.Empty<GridViewColumn>())
            {
                column.Owner = this;

                if (column is GridViewDataColumn && column.HeaderTemplate == null)
                {
                    column.HeaderTemplate = _filterHeaderTemplate ??= CreateFilterHeaderTemplate();
                }

                base.Columns.Insert(Math.Min(index++, base.Columns.Count), column);
            }
        }

        private bool PassesFilters(object row) =>
            FilterDescriptors.All(d => d.SatisfiesFilter(row)) && (_searchText.Length == 0 || Columns.OfType<GridViewDataColumn>().Any(column =>
                (Convert.ToString(FilterDescriptor.GetMemberValue(row, column.SortMemberPath), CultureInfo.CurrentCulture) ?? string.Empty)
                .Contains(_searchText, StringComparison.CurrentCultureIgnoreCase)));

        private void ApplyFilters()
        {
            if (FilterDescriptors.IsSuspended || !Items.CanFilter)
            {
                return;
            }

            if (FilterDescriptors.Count == 0 && _searchText.Length == 0)
            {
                Items.Filter = null;
            }
            else if (Items.Filter != _filter)
            {
                Items.Filter = _filter;
            }
            else
            {
                Items.Refresh();
            }

            foreach (var dropDown in this.ChildrenOfType<FilteringDropDown>())
            {
                dropDown.ShowState();
            }
        }

        private void ApplySorts()
        {
            var sorts = SortDescriptors.OfType<ColumnSortDescriptor>().Where(d => !string.IsNullOrEmpty(d.Column?.SortMemberPath)).ToList();

            if (Items.CanSort)
            {
                using (Items.DeferRefresh())
                {
                    Items.SortDescriptions.Clear();

                    foreach (var sort in sorts)
                    {
                        Items.SortDescriptions.Add(new SortDescription(sort.Column.SortMemberPath, sort.SortDirection));
                    }
                }
            }

            foreach (var column in Columns)
            {
                column.SortDirection = sorts.FirstOrDefault(d => d.Column == column)?.SortDirection;
            }
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>A row of a <see cref="RadGridView"/>.</summary>
    public class GridViewRow : DataGridRow
    {
        /// <summary>Identifies <see cref="SelectedBackground"/>.</summary>
        public static readonly DependencyProperty SelectedBackgroundProperty =
            DependencyProperty.Register(nameof(SelectedBackground), typeof(Brush), typeof(GridViewRow),
                new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0xCB, 0xE8, 0xF6)).GetAsFrozen()));

        /// <summary>The background of the row while it is selected.</summary>
        public Brush SelectedBackground
        {
            get => (Brush)GetValue(SelectedBackgroundProperty);
            set => SetValue(SelectedBackgroundProperty, value);
        }
    }

    /// <summary>The search box above a <see cref="RadGridView"/>'s rows (template in Themes/Generic.xaml).</summary>
    [TemplatePart(Name = TextBoxPart, Type = typeof(RadWatermarkTextBox))]
    public class GridViewSearchPanel : Control
    {
        private const string TextBoxPart = "SearchBox";

        private RadWatermarkTextBox _textBox;

        static GridViewSearchPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewSearchPanel), new FrameworkPropertyMetadata(typeof(GridViewSearchPanel)));
        }

        /// <summary>A panel that handles <see cref="GridViewSearchPanelCommands.ClearSearchValue"/>.</summary>
        public GridViewSearchPanel()
        {
            CommandBindings.Add(new CommandBinding(GridViewSearchPanelCommands.ClearSearchValue, (sender, e) =>
            {
                if (_textBox != null)
                {
                    _textBox.Text = string.Empty;
                }
                else
                {
                    this.ParentOfType<RadGridView>()?.Search(string.Empty);
                }
            }));
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            if (_textBox != null)
            {
                _textBox.TextChanged -= TextBox_OnTextChanged;
            }

            base.OnApplyTemplate();
            _textBox = GetTemplateChild(TextBoxPart) as RadWatermarkTextBox;

            if (_textBox != null)
            {
                _textBox.TextChanged += TextBox_OnTextChanged;
            }
        }

        private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e) => this.ParentOfType<RadGridView>()?.Search(_textBox.Text);
    }

    /// <summary>The funnel in a data column's header: it opens the column's filter (values to keep, or an operator and text).</summary>
    public class FilteringDropDown : ToggleButton
    {
        private static readonly Brush ActiveBrush = Brushes.DodgerBlue;

        private readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

        /// <summary>A funnel button.</summary>
        public FilteringDropDown()
        {
            var funnel = new Path { Data = Geometry.Parse("M0,0 L9,0 5.5,4.5 5.5,9 3.5,9 3.5,4.5 Z"), Stretch = Stretch.None };
            funnel.SetBinding(Shape.FillProperty, new Binding(nameof(Foreground)) { Source = this });
            Content = funnel;
            Foreground = Brushes.Gray;
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            Padding = new Thickness(4, 2, 2, 2);
            Focusable = false;
            ToolTip = "Filter";
            _popup.PlacementTarget = this;
            _popup.Closed += (sender, e) => IsChecked = false;
            Loaded += (sender, e) => ShowState();
        }

        /// <summary>Colours the funnel while its column is filtered.</summary>
        internal void ShowState()
        {
            var column = this.ParentOfType<DataGridColumnHeader>()?.Column as GridViewColumn;
            var grid = this.ParentOfType<RadGridView>();
            Foreground = column != null && grid != null && grid.FilterDescriptors.Contains(column.ColumnFilterDescriptor) ? ActiveBrush : Brushes.Gray;
        }

        /// <inheritdoc />
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);

            if (this.ParentOfType<DataGridColumnHeader>()?.Column is not GridViewColumn column || this.ParentOfType<RadGridView>() is not { } grid)
            {
                IsChecked = false;
                return;
            }

            _popup.Child = new FilteringControl(grid, column, () => _popup.IsOpen = false);
            _popup.IsOpen = true;
        }

        /// <inheritdoc />
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            _popup.IsOpen = false;
        }
    }

    /// <summary>The content of a column's filter pop-up.</summary>
    internal sealed class FilteringControl : Border
    {
        internal FilteringControl(RadGridView grid, GridViewColumn column, Action close)
        {
            Background = SystemColors.WindowBrush;
            BorderBrush = SystemColors.ActiveBorderBrush;
            BorderThickness = new Thickness(1);
            Padding = new Thickness(8);
            MinWidth = 200;

            var current = column.ColumnFilterDescriptor;
            var values = new StackPanel();

            foreach (var value in grid.LoadDistinctValues(column))
            {
                var text = Convert.ToString(value, CultureInfo.CurrentCulture);
                var isChecked = current.DistinctValues.Contains(value);
                values.Children.Add(new CheckBox { Content = string.IsNullOrEmpty(text) ? "(empty)" : text, Tag = value, IsChecked = isChecked, Margin = new Thickness(0, 2, 0, 2) });
            }

            var operators = grid.LoadFilterOperators();
            var operatorBox = new ComboBox { ItemsSource = operators.AvailableOperators, SelectedItem = current.FieldFilter?.Operator ?? operators.DefaultOperator1, Margin = new Thickness(0, 4, 0, 4) };
            var valueBox = new TextBox { Text = Convert.ToString(current.FieldFilter?.Value, CultureInfo.CurrentCulture) ?? string.Empty };
            var filterButton = new Button { Content = "Filter", IsDefault = true, Margin = new Thickness(0, 8, 4, 0), Padding = new Thickness(8, 2, 8, 2) };
            var clearButton = new Button { Content = "Clear", Margin = new Thickness(0, 8, 0, 0), Padding = new Thickness(8, 2, 8, 2) };

            filterButton.Click += (sender, e) =>
            {
                var picked = values.Children.OfType<CheckBox>().Where(box => box.IsChecked == true).Select(box => box.Tag).ToList();
                close();
                grid.FilterColumn(column, picked, operatorBox.SelectedItem as FilterOperator?, valueBox.Text);
            };
            clearButton.Click += (sender, e) =>
            {
                close();
                grid.FilterColumn(column, new List<object>(), null, null);
            };

            Child = new StackPanel
            {
                Children =
                {
                    new ScrollViewer { MaxHeight = 200, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = values },
                    new TextBlock { Text = "Show rows with value that", Margin = new Thickness(0, 8, 0, 0) },
                    operatorBox,
                    valueBox,
                    new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { filterButton, clearButton } }
                }
            };
        }
    }

    /// <summary>The user's filter on one column: rows with one of the picked values, and meeting the field filter if set.</summary>
    public class ColumnFilterDescriptor : IFilterDescriptor
    {
        internal ColumnFilterDescriptor(GridViewColumn column)
        {
            Column = column;
        }

        /// <summary>The column filtered.</summary>
        public GridViewColumn Column { get; }

        /// <summary>The picked values; a row whose member equals any of them (as text, ignoring case) passes.</summary>
        public IReadOnlyList<object> DistinctValues { get; private set; } = Array.Empty<object>();

        /// <summary>The operator-and-text condition, or null.</summary>
        public FilterDescriptor FieldFilter { get; private set; }

        /// <inheritdoc />
        public bool SatisfiesFilter(object item)
        {
            var value = FilterDescriptor.GetMemberValue(item, Column.SortMemberPath);
            var text = Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;

            return (DistinctValues.Count == 0 || DistinctValues.Any(picked => Equals(value, picked)
                       || string.Equals(text, Convert.ToString(picked, CultureInfo.CurrentCulture) ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)))
                   && (FieldFilter == null || FieldFilter.SatisfiesFilter(item));
        }

        /// <summary>Replaces the conditions and puts this descriptor in, or takes it out of, the grid's filters.</summary>
        internal void SetFilters(IReadOnlyList<object> distinct, FilterDescriptor field)
        {
            DistinctValues = distinct;
            FieldFilter = field;

            if (Column.Owner?.FilterDescriptors is not { } filters)
            {
                return;
            }

            if (DistinctValues.Count == 0 && FieldFilter == null)
            {
                filters.Remove(this);
            }
            else if (filters.Contains(this))
            {
                filters.Refresh();
            }
            else
            {
                filters.Add(this);
            }
        }
    }

    /// <summary>Sorts a grid by a column's member.</summary>
    public class ColumnSortDescriptor : ISortDescriptor
    {
        /// <summary>The column sorted by.</summary>
        public GridViewColumn Column { get; set; }

        /// <inheritdoc />
        public ListSortDirection SortDirection { get; set; }
    }

    /// <summary>Arguments of <see cref="RadGridView.Filtering"/>.</summary>
    public class GridViewFilteringEventArgs : CancelRoutedEventArgs
    {
    }

    /// <summary>Arguments of <see cref="RadGridView.Filtered"/>.</summary>
    public class GridViewFilteredEventArgs : RadRoutedEventArgs
    {
    }

    /// <summary>Arguments of <see cref="RadGridView.Searched"/>.</summary>
    public class GridViewSearchedEventArgs : RadRoutedEventArgs
    {
    }

    /// <summary>Arguments of <see cref="RadGridView.FilterOperatorsLoading"/>.</summary>
    public class FilterOperatorsLoadingEventArgs : EventArgs
    {
        /// <summary>Arguments offering <paramref name="availableOperators"/>, with <paramref name="defaultOperator"/> picked.</summary>
        public FilterOperatorsLoadingEventArgs(ObservableCollection<FilterOperator> availableOperators, FilterOperator? defaultOperator)
        {
            AvailableOperators = availableOperators;
            DefaultOperator1 = defaultOperator;
        }

        /// <summary>The operators offered; a handler may remove some.</summary>
        public ObservableCollection<FilterOperator> AvailableOperators { get; }

        /// <summary>The operator picked when the filter opens (none until a handler picks one).</summary>
        public FilterOperator? DefaultOperator1 { get; set; }
    }

    /// <summary>Arguments of <see cref="RadGridView.DistinctValuesLoading"/>.</summary>
    public class GridViewDistinctValuesLoadingEventArgs : CancelEventArgs
    {
        /// <summary>Arguments for <paramref name="column"/>'s filter, offering <paramref name="itemsSource"/>.</summary>
        public GridViewDistinctValuesLoadingEventArgs(GridViewColumn column, IEnumerable itemsSource)
        {
            Column = column;
            ItemsSource = itemsSource;
        }

        /// <summary>The column filtered.</summary>
        public GridViewColumn Column { get; }

        /// <summary>The values listed; a handler may replace them.</summary>
        public IEnumerable ItemsSource { get; set; }
    }
}

namespace Telerik.Windows.Controls.GridView.SearchPanel
{
    /// <summary>Commands of <see cref="GridViewSearchPanel"/>.</summary>
    public static class GridViewSearchPanelCommands
    {
        /// <summary>Empties the search box, which shows every row again.</summary>
        public static ICommand ClearSearchValue { get; } = new RoutedUICommand("Clear search value", nameof(ClearSearchValue), typeof(GridViewSearchPanelCommands));
    }
}
