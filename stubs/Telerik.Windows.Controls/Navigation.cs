// Stand-in for Telerik UI for WPF: RadNavigationView (a side pane of items beside the page content) and its items, on
// WPF's Selector and ButtonBase; templates in Themes/Generic.xaml.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A pane of <see cref="RadNavigationViewItem"/>s with a toggle and a footer, beside <see cref="Content"/>; clicking an
    /// item selects it.
    /// </summary>
    public class RadNavigationView : Selector
    {
        /// <summary>Identifies <see cref="Content"/>.</summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(nameof(Content), typeof(object), typeof(RadNavigationView), new PropertyMetadata(null, OnLogicalChildChanged));

        /// <summary>Identifies <see cref="PaneFooter"/>.</summary>
        public static readonly DependencyProperty PaneFooterProperty =
            DependencyProperty.Register(nameof(PaneFooter), typeof(object), typeof(RadNavigationView), new PropertyMetadata(null, OnLogicalChildChanged));

        /// <summary>Identifies <see cref="IsPaneOpen"/>.</summary>
        public static readonly DependencyProperty IsPaneOpenProperty =
            DependencyProperty.Register(nameof(IsPaneOpen), typeof(bool), typeof(RadNavigationView),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsPaneOpenChanged));

        /// <summary>Identifies <see cref="PaneOpened"/>.</summary>
        public static readonly RoutedEvent PaneOpenedEvent =
            EventManager.RegisterRoutedEvent(nameof(PaneOpened), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadNavigationView));

        /// <summary>Identifies <see cref="PaneClosed"/>.</summary>
        public static readonly RoutedEvent PaneClosedEvent =
            EventManager.RegisterRoutedEvent(nameof(PaneClosed), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadNavigationView));

        /// <summary>Identifies <see cref="ItemExpanded"/>.</summary>
        public static readonly RoutedEvent ItemExpandedEvent =
            EventManager.RegisterRoutedEvent(nameof(ItemExpanded), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadNavigationView));

        /// <summary>Identifies <see cref="ItemCollapsed"/>.</summary>
        public static readonly RoutedEvent ItemCollapsedEvent =
            EventManager.RegisterRoutedEvent(nameof(ItemCollapsed), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadNavigationView));

        static RadNavigationView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadNavigationView), new FrameworkPropertyMetadata(typeof(RadNavigationView)));
        }

        /// <summary>Raised when the pane opens.</summary>
        public event RoutedEventHandler PaneOpened
        {
            add => AddHandler(PaneOpenedEvent, value);
            remove => RemoveHandler(PaneOpenedEvent, value);
        }

        /// <summary>Raised when the pane closes to its compact width.</summary>
        public event RoutedEventHandler PaneClosed
        {
            add => AddHandler(PaneClosedEvent, value);
            remove => RemoveHandler(PaneClosedEvent, value);
        }

        /// <summary>Raised (by the item) when an item opens its sub-items.</summary>
        public event RoutedEventHandler ItemExpanded
        {
            add => AddHandler(ItemExpandedEvent, value);
            remove => RemoveHandler(ItemExpandedEvent, value);
        }

        /// <summary>Raised (by the item) when an item closes its sub-items.</summary>
        public event RoutedEventHandler ItemCollapsed
        {
            add => AddHandler(ItemCollapsedEvent, value);
            remove => RemoveHandler(ItemCollapsedEvent, value);
        }

        /// <summary>The page shown beside the pane.</summary>
        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>What is shown at the bottom of the pane.</summary>
        public object PaneFooter
        {
            get => GetValue(PaneFooterProperty);
            set => SetValue(PaneFooterProperty, value);
        }

        /// <summary>Whether the pane is at full width.</summary>
        public bool IsPaneOpen
        {
            get => (bool)GetValue(IsPaneOpenProperty);
            set => SetValue(IsPaneOpenProperty, value);
        }

        /// <inheritdoc />
        protected override IEnumerator LogicalChildren =>
            new[] { Content, PaneFooter }.Where(child => child != null).Concat(Enumerate(base.LogicalChildren)).GetEnumerator();

        /// <inheritdoc />
        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadNavigationViewItem;

        /// <inheritdoc />
        protected override DependencyObject GetContainerForItemOverride() => new RadNavigationViewItem();

        private static IEnumerable<object> Enumerate(IEnumerator enumerator)
        {
            while (enumerator != null && enumerator.MoveNext())
            {
                yield return enumerator.Current;
            }
        }

        private static void OnLogicalChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (RadNavigationView)d;
            view.RemoveLogicalChild(e.OldValue);
            view.AddLogicalChild(e.NewValue);
        }

        private static void OnIsPaneOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (RadNavigationView)d;
            view.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? PaneOpenedEvent : PaneClosedEvent, view));
        }
    }

    /// <summary>An item of <see cref="RadNavigationView"/>; it may hold sub-items, shown while it is expanded.</summary>
    public class RadNavigationViewItem : ButtonBase
    {
        /// <summary>Identifies <see cref="IsExpanded"/>.</summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(RadNavigationViewItem),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsExpandedChanged));

        static RadNavigationViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadNavigationViewItem), new FrameworkPropertyMetadata(typeof(RadNavigationViewItem)));
        }

        /// <summary>The sub-items.</summary>
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        /// <summary>Whether the sub-items are shown.</summary>
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <inheritdoc />
        protected override void OnClick()
        {
            base.OnClick();

            if (Items.Count > 0)
            {
                IsExpanded = !IsExpanded;
            }

            if (ItemsControl.ItemsControlFromItemContainer(this) is RadNavigationView view)
            {
                view.SelectedItem = view.ItemContainerGenerator.ItemFromContainer(this);
            }
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (RadNavigationViewItem)d;
            item.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? RadNavigationView.ItemExpandedEvent : RadNavigationView.ItemCollapsedEvent, item));
        }
    }
}
