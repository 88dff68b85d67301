// Stand-in for MaterialDesignThemes.Wpf.HintAssist and TextFieldAssist: attached Hint (shown in grey while a TextBox or
// PasswordBox is empty) and SuffixText (shown at the box's right end), both drawn by an adorner.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Attached hint text of a text field.</summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, (d, e) => TextFieldAdorner.Attach(d)));

        public static object GetHint(DependencyObject element)
        {
            return element.GetValue(HintProperty);
        }

        public static void SetHint(DependencyObject element, object value)
        {
            element.SetValue(HintProperty, value);
        }
    }

    /// <summary>Attached extras of a text field.</summary>
    public static class TextFieldAssist
    {
        public static readonly DependencyProperty SuffixTextProperty = DependencyProperty.RegisterAttached(
            "SuffixText", typeof(string), typeof(TextFieldAssist), new PropertyMetadata(null, (d, e) => TextFieldAdorner.Attach(d)));

        public static string GetSuffixText(DependencyObject element)
        {
            return (string)element.GetValue(SuffixTextProperty);
        }

        public static void SetSuffixText(DependencyObject element, string value)
        {
            element.SetValue(SuffixTextProperty, value);
        }
    }

    /// <summary>Draws the hint and suffix of a TextBox or PasswordBox over it.</summary>
    internal sealed class TextFieldAdorner : Adorner
    {
        private static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached(
            "Adorner", typeof(TextFieldAdorner), typeof(TextFieldAdorner));

        private TextFieldAdorner(Control box) : base(box)
        {
            IsHitTestVisible = false;
        }

        /// <summary>Adds the adorner to a text field once, or redraws it.</summary>
        public static void Attach(DependencyObject d)
        {
            if (d.GetValue(AdornerProperty) is TextFieldAdorner existing)
            {
                existing.InvalidateVisual();
                return;
            }

            // Hints and suffixes set on any control other than a TextBox or PasswordBox show
            // nothing in this stub, while MaterialDesign also shows hints on controls such as
            // ComboBox through its own styles.
            if (!(d is TextBox) && !(d is PasswordBox))
            {
                return;
            }

            var box = (Control)d;
            var adorner = new TextFieldAdorner(box);
            box.SetValue(AdornerProperty, adorner);
            if (box is TextBox textBox)
            {
                textBox.TextChanged += (s, e) => adorner.InvalidateVisual();
            }
            else
            {
                ((PasswordBox)box).PasswordChanged += (s, e) => adorner.InvalidateVisual();
            }

            box.IsVisibleChanged += (s, e) => adorner.InvalidateVisual();
            box.Loaded += (s, e) => adorner.AddToLayer();
            box.Unloaded += (s, e) => (adorner.Parent as AdornerLayer)?.Remove(adorner);
            if (box.IsLoaded)
            {
                adorner.AddToLayer();
            }
        }

        private void AddToLayer()
        {
            if (Parent == null)
            {
                AdornerLayer.GetAdornerLayer(AdornedElement)?.Add(this);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var box = (Control)AdornedElement;
            if (!box.IsVisible)
            {
                return;
            }

            var isEmpty = string.IsNullOrEmpty(box is TextBox textBox ? textBox.Text : ((PasswordBox)box).Password);
            var hint = HintAssist.GetHint(box)?.ToString();
            var suffix = TextFieldAssist.GetSuffixText(box);
            var top = box.BorderThickness.Top + box.Padding.Top + 1;
            // This stub draws the hint in grey at the field's top left only while the field is
            // empty. MaterialDesign shows hints through its TextBox and PasswordBox styles
            // instead, where a hint can float above the entered text.
            if (isEmpty && !string.IsNullOrEmpty(hint))
            {
                drawingContext.DrawText(Format(box, hint), new Point(box.BorderThickness.Left + box.Padding.Left + 2, top));
            }

            if (!string.IsNullOrEmpty(suffix))
            {
                var text = Format(box, suffix);
                drawingContext.DrawText(text, new Point(box.ActualWidth - box.BorderThickness.Right - box.Padding.Right - text.Width - 2, top));
            }
        }

        private FormattedText Format(Control box, string text)
        {
            return new FormattedText(text, CultureInfo.CurrentUICulture, box.FlowDirection,
                new Typeface(box.FontFamily, box.FontStyle, box.FontWeight, box.FontStretch), box.FontSize, Brushes.Gray,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
