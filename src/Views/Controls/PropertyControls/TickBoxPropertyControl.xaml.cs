/*
 * Shows a tick-box property's single text value, either in an editable text box or, when the value
 * is a valid URL, as a link that opens through the shell. The constructor reads the student's
 * stored value or the property default as a YAML scalar and turns a boolean into its ToYesNo form.
 * It passes that text to SetValueData, which stores the YAML and picks the text or URL view.
 * Editing starts from the edit control or ClearValues, both of which set IsEditing and register
 * this control as the dialog's active property control. ConfirmValue, reached by Enter, Tab or
 * focus loss while editing, makes the box read-only and serializes its text back to YAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;

using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using static Common.Shared.SharedEnums;

using Humanizer;

using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for TickBoxPropertyControl.xaml
    /// </summary>
    public partial class TickBoxPropertyControl
    {
        /// <summary>
        /// Public field that is true while the text box is editable. It decides whether mouse leave
        /// hides the highlight and whether focus loss confirms.
        /// </summary>
        public bool            IsEditing;

        public TickBoxPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();
            Initialize(propertyComponent);

            SpnActions.Visibility      = false.ToVisibility();
            ColumnSize = 1;
            GrdContainer.Background    = currentPropertyIndex % 2 == 0
                                             ? SharedConstants.COLOR_SEPARATOR_BACKGROUND
                                             : SharedConstants.COLOR_WHITE;
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;

            string yamlValue = (StudentProperty?.ValueData != null && !StudentProperty.ValueData.IsNullOrWhiteSpace()) ? StudentProperty.ValueData : (propertyComponent.Property?.DefaultValue ?? string.Empty);

            // bool.TryParse ignores case, so a stored True or false is shown in its ToYesNo form.
            var valueData = new DeserializerBuilder().Build().Deserialize<string>(yamlValue);
            if (bool.TryParse(valueData, out var result))
            {
                // Only the displayed text changes; yamlValue is passed on unchanged, so the stored
                // value keeps the original YAML.
                valueData = result.ToYesNo();
            }

            SetValueData(valueData, yamlValue);
        }

        /// <summary>
        /// The YAML is stored first in every case. A URL value hides the text box, shows
        /// ToUrlFileName of the URL and keeps the full URL in Tag for the click handler.
        /// </summary>
        private void SetValueData (string valueData, string yamlValue)
        {
            if (StudentProperty != null)
            {
                StudentProperty.Value = yamlValue;
            }

            if (valueData.IsValidUrl())
            {
                TxbxValue.Hide();
                TxbxUrl.Tag  = valueData;
                TxbxUrl.Text = valueData.ToUrlFileName();
                TxbxUrl.Show();
                // The edit control is hidden for URL values, so a link cannot be switched into
                // text editing from it.
                CtcEditValues.Hide();
            }
            else
            {
                TxbxValue.Show();
                TxbxValue.Text = valueData;
                TxbxUrl.Hide();
            }
        }

        /// <summary>
        /// Ends an edit. After a 100 ms wait it makes the box read-only, removes keyboard focus,
        /// hides the highlight and saves the text.
        /// </summary>
        public async void ConfirmValue()
        {
            IsEditing = false;
            CtcEditValues.Show();
            CtcClearValues.Hide();
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = null;
            await ThreadHelpers.Sleep(100.Milliseconds());
            TxbxValue.IsReadOnly = true;
            // The right padding leaves room for the action panel: its ActualWidth plus 4, so a
            // 60-wide panel gives 64. The same value is applied again on load, focus, edit and
            // clear because ActualWidth is known only after layout.
            TxbxValue.Padding    = new Thickness(8.00d, 8.00d, SpnActions.ActualWidth + 4.00d, 8.00d);
            FocusManager.SetFocusedElement(this, this);
            Keyboard.ClearFocus();
            BdrHighlight.Hide(true);
            BdrHighlight.BorderBrush = SharedConstants.COLOR_BLOCK_BORDER;

            // The box text is saved as shown. A value first displayed in ToYesNo form is therefore
            // saved in that form, not as true or false.
            string yamlValue = new SerializerBuilder().Build().Serialize(TxbxValue.Text);

            SetValueData(TxbxValue.Text, yamlValue);
        }

        /// <summary>
        /// Starts an edit with an empty value. After 100 ms it clears the text and stored value,
        /// then focuses the box with the caret at the end.
        /// </summary>
        public async void ClearValues()
        {
            IsEditing = true;
            await ThreadHelpers.Sleep(100.Milliseconds());
            CtcClearValues.Show();
            CtcEditValues.Hide();
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;
            SetValueData(string.Empty, string.Empty);
            TxbxValue.Focus();
            TxbxValue.IsReadOnly = false;
            TxbxValue.CaretIndex = TxbxValue.Text.Length;
            TxbxValue.Padding    = new Thickness(8.00d, 8.00d, SpnActions.ActualWidth + 4.00d, 8.00d);
        }

        private void TickBoxPropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            BdrHighlight.Show();
            BdrHighlight.BorderBrush = !IsEditing ? SharedConstants.COLOR_BLOCK_BORDER : SharedConstants.COLOR_ACCENT;
        }

        private void TickBoxPropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (IsEditing)
            {
                return;
            }
            
            BdrHighlight.Hide(true);
        }

        private void TickBoxPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(8.00d, 8.00d, SpnActions.ActualWidth + 4.00d, 8.00d);
        }

        private void TickBoxPropertyControl_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(8.00d, 8.00d, SpnActions.ActualWidth + 4.00d, 8.00d);
        }

        /// <summary>
        /// Focus loss confirms only while editing; otherwise it does nothing.
        /// </summary>
        private void TickBoxPropertyControl_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.IsEditing)
            {
                return;
            }

            this.ConfirmValue();
        }

        private async void CtcEditValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl EditValues is OnPreviewMouseLeftButtonDown.");

            await ThreadHelpers.Sleep(100.Milliseconds());
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;
            IsEditing                                              = true;
            CtcEditValues.Hide();
            CtcClearValues.Show();
            BdrHighlight.BorderBrush = SharedConstants.COLOR_ACCENT;
            BdrHighlight.Show();
            // The box is made editable only when the text view is visible, that is, when the value
            // is not shown as a URL. IsUpdated is set as the edit begins, even if the text is then
            // left unchanged.
            if (TxbxValue.IsVisible)
            {
                await ThreadHelpers.Sleep(100.Milliseconds());
                TxbxValue.IsReadOnly = false;
                TxbxValue.Focus();
                TxbxValue.CaretIndex = TxbxValue.Text.Length;
                TxbxValue.Padding    = new Thickness(8.00d, 8.00d, SpnActions.ActualWidth + 4.00d, 8.00d);
                if (StudentProperty != null)
                {
                    StudentProperty.IsUpdated = true;
                }
            }
        }

        private void CtcClearValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl ClearValues is OnPreviewMouseLeftButtonDown.");

            ClearValues();
        }

        private void TxbxValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Only Shift alone inserts a line break: the caret moves past the inserted
                // characters, for example from 3 to 5 with a two-character NewLine. Any other
                // modifier mix confirms instead.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    int caretIndex = TxbxValue.CaretIndex;
                    TxbxValue.Text          = TxbxValue.Text.Insert(caretIndex, Environment.NewLine);
                    TxbxValue.CaretIndex    = caretIndex + Environment.NewLine.Length;
                }
                else
                {
                    this.ConfirmValue();
                }

                // Handling the key keeps the TextBox from also processing Return.
                e.Handled = true;
            }
            else if (e.Key == Key.Tab)
            {
                // Tab confirms the value, and marking it handled stops the key from moving focus.
                this.ConfirmValue();
                e.Handled = true;
            }
        }

        private void TxbxUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock Value is OnPreviewMouseLeftButtonDown.");

            try
            {
                // Only a TextBox sender whose Tag holds a non-blank string is opened.
                if (!(sender is TextBox txbx) || txbx.Tag == null || txbx.Tag.ToString().IsNullOrWhiteSpace())
                {
                    return;
                }

                // UseShellExecute lets the shell open the URL with its default handler; any
                // exception is logged below.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(txbx.Tag.ToString()) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open url", ex);
            }
        }
    }
}
