/*
 * Edits a numeric property in a text box, shows a symbol beside non-blank values, and stores the
 * value in StudentProperty.Value as YAML. The preview handlers and TextChanged keep the text
 * matching _numericRegex while typing. The edit and clear buttons set IsEditing, make the box
 * writable and register the control with the dialog. ConfirmValue ends editing on focus loss, Tab
 * or Return: it normalises the text with ReformatData, serializes it and saves it through
 * SetValueData.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AdmissionsPlus.Models.App;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Humanizer;
using YamlDotNet.Serialization;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for PercentPropertyControl.xaml
    /// </summary>
    public partial class PercentPropertyControl
    {
        /// <summary>
        /// Matches the whole text as an optional minus sign, digits and an optional dot with more
        /// digits. "", "-", "12.", ".5" and "-3.25" match; "1.2.3" and "12a" do not.
        /// </summary>
        private readonly Regex _numericRegex = new Regex(@"^-?\d*(\.\d*)?$");
        /// <summary>
        /// True while the box is editable. Focus loss confirms only in this state, and mouse leave
        /// keeps the highlight.
        /// </summary>
        public bool IsEditing;

        public PercentPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();
            Initialize(propertyComponent);

            SpnActions.Visibility = false.ToVisibility();

            ColumnSize = 1;

            GrdContainer.Background = currentPropertyIndex % 2 == 0
                                          ? SharedConstants.COLOR_SEPARATOR_BACKGROUND
                                          : SharedConstants.COLOR_WHITE;

            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);

            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace()
                                 ? propertyComponent.SectionProperty.CustomName
                                 : propertyComponent.SectionProperty.Name;
            
            var defaultValue = StudentProperty?.ValueData != null && !StudentProperty.ValueData.IsNullOrWhiteSpace()
                                   ? StudentProperty.ValueData
                                   : propertyComponent.Property?.DefaultValue ?? string.Empty;

            // Leading or trailing dots are fixed before deserializing, so the stored text and the
            // box hold the same form.
            var yamlValue = ReformatData(defaultValue);

            var deserializer = new DeserializerBuilder().Build();
            var data = deserializer.Deserialize<string>(yamlValue);

            SetValueData(data, yamlValue);

            // The symbol is shown only when the box has text.
            TxblSymbol.Visibility = TxbxValue.Text.IsNotNullOrWhiteSpace().ToVisibility();
        }

        /// <summary>
        /// Stores the YAML form on the property, if there is one, and shows the plain form in the
        /// box.
        /// </summary>
        private void SetValueData(string valueData, string yamlValue)
        {
            if (StudentProperty != null)
            {
                StudentProperty.Value = yamlValue;
            }

            TxbxValue.Text = valueData;
        }

        public async void ConfirmValue()
        {
            // Cleared first, so any LostFocus raised when focus is cleared below returns early
            // instead of calling this method again.
            IsEditing = false;

            CtcEditValues.Show();
            CtcClearValues.Hide(false);

            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = null;

            await 100.Milliseconds().Sleep();

            TxblSymbol.Visibility = TxbxValue.Text.IsNotNullOrWhiteSpace().ToVisibility();

            TxbxValue.IsReadOnly = true;
            TxbxValue.Padding = new Thickness(TxbxValue.Text.IsNotNullOrWhiteSpace() ? Helpers.Constants.PROPERTY_SYMBOL_MARGIN : 8, 8, SpnActions.ActualWidth + 4, 8);
            
            // Focus moves from the text box to the control itself and then leaves the keyboard,
            // which ends editing in the box.
            FocusManager.SetFocusedElement(this, this);
            Keyboard.ClearFocus();

            BdrHighlight.Hide(true);
            BdrHighlight.BorderBrush = SharedConstants.COLOR_BLOCK_BORDER;

            // For example, a typed ".5" is saved as "0.5" and "12." is saved as "12.0".
            var formattedValue = ReformatData(TxbxValue.Text.Trim());
            var serializer = new SerializerBuilder().Build();
            var yamlValue = serializer.Serialize(formattedValue);

            SetValueData(formattedValue, yamlValue);
        }

        public async void ClearValues()
        {
            // Set before the wait, so the focus-loss and mouse-leave handlers treat the control as
            // being edited during it.
            IsEditing = true;

            await 100.Milliseconds().Sleep();

            CtcClearValues.Show();
            CtcEditValues.Hide(false);
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;

            SetValueData(string.Empty, string.Empty);

            TxblSymbol.Hide(false);
            TxbxValue.IsReadOnly = false;
            TxbxValue.Focus();

            TxbxValue.CaretIndex = TxbxValue.Text.Length;
            // While editing, the symbol is hidden, and the left padding uses the symbol's width
            // plus 8.
            TxbxValue.Padding = new Thickness(TxblSymbol.ActualWidth + 8, 8, SpnActions.ActualWidth + 4, 8);
        }

        /// <summary>
        /// Adds a 0 after a trailing dot and before a leading dot. For example, "." becomes ".0"
        /// and then "0.0". "-.5" is left unchanged because it starts with the minus sign.
        /// </summary>
        private string ReformatData(string value)
        {
            if (value.EndsWith("."))
            {
                value += 0.ToString();
            }

            if (value.StartsWith("."))
            {
                value = 0.ToString() + value;
            }

            return value;
        }

        #region Event Functions

        private void PercentPropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            BdrHighlight.Show();
            BdrHighlight.BorderBrush = !IsEditing ? SharedConstants.COLOR_BLOCK_BORDER : SharedConstants.COLOR_ACCENT;
        }

        private void PercentPropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (IsEditing)
            {
                return;
            }

            BdrHighlight.Hide(true);
        }

        private void PercentPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The left padding reserves PROPERTY_SYMBOL_MARGIN for the symbol when text is
            // present, and 8 otherwise.
            TxbxValue.Padding = new Thickness(TxbxValue.Text.IsNotNullOrWhiteSpace() ? Helpers.Constants.PROPERTY_SYMBOL_MARGIN : 8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void PercentPropertyControl_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(TxbxValue.Text.IsNotNullOrWhiteSpace() ? Helpers.Constants.PROPERTY_SYMBOL_MARGIN : 8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void PercentPropertyControl_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEditing)
            {
                return;
            }
            ConfirmValue();
        }

        /// <summary>
        /// Checks the text as it would be after the keystroke. For example, with "1.5" and the
        /// caret at the end, typing "." gives "1.5.", which is rejected.
        /// </summary>
        private void TxbxValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var candidateText = TxbxValue.Text.Insert(TxbxValue.CaretIndex, e.Text);
            e.Handled = !_numericRegex.IsMatch(candidateText);
        }

        private void TxbxValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Editing and caret-movement keys always pass through, so an invalid value can still
            // be trimmed back.
            if (e.Key == Key.Back ||
                e.Key == Key.Delete ||
                e.Key == Key.Left ||
                e.Key == Key.Right)
            {
                e.Handled = false;
                return;
            }

            // Space raises no text-input event, so it is consumed here; it is never valid.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            // Tab and Return both confirm the value; marking them handled keeps Tab from also
            // moving focus.
            if (e.Key == Key.Tab ||
                e.Key == Key.Return)
            {
                ConfirmValue();
                e.Handled = true;
            }
        }

        private string RemoveInvalidCharacters(string text)
        {
            // The pattern is anchored at both ends, so a match is always the whole text. Any
            // invalid text, such as pasted "12a", is cleared entirely rather than trimmed.
            var result = _numericRegex.Match(text);
            return result.Success ? result.Value : string.Empty;
        }

        private void TxbxValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_numericRegex.IsMatch(TxbxValue.Text))
            {
                return;
            }

            // Unsubscribing while the text is replaced stops this handler from running again on
            // its own assignment.
            TxbxValue.TextChanged -= TxbxValue_TextChanged;

            TxbxValue.Text = RemoveInvalidCharacters(TxbxValue.Text);
            TxbxValue.CaretIndex = TxbxValue.Text.Length;

            TxbxValue.TextChanged += TxbxValue_TextChanged;
        }

        private async void CtcEditValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl EditValues is OnPreviewMouseLeftButtonDown.");

            // The first 100 ms wait comes before editing starts, and a second wait comes before
            // the box becomes writable and focused.
            await 100.Milliseconds().Sleep();

            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;

            IsEditing = true;

            CtcEditValues.Hide(false);
            CtcClearValues.Show();

            TxblSymbol.Hide(false);

            BdrHighlight.BorderBrush = SharedConstants.COLOR_ACCENT;
            BdrHighlight.Show();

            await 100.Milliseconds().Sleep();

            TxbxValue.IsReadOnly = false;
            TxbxValue.Focus();
            TxbxValue.CaretIndex = TxbxValue.Text.Length;
            TxbxValue.Padding = new Thickness(TxblSymbol.ActualWidth + 8, 8, SpnActions.ActualWidth + 4, 8);

            if (StudentProperty != null)
            {
                // The property is marked as updated as soon as editing begins, even if the value
                // is left unchanged.
                StudentProperty.IsUpdated = true;
            }
        }

        private void CtcClearValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl ClearValues is OnPreviewMouseLeftButtonDown.");
            ClearValues();
        }
        #endregion
    }
}
