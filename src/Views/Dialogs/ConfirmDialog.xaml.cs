/*
 * Shows a message with a Confirm button and an optional Cancel button and reports which one closed
 * it. GetResult returns true after Confirm, false after Cancel, and null if the window was closed
 * another way. The window size is chosen when the dialog initialises, larger when enlargement was
 * requested.
 */
using System;
using System.Windows;
using Humanizer;
using Common.Controls;
using Common.Extensions;
using Common;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    ///     Interaction logic for ConfirmDialog.xaml
    /// </summary>
    public partial class ConfirmDialog : BaseDialog
    {
        #region Private Members

        private const string CONFIRM_CONTENT = "Confirm";
        private bool? _dialogResult;
        private readonly bool _isEnlarge;

        #endregion Private Members

        #region Methods

        public bool? GetResult()
        {
            return _dialogResult;
        }

        #endregion Methods

        #region Constructors

        public ConfirmDialog(string message, string header = CONFIRM_CONTENT, string confirmContent = CONFIRM_CONTENT, string cancelContent = "" , bool isEnlarge = false, bool isDisableCloseButton = false, bool isHideMinimizeButton = false)
    {
        // Set before InitializeComponent so the value is already known when the Initialized
        // handler sizes the window during component loading.
        _isEnlarge = isEnlarge;
        InitializeComponent();
        Log.Event($"{nameof(Initialized)}");
        // Lower-casing first lets Titleize re-capitalise each word, e.g. "DELETE RECORD" becomes
        // "Delete Record".
        Title = header.ToLower().Titleize();
        TxblMessage.Text = message;
        BtnConfirm.Content = confirmContent.ToUpperTrim();
        BtnCancel.Content = cancelContent.ToUpperTrim();
        // Cancel is shown only for non-blank cancelContent; with the default empty string the
        // dialog offers Confirm alone.
        BtnCancel.Visibility = cancelContent.IsNotNullOrWhiteSpace().ToVisibility();
        IsDisableCloseButton = isDisableCloseButton;
        IsHideMinimizeButton = isHideMinimizeButton;
    }

        #endregion Constructors

        #region Events

        private void ConfirmDialog_OnInitialized(object sender, EventArgs e)
        {
            // Enlarged dialogs get 800 by 480 for longer messages; all others use 640 by 400.
            if (_isEnlarge)
            {
                Width = 800;
                Height = 480;
                return;
            }

            Width = 640;
            Height = 400;
        }

        #endregion Events

        #region Button Click

        private void BtnConfirm_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Confirm is OnClick");
            _dialogResult = true;
            Close();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Cancel is OnClick");
            _dialogResult = false;
            Close();
        }

        #endregion Button Click
    }
}
