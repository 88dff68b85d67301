using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Common.Shared;

namespace Common.Controls
{
    /// <summary>
    /// Base of the app's modal dialogs. Results are read from each dialog's own members, not from DialogResult.
    /// </summary>
    public class BaseDialog : BaseWindow
    {
        #region Fields

        private const int GWL_STYLE = -16;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;
        private const uint MF_ENABLED = 0x0;
        private const uint MF_GRAYED = 0x1;

        private bool _isDisableCloseButton;
        private bool _isHideMinimizeButton;

        #endregion

        #region Properties

        /// <summary>
        /// Greys out the title bar's close button; the close command (X, Alt+F4, system menu) is then ignored, so
        /// only the dialog's own buttons close it.
        /// </summary>
        public bool IsDisableCloseButton
        {
            get => _isDisableCloseButton;
            set
            {
                _isDisableCloseButton = value;
                UpdateTitleBarButtons();
            }
        }

        /// <summary>
        /// Removes the title bar's minimise button.
        /// </summary>
        public bool IsHideMinimizeButton
        {
            get => _isHideMinimizeButton;
            set
            {
                _isHideMinimizeButton = value;
                UpdateTitleBarButtons();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the dialog modally over the window on top (the main window when none) and returns when it closes.
        /// </summary>
        public bool? ShowModal()
        {
            var owner = SharedObjects.WindowLayers.LastOrDefault(w => w != this && w.IsVisible) ?? Application.Current?.MainWindow;
            if (owner != null && owner != this && owner.IsVisible)
            {
                Owner = owner;
            }

            return ShowDialog();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WndProc);
            UpdateTitleBarButtons();
        }

        private void UpdateTitleBarButtons()
        {
            var handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero)
            {
                return;
            }

            if (IsHideMinimizeButton)
            {
                SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_MINIMIZEBOX);
            }

            EnableMenuItem(GetSystemMenu(handle, false), SC_CLOSE, IsDisableCloseButton ? MF_GRAYED : MF_ENABLED);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND && (wParam.ToInt64() & 0xFFF0) == SC_CLOSE && IsDisableCloseButton)
            {
                handled = true;
            }

            return IntPtr.Zero;
        }

        #endregion

        #region Native

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        #endregion
    }
}
