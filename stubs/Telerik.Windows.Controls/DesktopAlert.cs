// Stand-in for Telerik UI for WPF: RadDesktopAlert and RadDesktopAlertManager (a small topmost window in a screen corner
// that closes itself), and the slide animation they use (namespace Telerik.Windows.Controls.Animation).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Telerik.Windows.Controls.Animation;

namespace Telerik.Windows.Controls
{
    /// <summary>The screen corner where alerts appear.</summary>
    public enum AlertScreenPosition
    {
        /// <summary>Bottom right.</summary>
        BottomRight
    }

    /// <summary>A notification with an icon, a header, content and a close button (template in Themes/Generic.xaml).</summary>
    [TemplatePart(Name = CloseButtonPart, Type = typeof(ButtonBase))]
    public class RadDesktopAlert : HeaderedContentControl
    {
        /// <summary>Identifies <see cref="Icon"/>.</summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(RadDesktopAlert));

        private const string CloseButtonPart = "CloseButton";

        static RadDesktopAlert()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDesktopAlert), new FrameworkPropertyMetadata(typeof(RadDesktopAlert)));
        }

        /// <summary>Shown beside the header and content.</summary>
        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>Whether the alert closes by itself after <see cref="ShowDuration"/>.</summary>
        public bool CanAutoClose { get; set; } = true;

        /// <summary>Whether the user can drag the alert.</summary>
        public bool CanMove { get; set; } = true;

        /// <summary>How long the alert stays, in milliseconds.</summary>
        public int ShowDuration { get; set; } = 5000;

        internal event Action CloseRequested;

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild(CloseButtonPart) is ButtonBase closeButton)
            {
                closeButton.Click += (sender, e) => CloseRequested?.Invoke();
            }
        }
    }

    /// <summary>Shows <see cref="RadDesktopAlert"/>s stacked in the bottom-right screen corner.</summary>
    public class RadDesktopAlertManager
    {
        private readonly Point _offset;
        private readonly List<Window> _openWindows = new List<Window>();

        /// <summary>A manager for the bottom-right corner.</summary>
        public RadDesktopAlertManager() : this(AlertScreenPosition.BottomRight, new Point())
        {
        }

        /// <summary>A manager for <paramref name="position"/> (bottom right), kept <paramref name="offset"/> away from the screen edges.</summary>
        public RadDesktopAlertManager(AlertScreenPosition position, Point offset)
        {
            _offset = offset;
        }

        /// <summary>Played when an alert appears.</summary>
        public RadAnimation ShowAnimation { get; set; }

        /// <summary>Played when an alert goes.</summary>
        public RadAnimation HideAnimation { get; set; }

        /// <summary>Shows <paramref name="alert"/> above the alerts already shown, with the animations if <paramref name="useAnimation"/>.</summary>
        public void ShowAlert(RadDesktopAlert alert, bool useAnimation)
        {
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight,
                Left = -10000,
                Top = -10000,
                Content = alert
            };

            alert.CloseRequested += () => Close(window, alert, useAnimation);

            if (alert.CanMove)
            {
                alert.MouseLeftButtonDown += (sender, e) => window.DragMove();
            }

            window.Show();
            window.UpdateLayout();
            Place(window);
            _openWindows.Add(window);

            if (useAnimation)
            {
                ShowAnimation?.Animate(alert, null);
            }

            if (!alert.CanAutoClose)
            {
                return;
            }

            var timer = new DispatcherTimer(DispatcherPriority.Normal, alert.Dispatcher) { Interval = TimeSpan.FromMilliseconds(alert.ShowDuration) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                Close(window, alert, useAnimation);
            };
            timer.Start();
        }

        private void Place(Window window)
        {
            var area = SystemParameters.WorkArea;
            var stacked = _openWindows.Sum(w => w.ActualHeight);

            window.Left = area.Right - window.ActualWidth - _offset.X;
            window.Top = area.Bottom - window.ActualHeight - _offset.Y - stacked;
        }

        private void Close(Window window, RadDesktopAlert alert, bool useAnimation)
        {
            if (!_openWindows.Remove(window))
            {
                return;
            }

            if (useAnimation && HideAnimation != null)
            {
                HideAnimation.Animate(alert, window.Close);
            }
            else
            {
                window.Close();
            }
        }
    }
}

namespace Telerik.Windows.Controls.Animation
{
    /// <summary>Whether an animation brings an element in or takes it out.</summary>
    public enum AnimationDirection
    {
        /// <summary>Brings the element in.</summary>
        In,
        /// <summary>Takes the element out.</summary>
        Out
    }

    /// <summary>The side a <see cref="SlideAnimation"/> slides from or to.</summary>
    public enum SlideMode
    {
        /// <summary>From or to the bottom (or right).</summary>
        Bottom
    }

    /// <summary>An animation played on an element.</summary>
    public abstract class RadAnimation
    {
        /// <summary>How much faster than normal (below 1: slower) the animation runs.</summary>
        public double SpeedRatio { get; set; } = 1;

        internal abstract void Animate(FrameworkElement target, Action completed);
    }

    /// <summary>Slides an element in or out by <see cref="PixelsToAnimate"/>.</summary>
    public class SlideAnimation : RadAnimation
    {
        private static readonly Duration BaseDuration = new Duration(TimeSpan.FromMilliseconds(400));

        /// <summary>In or out.</summary>
        public AnimationDirection Direction { get; set; }

        /// <summary>The side slid from or to: the bottom (or right).</summary>
        public SlideMode SlideMode { get; set; }

        /// <summary>Horizontal slides along X, vertical along Y.</summary>
        public Orientation Orientation { get; set; } = Orientation.Vertical;

        /// <summary>The distance slid.</summary>
        public double PixelsToAnimate { get; set; } = 100;

        internal override void Animate(FrameworkElement target, Action completed)
        {
            var distance = PixelsToAnimate;
            var shift = new TranslateTransform();
            target.RenderTransform = shift;

            var animation = Direction == AnimationDirection.In
                ? new DoubleAnimation(distance, 0, BaseDuration)
                : new DoubleAnimation(0, distance, BaseDuration);
            animation.SpeedRatio = SpeedRatio;

            if (completed != null)
            {
                animation.Completed += (sender, e) => completed();
            }

            shift.BeginAnimation(Orientation == Orientation.Horizontal ? TranslateTransform.XProperty : TranslateTransform.YProperty, animation);
        }
    }
}
