// Stand-in for Telerik UI for WPF (namespace Telerik.Windows.Controls): buttons, text box, combo box, calendar, date
// picker, expander, context menu and the tree-walking extensions, each on the closest stock WPF control.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]
[assembly: XmlnsPrefix("http://schemas.telerik.com/2008/xaml/presentation", "telerik")]

namespace Telerik.Windows.Controls
{
    /// <summary>A push button.</summary>
    public class RadButton : Button
    {
    }

    /// <summary>A two-state button; the header of <see cref="RadExpander"/> is one.</summary>
    public class RadToggleButton : ToggleButton
    {
    }

    /// <summary>A text box that shows <see cref="WatermarkContent"/> while it holds no text.</summary>
    public class RadWatermarkTextBox : TextBox
    {
        /// <summary>Identifies <see cref="WatermarkContent"/>.</summary>
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register(nameof(WatermarkContent), typeof(object), typeof(RadWatermarkTextBox));

        static RadWatermarkTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadWatermarkTextBox), new FrameworkPropertyMetadata(typeof(RadWatermarkTextBox)));
        }

        /// <summary>What is shown in the empty box.</summary>
        public object WatermarkContent
        {
            get => GetValue(WatermarkContentProperty);
            set => SetValue(WatermarkContentProperty, value);
        }
    }

    /// <summary>A combo box whose drop-down sits in a grid named <c>PopupRoot</c> (Themes/Generic.xaml).</summary>
    public class RadComboBox : ComboBox
    {
        static RadComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadComboBox), new FrameworkPropertyMetadata(typeof(RadComboBox)));
        }
    }

    /// <summary>An item of <see cref="RadComboBox"/>.</summary>
    public class RadComboBoxItem : ComboBoxItem
    {
    }

    /// <summary>A calendar that raises <see cref="SelectionChanged"/> when the user picks a date.</summary>
    public class RadCalendar : System.Windows.Controls.Calendar
    {
        /// <summary>Identifies <see cref="SelectionChanged"/>.</summary>
        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(SelectionChanged), RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(RadCalendar));

        /// <summary>Raised when the selected dates change.</summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        /// <summary>The view shown, numbered as <see cref="CalendarMode"/> (its Month is MonthView).</summary>
        public new Calendar.DisplayMode DisplayMode
        {
            get => (Calendar.DisplayMode)(int)base.DisplayMode;
            set => base.DisplayMode = (CalendarMode)(int)value;
        }

        /// <inheritdoc />
        protected override void OnSelectedDatesChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDatesChanged(e);
            RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, e.RemovedItems, e.AddedItems));
        }
    }

    /// <summary>What <see cref="RadDateTimePicker"/> lets the user enter.</summary>
    public enum InputMode
    {
        /// <summary>A date.</summary>
        DatePicker
    }

    /// <summary>
    /// A date picker whose template holds a <see cref="RadWatermarkTextBox"/> (Themes/Generic.xaml); text typed there is
    /// taken on Enter or when the box loses focus.
    /// </summary>
    [TemplatePart(Name = TextBoxPart, Type = typeof(RadWatermarkTextBox))]
    public class RadDateTimePicker : DatePicker
    {
        private const string TextBoxPart = "DateBox";

        private RadWatermarkTextBox _textBox;

        static RadDateTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDateTimePicker), new FrameworkPropertyMetadata(typeof(RadDateTimePicker)));
        }

        /// <summary>What the user enters: a date.</summary>
        public InputMode InputMode { get; set; }

        /// <summary>The picked value (the same as <see cref="DatePicker.SelectedDate"/>).</summary>
        public DateTime? SelectedValue
        {
            get => SelectedDate;
            set => SelectedDate = value;
        }

        /// <summary>The earliest date the user can pick.</summary>
        public DateTime? SelectableDateStart
        {
            get => DisplayDateStart;
            set => DisplayDateStart = value;
        }

        /// <summary>The latest date the user can pick.</summary>
        public DateTime? SelectableDateEnd
        {
            get => DisplayDateEnd;
            set => DisplayDateEnd = value;
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            if (_textBox != null)
            {
                _textBox.LostFocus -= TextBox_OnLostFocus;
                _textBox.KeyDown -= TextBox_OnKeyDown;
            }

            base.OnApplyTemplate();
            _textBox = GetTemplateChild(TextBoxPart) as RadWatermarkTextBox;

            if (_textBox != null)
            {
                _textBox.LostFocus += TextBox_OnLostFocus;
                _textBox.KeyDown += TextBox_OnKeyDown;
                ShowSelectedValue();
            }
        }

        /// <inheritdoc />
        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            ShowSelectedValue();
        }

        /// <inheritdoc />
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            if (e.OriginalSource == this)
            {
                _textBox?.Focus();
            }
        }

        private void ShowSelectedValue()
        {
            if (_textBox == null)
            {
                return;
            }

            _textBox.Text = SelectedDate?.ToString("d", CultureInfo.CurrentCulture) ?? string.Empty;
        }

        private void TakeTypedValue()
        {
            var text = _textBox.Text.Trim();

            if (text.Length == 0)
            {
                SelectedDate = null;
            }
            else if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out var value)
                     && (SelectableDateStart == null || value.Date >= SelectableDateStart.Value.Date)
                     && (SelectableDateEnd == null || value.Date <= SelectableDateEnd.Value.Date))
            {
                SelectedDate = value;
            }

            ShowSelectedValue();
        }

        private void TextBox_OnLostFocus(object sender, RoutedEventArgs e) => TakeTypedValue();

        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TakeTypedValue();
            }
        }
    }

    /// <summary>
    /// A header (inside a <see cref="RadToggleButton"/>) over content that shows while <see cref="IsExpanded"/> is true.
    /// </summary>
    public class RadExpander : HeaderedContentControl
    {
        /// <summary>Identifies <see cref="IsExpanded"/>.</summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(RadExpander),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsExpandedChanged));

        /// <summary>Identifies <see cref="Expanded"/>.</summary>
        public static readonly RoutedEvent ExpandedEvent =
            EventManager.RegisterRoutedEvent(nameof(Expanded), RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadExpander));

        /// <summary>Identifies <see cref="Collapsed"/>.</summary>
        public static readonly RoutedEvent CollapsedEvent =
            EventManager.RegisterRoutedEvent(nameof(Collapsed), RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadExpander));

        static RadExpander()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadExpander), new FrameworkPropertyMetadata(typeof(RadExpander)));
        }

        /// <summary>Raised when the content opens.</summary>
        public event RadRoutedEventHandler Expanded
        {
            add => AddHandler(ExpandedEvent, value);
            remove => RemoveHandler(ExpandedEvent, value);
        }

        /// <summary>Raised when the content closes.</summary>
        public event RadRoutedEventHandler Collapsed
        {
            add => AddHandler(CollapsedEvent, value);
            remove => RemoveHandler(CollapsedEvent, value);
        }

        /// <summary>Whether the content is shown.</summary>
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var expander = (RadExpander)d;
            expander.RaiseEvent(new RadRoutedEventArgs((bool)e.NewValue ? ExpandedEvent : CollapsedEvent, expander));
        }
    }

    /// <summary>
    /// A context menu attached with <c>RadContextMenu.ContextMenu</c>; it raises <see cref="Opening"/> first (a handler that
    /// sets <c>Handled</c> keeps it closed) and remembers the element that was clicked.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        /// <summary>Identifies the attached <c>ContextMenu</c> property.</summary>
        public static new readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        /// <summary>Identifies <see cref="Opening"/>.</summary>
        public static readonly RoutedEvent OpeningEvent =
            EventManager.RegisterRoutedEvent(nameof(Opening), RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadContextMenu));

        private DependencyObject _clickedElement;

        /// <summary>Raised before the menu opens; set <c>Handled</c> to keep it closed.</summary>
        public event RadRoutedEventHandler Opening
        {
            add => AddHandler(OpeningEvent, value);
            remove => RemoveHandler(OpeningEvent, value);
        }

        /// <summary>The menu attached to <paramref name="element"/>.</summary>
        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);

        /// <summary>Attaches <paramref name="value"/> to <paramref name="element"/>: a right-click there opens it.</summary>
        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);

        /// <summary>The clicked element, or its nearest ancestor, of type <typeparamref name="T"/>.</summary>
        public T GetClickedElement<T>() where T : FrameworkElement => _clickedElement as T ?? _clickedElement.ParentOfType<T>();

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element)
            {
                return;
            }

            element.ContextMenuOpening -= Target_OnContextMenuOpening;
            element.ContextMenu = e.NewValue as ContextMenu;

            if (e.NewValue != null)
            {
                element.ContextMenuOpening += Target_OnContextMenuOpening;
            }
        }

        private static void Target_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sender is not DependencyObject target || GetContextMenu(target) is not { } menu)
            {
                return;
            }

            menu._clickedElement = e.OriginalSource as DependencyObject;
            var opening = new RadRoutedEventArgs(OpeningEvent, menu);
            menu.RaiseEvent(opening);
            e.Handled = opening.Handled;
        }
    }

    /// <summary>A menu item whose <see cref="Click"/> carries <see cref="RadRoutedEventArgs"/>.</summary>
    public class RadMenuItem : MenuItem
    {
        /// <summary>Identifies <see cref="Click"/>.</summary>
        public static new readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

        /// <summary>Raised when the item is clicked.</summary>
        public new event RadRoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        /// <inheritdoc />
        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
        }
    }

    /// <summary>Finds an element's ancestors.</summary>
    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// The nearest ancestor of type <typeparamref name="T"/> (not the element itself), following the visual tree, then
        /// the logical one (so it works from a <c>Run</c> or <c>Hyperlink</c> and out of a popup); null if none.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                if (parent is T match)
                {
                    return match;
                }
            }

            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is FrameworkElement { Parent: Popup popup })
            {
                return popup;
            }

            var parent = element is Visual ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? (element == null ? null : LogicalTreeHelper.GetParent(element));
        }
    }

    /// <summary>Finds an element's descendants.</summary>
    public static class ChildrenOfTypeExtensions
    {
        /// <summary>Every descendant of type <typeparamref name="T"/> in the visual tree, depth first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var count = element is Visual ? VisualTreeHelper.GetChildrenCount(element) : 0;

            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);

                if (child is T match)
                {
                    yield return match;
                }

                foreach (var descendant in child.ChildrenOfType<T>())
                {
                    yield return descendant;
                }
            }
        }
    }
}

namespace Telerik.Windows.Controls.Calendar
{
    /// <summary>The view a <see cref="RadCalendar"/> shows.</summary>
    public enum DisplayMode
    {
        /// <summary>The days of a month.</summary>
        MonthView
    }
}
