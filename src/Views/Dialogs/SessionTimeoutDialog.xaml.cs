/*
 * Counts down sixty seconds before a session expires and lets the user stay signed in. When the
 * window loads, it sets the countdown, shows it and starts a one-second dispatcher timer at
 * background priority. Each tick subtracts one second and refreshes the text and DataContext. The
 * result is true when the user stays signed in and false when the countdown runs out.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Common;
using Common.Controls;
using Common.Extensions;
using static Common.Shared.SharedEnums;
using Humanizer;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class SessionTimeoutDialog : BaseDialog
    {
        private bool? _dialogResult;
        private DispatcherTimer _expireTimer;
        
        private TimeSpan _expireTime;

        public bool? GetResult()
        {
            return _dialogResult;
        }

        private void InitTimers()
        {
            Log.Event("Initializing timers");
            
            _expireTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = 1.Seconds()
            };
            _expireTimer.Tick += ExpireTimer_OnTick;
            _expireTimer.Start();
        }

        public SessionTimeoutDialog()
        {
            InitializeComponent();
            
            Log.Event("Initialized");
        }

        private void SessionTimeoutDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Event("Loaded");
            
            // The text starts at 60 and the first tick shows 59. The sixtieth tick shows 0, and
            // the sixty-first closes the dialog.
            _expireTime = 60.Seconds();
            TxblSessionTimeoutMinute.Hide(false);
            TxblSessionTimeoutSecond.Hide(false);
            
            DataContext = _expireTime;
            TxblExpireTime.Text = _expireTime.TotalSeconds.ToString(CultureInfo.CurrentCulture);

            // The timer starts only after Loaded, so the countdown begins once the window is
            // shown.
            InitTimers();
        }
        
        private void BtnStaySignedIn_OnClick(object sender, RoutedEventArgs e)
        {
            _dialogResult = true;
            Close();
        }

        private void ExpireTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                // There is no return after Close, so this tick still subtracts, taking the time to
                // minus one second. The line below shows that as 0.
                if (_expireTime <= 0.Seconds())
                {
                    _expireTimer.Stop();
                    _dialogResult = false;
                    Close();
                }
                
                _expireTime = _expireTime.Subtract(1.Seconds());
                DataContext = _expireTime;

                // Anything under one second, negatives included, is shown as 0; other values are
                // floored to whole seconds.
                TxblExpireTime.Text = _expireTime.TotalSeconds < 1.0 ? 0.ToString() : Math.Floor(Math.Abs(_expireTime.TotalSeconds)).ToString(CultureInfo.CurrentCulture);
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, so a failing tick does not by itself
                // stop the timer.
                Log.Event($"Expire timer crashed", exception, LogLevel.Error);
            }
        }
    }
}
