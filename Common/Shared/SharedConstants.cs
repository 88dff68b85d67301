/*
 * Builds the app's colors as solid brushes parsed from hex strings, and three TextBlock styles
 * that use them. Each one is held in a static readonly field that is set once, when the class is
 * first used. Every brush is frozen and every style sealed before it is stored, so the values are
 * read-only and can be shared by all threads. The style fields depend on the color fields above
 * them, because static field initializers run in the order they are written.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.Shared
{
    /// <summary>
    /// The app's palette and text styles. Brushes are frozen and styles sealed, so any thread may read them.
    /// </summary>
    public static class SharedConstants
    {
        #region Colors

        public static readonly SolidColorBrush COLOR_MAIN = CreateBrush("#1565C0");
        public static readonly SolidColorBrush COLOR_PRIMARY = CreateBrush("#1E88E5");
        public static readonly SolidColorBrush COLOR_ACCENT = CreateBrush("#2196F3");
        public static readonly SolidColorBrush COLOR_BACKGROUND = CreateBrush("#F5F7FA");
        public static readonly SolidColorBrush COLOR_CARD = CreateBrush("#FFFFFF");
        public static readonly SolidColorBrush COLOR_WHITE = CreateBrush("#FFFFFF");
        public static readonly SolidColorBrush COLOR_SEPARATOR_BACKGROUND = CreateBrush("#F4F6F8");
        /// <summary>
        /// With eight hex digits, alpha comes first: B3 is 179 of 255, so this white overlay is
        /// about 70 % opaque, while the six-digit strings are fully opaque.
        /// </summary>
        public static readonly SolidColorBrush COLOR_LIGHT_OVERLAY = CreateBrush("#B3FFFFFF");
        public static readonly SolidColorBrush COLOR_TEXT = CreateBrush("#212121");
        public static readonly SolidColorBrush COLOR_GRAY = CreateBrush("#9E9E9E");
        public static readonly SolidColorBrush COLOR_DARK_GRAY = CreateBrush("#616161");
        public static readonly SolidColorBrush COLOR_GREEN = CreateBrush("#43A047");
        public static readonly SolidColorBrush COLOR_YELLOW = CreateBrush("#FBC02D");
        public static readonly SolidColorBrush COLOR_RED = CreateBrush("#E53935");
        public static readonly SolidColorBrush COLOR_BLOCK = CreateBrush("#EEF2F6");
        public static readonly SolidColorBrush COLOR_BLOCK_BORDER = CreateBrush("#D0D7DE");
        public static readonly SolidColorBrush COLOR_BLOCK_PRESSED = CreateBrush("#E3F2FD");
        public static readonly SolidColorBrush COLOR_GRID_VIEW_ROW_RIGHT_CLICK = CreateBrush("#E3F2FD");
        public static readonly SolidColorBrush COLOR_CHART_GRAY = CreateBrush("#BDBDBD");
        public static readonly SolidColorBrush COLOR_CHART_PLUM = CreateBrush("#8E4585");
        public static readonly SolidColorBrush COLOR_CHART_PURPLE = CreateBrush("#7E57C2");
        public static readonly SolidColorBrush COLOR_SUCCESS_BACKGROUND = CreateBrush("#E8F5E9");
        public static readonly SolidColorBrush COLOR_SUCCESS_TEXT = CreateBrush("#2E7D32");
        public static readonly SolidColorBrush COLOR_WARNING_BACKGROUND = CreateBrush("#FFF8E1");
        public static readonly SolidColorBrush COLOR_WARNING_TEXT = CreateBrush("#EF6C00");
        public static readonly SolidColorBrush COLOR_FAILED_BACKGROUND = CreateBrush("#FDECEA");
        public static readonly SolidColorBrush COLOR_FAILED_TEXT = CreateBrush("#C62828");
        public static readonly SolidColorBrush COLOR_HIGH_CLASS_CAPACITY = CreateBrush("#FFCDD2");
        public static readonly SolidColorBrush COLOR_MEDIUM_CLASS_CAPACITY = CreateBrush("#FFF9C4");
        public static readonly SolidColorBrush COLOR_LOW_CLASS_CAPACITY = CreateBrush("#C8E6C9");

        #endregion

        #region Styles

        /// <summary>
        /// These must stay below COLOR_TEXT and COLOR_GRAY, because moved above them these
        /// initializers would read those brushes while they are still null. Font sizes are in WPF
        /// device-independent units of 1/96 inch.
        /// </summary>
        public static readonly Style STYLE_TEXT_BLOCK = CreateTextBlockStyle(13, FontWeights.Normal, FontStyles.Normal, COLOR_TEXT);
        public static readonly Style STYLE_MEDIUM_TEXT_BLOCK = CreateTextBlockStyle(15, FontWeights.Medium, FontStyles.Normal, COLOR_TEXT);
        public static readonly Style STYLE_WATERMARK_TEXT_BLOCK = CreateTextBlockStyle(13, FontWeights.Normal, FontStyles.Italic, COLOR_GRAY);

        #endregion

        #region Methods

        private static SolidColorBrush CreateBrush(string hex)
        {
            // A string that ColorConverter cannot parse throws here, inside the type initializer,
            // so every later access to the class fails with TypeInitializationException.
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            // Freezing makes the brush immutable and detaches it from the dispatcher of the thread
            // that created it, which a static brush read from several threads needs.
            brush.Freeze();
            return brush;
        }

        private static Style CreateTextBlockStyle(double fontSize, FontWeight fontWeight, FontStyle fontStyle, Brush foreground)
        {
            // With TextBlock as the target type, the style can be applied only to TextBlock
            // elements, and its setters may name only properties that TextBlock owns or inherits.
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(TextBlock.FontSizeProperty, fontSize));
            style.Setters.Add(new Setter(TextBlock.FontWeightProperty, fontWeight));
            style.Setters.Add(new Setter(TextBlock.FontStyleProperty, fontStyle));
            style.Setters.Add(new Setter(TextBlock.ForegroundProperty, foreground));
            style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            // A sealed style rejects further setter changes, so every consumer sees the same five
            // values.
            style.Seal();
            return style;
        }

        #endregion
    }
}
