// Stand-in for MaterialDesignThemes.Wpf.PackIcon and PackIconKind: a control that draws the shape named by Kind
// in its Foreground (simple shapes drawn for this stand-in on a 24x24 grid; template in Themes/Generic.xaml).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>The icons the program shows.</summary>
    public enum PackIconKind
    {
        /// <summary>
        /// Only these 25 kinds exist in this stub, while MaterialDesign's PackIconKind has
        /// thousands. A Kind in XAML that names any other icon therefore fails to parse against
        /// this stub.
        /// </summary>
        AccountCircle,
        AccountSwitch,
        CheckCircle,
        Circle,
        Close,
        CloseCircle,
        CloseCircleOutline,
        Delete,
        Download,
        Eye,
        EyeOff,
        FileDocumentOutline,
        FormatQuoteClose,
        FormatQuoteOpen,
        HelpCircleOutline,
        LanCheck,
        LanDisconnect,
        LanPending,
        MessageOutline,
        Pencil,
        Refresh,
        SignalCellular1,
        SignalCellular2,
        SignalCellular3,
        SignalCellularOutline,
    }

    /// <summary>
    /// Draws the icon of <see cref="Kind"/> in <see cref="Control.Foreground"/>, scaled to the control's size.
    /// </summary>
    public class PackIcon : Control
    {
        private const string Ring = "M12,2 A10,10 0 1 1 11.99,2 Z M12,4 A8,8 0 1 0 12.01,4 Z ";
        private const string Disc = "M12,2 A10,10 0 1 1 11.99,2 Z ";
        private const string Lan = "M9,2 H15 V7 H13 V11 H19 V15 H21 V20 H15 V15 H17 V13 H7 V15 H9 V20 H3 V15 H5 V11 H11 V7 H9 Z ";
        private const string Eye = "M1,12 C4,5.5 20,5.5 23,12 C20,18.5 4,18.5 1,12 Z M12,7.5 A4.5,4.5 0 1 0 12.01,7.5 Z M12,10 A2,2 0 1 1 11.99,10 Z ";
        private const string Bars = "M3,17 H7 V21 H3 Z M10,12 H14 V21 H10 Z M17,6 H21 V21 H17 Z ";

        private static readonly Dictionary<PackIconKind, string> Shapes = new Dictionary<PackIconKind, string>
        {
            [PackIconKind.AccountCircle] = Disc + "M12,6 A3.5,3.5 0 1 1 11.99,6 Z M6,17.5 C8,13.5 16,13.5 18,17.5 C16,20 8,20 6,17.5 Z",
            [PackIconKind.AccountSwitch] = "M9,3 A3.5,3.5 0 1 1 8.99,3 Z M2,16 C3,11.5 15,11.5 16,16 V18 H2 Z M17,3 L21,6 L17,9 V7 H14 V5 H17 Z M7,21 L3,18.5 L7,16 Z",
            [PackIconKind.CheckCircle] = Disc + "M6,12 L7.5,10.5 L10.5,13.5 L16.5,7.5 L18,9 L10.5,16.5 Z",
            [PackIconKind.Circle] = "M12,5 A7,7 0 1 1 11.99,5 Z",
            [PackIconKind.Close] = "M6,4.6 L12,10.6 L18,4.6 L19.4,6 L13.4,12 L19.4,18 L18,19.4 L12,13.4 L6,19.4 L4.6,18 L10.6,12 L4.6,6 Z",
            [PackIconKind.CloseCircle] = Disc + "M8.5,7 L12,10.5 L15.5,7 L17,8.5 L13.5,12 L17,15.5 L15.5,17 L12,13.5 L8.5,17 L7,15.5 L10.5,12 L7,8.5 Z",
            [PackIconKind.CloseCircleOutline] = Ring + "M8.5,7 L12,10.5 L15.5,7 L17,8.5 L13.5,12 L17,15.5 L15.5,17 L12,13.5 L8.5,17 L7,15.5 L10.5,12 L7,8.5 Z",
            [PackIconKind.Delete] = "M6,7 H18 L17,21 H7 Z M4,4 H9 L10,3 H14 L15,4 H20 V6 H4 Z",
            [PackIconKind.Download] = "M11,3 H13 V12.2 L16.6,8.6 L18,10 L12,16 L6,10 L7.4,8.6 L11,12.2 Z M5,19 H19 V21 H5 Z",
            [PackIconKind.Eye] = Eye,
            [PackIconKind.EyeOff] = Eye + "M3.4,2 L22,20.6 L20.6,22 L2,3.4 Z",
            [PackIconKind.FileDocumentOutline] = "M5,2 H14 L20,8 V22 H5 Z M7,4 V20 H18 V9 H13 V4 Z M8,12 H17 V13.5 H8 Z M8,16 H15 V17.5 H8 Z",
            [PackIconKind.FormatQuoteClose] = "M19,7 H13 V13 H16 L14,17 H16 L19,13 Z M11,7 H5 V13 H8 L6,17 H8 L11,13 Z",
            [PackIconKind.FormatQuoteOpen] = "M5,17 H11 V11 H8 L10,7 H8 L5,11 Z M13,17 H19 V11 H16 L18,7 H16 L13,11 Z",
            [PackIconKind.HelpCircleOutline] = Ring + "M8.5,9.5 C8.5,5.5 15.5,5.5 15.5,9.5 C15.5,12 13,12 13,14 H11 C11,11 13.5,11 13.5,9.5 C13.5,7.5 10.5,7.5 10.5,9.5 Z M11,15.5 H13 V17.5 H11 Z",
            [PackIconKind.LanCheck] = Lan + "M14,19 L15.5,17.5 L17,19 L21,15 L22.5,16.5 L17,22 Z",
            [PackIconKind.LanDisconnect] = Lan + "M2,3.4 L3.4,2 L22,20.6 L20.6,22 Z",
            [PackIconKind.LanPending] = Lan + "M3,22 H5 V23.5 H3 Z M11,22 H13 V23.5 H11 Z M19,22 H21 V23.5 H19 Z",
            [PackIconKind.MessageOutline] = "M3,3 H21 V17 H7 L3,21 Z M5,5 V16.2 L6.2,15 H19 V5 Z",
            [PackIconKind.Pencil] = "M3,21 L4,16 L15,5 L19,9 L8,20 Z M16,4 L18,2 L22,6 L20,8 Z",
            [PackIconKind.Refresh] = "M12,4 C14.2,4 16.2,4.9 17.7,6.3 L20,4 V11 H13 L16.2,7.8 C15.1,6.7 13.6,6 12,6 A6,6 0 1 0 17.7,14 H19.8 A8,8 0 1 1 12,4 Z",
            [PackIconKind.SignalCellular1] = Bars + "M10.8,12.8 V20.2 H13.2 V12.8 Z M17.8,6.8 V20.2 H20.2 V6.8 Z",
            [PackIconKind.SignalCellular2] = Bars + "M17.8,6.8 V20.2 H20.2 V6.8 Z",
            [PackIconKind.SignalCellular3] = Bars,
            [PackIconKind.SignalCellularOutline] = Bars + "M3.8,17.8 V20.2 H6.2 V17.8 Z M10.8,12.8 V20.2 H13.2 V12.8 Z M17.8,6.8 V20.2 H20.2 V6.8 Z",
        };

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(default(PackIconKind), (d, e) => ((PackIcon)d).UpdateData()));

        private static readonly DependencyPropertyKey DataPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Data), typeof(Geometry), typeof(PackIcon), new PropertyMetadata(null));

        public static readonly DependencyProperty DataProperty = DataPropertyKey.DependencyProperty;

        public PackIcon()
        {
            UpdateData();
        }

        /// <summary>The icon shown.</summary>
        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        /// <summary>The shape of <see cref="Kind"/> on a 24x24 grid.</summary>
        public Geometry Data => (Geometry)GetValue(DataProperty);

        private void UpdateData()
        {
            var geometry = Geometry.Parse(Shapes[Kind]);
            geometry.Freeze();
            SetValue(DataPropertyKey, geometry);
        }
    }
}
