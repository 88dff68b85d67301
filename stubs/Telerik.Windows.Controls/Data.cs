// Stand-in for Telerik UI for WPF (namespace Telerik.Windows.Data): the filter and sort descriptors RadGridView applies.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;

namespace Telerik.Windows.Data
{
    /// <summary>How a <see cref="FilterDescriptor"/> compares a member with its value.</summary>
    public enum FilterOperator
    {
        /// <summary>Text contains the value.</summary>
        Contains
    }

    /// <summary>A condition a row must meet to stay in a grid.</summary>
    public interface IFilterDescriptor
    {
        /// <summary>Whether <paramref name="item"/> meets the condition.</summary>
        bool SatisfiesFilter(object item);
    }

    /// <summary>A sort key of a grid.</summary>
    public interface ISortDescriptor
    {
        /// <summary>Ascending or descending.</summary>
        ListSortDirection SortDirection { get; set; }
    }

    /// <summary>Compares one member of each row (a property path), as text, with <see cref="Value"/>, ignoring case.</summary>
    public class FilterDescriptor : IFilterDescriptor
    {
        /// <summary>A descriptor that keeps rows whose <paramref name="member"/> compares with <paramref name="value"/> by <paramref name="filterOperator"/>.</summary>
        public FilterDescriptor(string member, FilterOperator filterOperator, object value)
        {
            Member = member;
            Operator = filterOperator;
            Value = value;
        }

        /// <summary>The property path read from each row.</summary>
        public string Member { get; set; }

        /// <summary>The comparison.</summary>
        public FilterOperator Operator { get; set; }

        /// <summary>The value compared with.</summary>
        public object Value { get; set; }

        /// <inheritdoc />
        public bool SatisfiesFilter(object item)
        {
            // Contains is the only operator.
            var text = Convert.ToString(GetMemberValue(item, Member), CultureInfo.CurrentCulture) ?? string.Empty;
            return text.Contains(Convert.ToString(Value, CultureInfo.CurrentCulture) ?? string.Empty, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>Reads a dotted property path from <paramref name="item"/>; null when a step is missing.</summary>
        internal static object GetMemberValue(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return item;
            }

            foreach (var name in path.Split('.'))
            {
                item = item == null ? null : TypeDescriptor.GetProperties(item)[name]?.GetValue(item);
            }

            return item;
        }

        /// <summary>Orders two row values: nulls first, like types by their own order, others by text.</summary>
        internal static int CompareValues(object left, object right)
        {
            if (left == null || right == null)
            {
                return left == null ? right == null ? 0 : -1 : 1;
            }

            if (left is IComparable comparable)
            {
                try
                {
                    return comparable.CompareTo(left.GetType() == right.GetType() ? right : Convert.ChangeType(right, left.GetType(), CultureInfo.CurrentCulture));
                }
                catch (Exception exception) when (exception is InvalidCastException or FormatException or OverflowException or ArgumentException)
                {
                }
            }

            return string.Compare(Convert.ToString(left, CultureInfo.CurrentCulture), Convert.ToString(right, CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>The filters of a grid, all of which a row must meet; change notices can be held back and sent as one.</summary>
    public class CompositeFilterDescriptorCollection : ObservableCollection<IFilterDescriptor>
    {
        private int _suspendCount;
        private bool _changedWhileSuspended;

        internal bool IsSuspended => _suspendCount > 0;

        /// <summary>Holds back change notices until <see cref="ResumeNotifications"/>.</summary>
        public void SuspendNotifications() => _suspendCount++;

        /// <summary>Sends one notice for every change held back since <see cref="SuspendNotifications"/>.</summary>
        public void ResumeNotifications()
        {
            if (_suspendCount == 0 || --_suspendCount > 0 || !_changedWhileSuspended)
            {
                return;
            }

            _changedWhileSuspended = false;
            Refresh();
        }

        /// <summary>Tells listeners that a filter in the collection has changed.</summary>
        internal void Refresh() => OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        /// <inheritdoc />
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (IsSuspended)
            {
                _changedWhileSuspended = true;
                return;
            }

            base.OnCollectionChanged(e);
        }
    }

    /// <summary>The sort keys of a grid, first key first.</summary>
    public class SortDescriptorCollection : ObservableCollection<ISortDescriptor>
    {
    }
}
