/*
 * Shows desktop toast alerts through one shared Telerik RadDesktopAlertManager. Initialize swaps
 * the default manager for one pinned bottom-right with slide-in and slide-out animations.
 * ShowNotification calls Initialize on first use. If setup throws, the default manager stays and
 * setup is retried on each later call.
 */
using Common;
using Common.Shared;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Animation;

namespace AdmissionsPlus.Helpers
{
    public static class NotificationHelpers
    {
        private static bool _isInitialized;
        /// <summary>
        /// Starts as a default-constructed manager so ShowNotification still has a manager to call
        /// when Initialize fails.
        /// </summary>
        private static RadDesktopAlertManager _notificationCenter = new RadDesktopAlertManager();

        public static void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            try
            {
                // Built in a local and assigned, together with the flag, only once construction
                // succeeds.
                var tempNotification = new RadDesktopAlertManager(AlertScreenPosition.BottomRight, new Point(0, 64))
                {
                    ShowAnimation = new SlideAnimation { Direction = AnimationDirection.In, SlideMode = SlideMode.Bottom, Orientation = System.Windows.Controls.Orientation.Horizontal, PixelsToAnimate = 480, SpeedRatio = 0.36 },
                    HideAnimation = new SlideAnimation { Direction = AnimationDirection.Out, SlideMode = SlideMode.Bottom, Orientation = System.Windows.Controls.Orientation.Horizontal, PixelsToAnimate = 480, SpeedRatio = 0.36 }
                };
                _notificationCenter = tempNotification;
                _isInitialized = true;
            }
            catch (System.Exception ex)
            {
                Log.Event($"Cannot init Notification Helpers", ex);
            }
        }

        public static void ShowNotification(string header, string content, SharedEnums.NotificationType type = SharedEnums.NotificationType.None, int duration = 3000)
        {
            if (!_isInitialized)
            {
                Initialize();
            }

            try
            {
                Log.Event($"Show notification with type: '{type}' and message: '{content}'");
                // The scale divides out both the system and app scale factors, e.g. 1/1.25/1.2 ≈
                // 0.667.
                var dialogContent = new RadDesktopAlert
                {
                    LayoutTransform = new System.Windows.Media.ScaleTransform
                    {
                        CenterX = 0,
                        CenterY = 0,
                        ScaleX = 1 / SharedObjects.SystemScale / SharedObjects.AppScale,
                        ScaleY = 1 / SharedObjects.SystemScale / SharedObjects.AppScale
                    },
                    Header = header,
                    Content = content,
                    CanAutoClose = true,
                    CanMove = false,
                    Icon = type,
                    ShowDuration = duration
                };
                // Errors while building or showing the alert are logged and swallowed, so callers
                // get no exception from this method.
                _notificationCenter.ShowAlert(dialogContent, true);
            }
            catch (System.Exception ex)
            {
                Log.Event($"Cannot show notification", ex);
            }
        }
    }
}
