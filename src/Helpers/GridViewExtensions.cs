using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace AdmissionsPlus.Helpers
{
    /// <summary>
    /// Filter helpers for a RadGridView: a column filter opens on "contains", and the rows a user selected stay selected
    /// while filters hide and show them again.
    /// </summary>
    public static class GridViewExtensions
    {
        #region Filters

        // Per grid, the selected rows as they stood before its filters last changed.
        private static readonly ConditionalWeakTable<RadGridView, List<object>> RememberedSelections = new();

        /// <summary>
        /// Picks "contains" as the operator a column filter opens with, when the column offers it.
        /// </summary>
        public static void OnFilterOperatorsLoading(this FilterOperatorsLoadingEventArgs e)
        {
            if (e.AvailableOperators.Contains(FilterOperator.Contains))
            {
                e.DefaultOperator1 = FilterOperator.Contains;
            }
        }

        /// <summary>
        /// Remembers the selected rows of <paramref name="gridView"/> before its filter changes.
        /// </summary>
        public static void OnFiltering(this GridViewFilteringEventArgs e, RadGridView gridView)
        {
            if (e.Cancel)
            {
                return;
            }

            RememberedSelections.AddOrUpdate(gridView, gridView.PersistentSelectedItems());
        }

        /// <summary>
        /// Selects again the remembered rows that the filters of <paramref name="gridView"/> show.
        /// </summary>
        public static void OnFiltered(this RadGridView gridView)
        {
            if (!RememberedSelections.TryGetValue(gridView, out var remembered))
            {
                return;
            }

            foreach (var item in remembered.Where(gridView.Items.Contains))
            {
                if (gridView.SelectionMode == DataGridSelectionMode.Single)
                {
                    gridView.SelectedItem = item;
                    break;
                }

                if (!gridView.SelectedItems.Contains(item))
                {
                    gridView.SelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Removes the column filters of <paramref name="gridView"/>, except on the columns named in
        /// <paramref name="keepColumns"/>, and keeps the selection.
        /// </summary>
        public static void OnClearFilters(this RadGridView gridView, string[] keepColumns = null)
        {
            var selection = gridView.PersistentSelectedItems();

            // One refilter for all the columns cleared.
            gridView.FilterDescriptors.SuspendNotifications();

            foreach (var column in gridView.Columns.Where(c => keepColumns == null || !keepColumns.Contains(c.UniqueName)))
            {
                column.ClearFilters();
            }

            gridView.FilterDescriptors.ResumeNotifications();

            RememberedSelections.AddOrUpdate(gridView, selection);
            gridView.OnFiltered();
        }

        /// <summary>
        /// The selected rows of <paramref name="gridView"/>, with the remembered ones its filters hide.
        /// </summary>
        public static List<object> PersistentSelectedItems(this RadGridView gridView)
        {
            var selected = gridView.SelectedItems.Cast<object>().ToList();

            if (RememberedSelections.TryGetValue(gridView, out var remembered))
            {
                selected.AddRange(remembered.Where(item => !gridView.Items.Contains(item) && !selected.Contains(item)));
            }

            return selected;
        }

        #endregion
    }
}
