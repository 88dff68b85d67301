/*
 * Shows one currency-valued property as a numeric text box with a symbol, and switches between a
 * read-only display and an editing mode. The constructor loads the stored value, or the property
 * default, and writes it through SetValueData. The edit or clear buttons enter editing, and Tab,
 * Return or losing focus leave it through ConfirmValue, which normalises the text and stores its
 * YAML form. IsEditing is the shared flag that the hover, focus and confirm paths read, and the
 * dialog's ActivePropertyControl points at this control while it is being edited. One regex drives
 * keystroke filtering, paste cleanup and match extraction.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AdmissionsPlus.Controls;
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
    /// Interaction logic for CurrencyPropertyControl.xaml
    /// </summary>
    public partial class CurrencyPropertyControl
    {
        #region PRIVATE DECLARATIONS

        /// <summary>
        /// Accepts an optional minus, digits and at most one decimal point followed by any digits;
        /// it also matches an empty string, a lone "-" or a lone ".", so partial input stays valid
        /// while typing.
        /// </summary>
        private readonly Regex _numericRegex = new Regex(@"^-?\d*(\.\d*)?$");

        #endregion PRIVATE DECLARATIONS

        #region PUBLIC DECLARATIONS
        
        /// <summary>
        /// True between entering edit mode and ConfirmValue; the hover handlers read it to choose
        /// the highlight, and the focus-loss handler reads it to decide whether to confirm.
        /// </summary>
        public bool IsEditing;

        #endregion PUBLIC DECLARATIONS

        #region CONSTRUCTOR
        
        public CurrencyPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();

            Initialize(propertyComponent);
            
            SpnActions.Visibility = false.ToVisibility();
            
            ColumnSize = 1;

            // Alternates row shading by position: even indexes such as 0 and 2 get the separator
            // background, odd ones white.
            GrdContainer.Background = currentPropertyIndex % 2 == 0 ? 
                SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE;
            
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            
            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? 
                propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;
            
            // Uses the student's stored value when it is non-blank, otherwise the property's
            // default, otherwise an empty string.
            var studentPropertyValue = StudentProperty?.ValueData is not null && StudentProperty.ValueData.IsNotNullOrWhiteSpace() ? 
                StudentProperty.ValueData : propertyComponent.Property?.DefaultValue ?? String.Empty;

            // Normalises a dangling decimal point before parsing, e.g. "5." becomes "5.0"; this
            // same reformatted text is what StudentProperty.Value receives below.
            var yamlValue = ReformatData(studentPropertyValue);

            var data = new DeserializerBuilder()
                .Build()
                .Deserialize<string>(yamlValue);
            
            SetValueData(data, yamlValue);
            
            // The currency symbol is shown only when there is a value to prefix.
            TxblSymbol.Visibility = TxbxValue.Text.IsNotNullOrWhiteSpace().ToVisibility();
        }
        
        #endregion CONSTRUCTOR
        
        #region PRIVATE FUNCTIONS
        
        /// <summary>
        /// Keeps the stored value and the visible text in step; the stored side is skipped when no
        /// student property is bound.
        /// </summary>
        private void SetValueData(string valueData, string yamlValue)
        {
            if (StudentProperty is not null)
            {
                StudentProperty.Value = yamlValue;
            }
            
            TxbxValue.Text = valueData;
        }

        public async void ConfirmValue()
        {
            // Cleared first so that the LostFocus raised by Keyboard.ClearFocus below finds
            // IsEditing false and does not call ConfirmValue again.
            IsEditing = false;
            
            CtcEditValues.Show();
            CtcClearValues.Hide();

            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = null;

            // The button swap and the ActivePropertyControl reset above take effect at once;
            // everything below runs after this pause.
            await ThreadHelpers.Sleep(100.Milliseconds());

            TxblSymbol.Visibility = TxbxValue.Text.IsNotNullOrWhiteSpace().ToVisibility();
            
            TxbxValue.IsReadOnly = true;
            // Left padding reserves room for the symbol only when text is present; right padding
            // keeps text clear of the action panel.
            TxbxValue.Padding = new Thickness(TxbxValue.Text.IsNotNullOrWhiteSpace() ? Helpers.Constants.PROPERTY_SYMBOL_MARGIN : 8d, 
                8d, SpnActions.ActualWidth + 4d, 8d);
            
            // Moving logical focus to the control itself and then clearing keyboard focus takes
            // the caret out of the text box.
            FocusManager.SetFocusedElement(this, this);
            Keyboard.ClearFocus();
            
            BdrHighlight.Hide(true);
            BdrHighlight.BorderBrush = SharedConstants.COLOR_BLOCK_BORDER;

            // Trimming before reformatting turns " .5 " into "0.5"; the text box shows that plain
            // value, while the student property receives its YAML serialisation.
            var reformattedValue = ReformatData(TxbxValue.Text.Trim());
            var serializer = new SerializerBuilder().Build();
            var yaml = serializer.Serialize(reformattedValue);

            SetValueData(reformattedValue, yaml);
        }

        /// <summary>
        /// Enters editing with an empty value, unlike the edit button, which keeps the current
        /// text; both the stored value and the text box are blanked.
        /// </summary>
        public async void ClearValues()
        {
            IsEditing = true;
            
            await ThreadHelpers.Sleep(100.Milliseconds());
            
            CtcClearValues.Show();
            CtcEditValues.Hide();
            
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;

            SetValueData(String.Empty, String.Empty);
            
            TxblSymbol.Hide();
            
            TxbxValue.IsReadOnly = false;
            TxbxValue.Focus();
            TxbxValue.CaretIndex = TxbxValue.Text.Length;
            
            // While editing, the left padding follows the symbol's measured width rather than the
            // fixed display margin.
            TxbxValue.Padding = new Thickness(TxblSymbol.ActualWidth + 8d, 8d, 
                SpnActions.ActualWidth + 4d, 8d);
        }
        
        /// <summary>
        /// Pads a leading or trailing decimal point with a zero; a lone "." becomes ".0" after the
        /// first check and "0.0" after the second, and any other text, including empty, comes back
        /// unchanged.
        /// </summary>
        private string ReformatData(string value)
        {
            if (value.EndsWith("."))
            {
                value += 0;
            }

            if (value.StartsWith("."))
            {
                value = 0 + value;
            }

            return value;
        }
        
        /// <summary>
        /// Because the pattern is anchored at both ends, it matches either the whole text or
        /// nothing, so text that fails is replaced by an empty string rather than trimmed.
        /// </summary>
        private string RemoveInvalidCharacters(string text)
        {
            var match = _numericRegex.Match(text);
            
            if (!match.Success) 
            {
                return string.Empty;
            }
            
            return match.Value;
        }

        #endregion PRIVATE FUNCTIONS
        
        #region EVENT HANDLING

        private void CurrencyPropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            BdrHighlight.Show();
            
            // The accent border marks the control being edited; otherwise the plain block border
            // is used.
            BdrHighlight.BorderBrush = !IsEditing ? SharedConstants.COLOR_BLOCK_BORDER : SharedConstants.COLOR_ACCENT;
        }

        private void CurrencyPropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // While editing, the highlight stays visible after the pointer leaves.
            if (!IsEditing)
            {
                BdrHighlight.Hide(true);
            }
        }

        private void CurrencyPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Recomputed once layout has run, since the action panel's ActualWidth is only known
            // after layout.
            TxbxValue.Padding = new Thickness(TxbxValue.Text.IsNotNullOrWhiteSpace() ? Helpers.Constants.PROPERTY_SYMBOL_MARGIN : 8d, 8d, 
                SpnActions.ActualWidth + 4d, 8d);
        }

        private void CurrencyPropertyControl_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(TxbxValue.Text.IsNotNullOrWhiteSpace() ? Helpers.Constants.PROPERTY_SYMBOL_MARGIN : 8d, 8d, 
                SpnActions.ActualWidth + 4d, 8d);
        }

        private void CurrencyPropertyControl_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Focus loss only commits a value that is being edited, which also stops
            // ConfirmValue's own ClearFocus from calling it a second time.
            if (!IsEditing)
            {
                return;
            }
            
            ConfirmValue();
        }
        
        private void TxbxValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Tests the text as it would read after inserting the typed characters at the caret;
            // e.g. typing a second "." at the end of "1.2" gives "1.2." and is rejected.
            var text = TxbxValue.Text.Insert(TxbxValue.CaretIndex, e.Text);
            
            e.Handled = !_numericRegex.IsMatch(text);
        }

        private void TxbxValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Editing and caret-movement keys are passed through unchanged.
            if (e.Key is Key.Back or Key.Delete or Key.Left or Key.Right)
            {
                e.Handled = false;
                return;
            }
            
            // Tab and Return commit the value and are marked handled so the key goes no further.
            if (e.Key is Key.Tab or Key.Return)
            {
                ConfirmValue();

                e.Handled = true;
            }
        }
        
        private void TxbxValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Catches text that got past PreviewTextInput, such as pasted content.
            if (!_numericRegex.IsMatch(TxbxValue.Text))
            {
                // Unhooked around the assignment so that setting Text here does not re-enter this
                // handler.
                TxbxValue.TextChanged -= TxbxValue_TextChanged;
                TxbxValue.Text = RemoveInvalidCharacters(TxbxValue.Text);
                TxbxValue.CaretIndex = TxbxValue.Text.Length;
                TxbxValue.TextChanged += TxbxValue_TextChanged;
            }
        }
        
        /// <summary>
        /// Enters editing while keeping the existing text, and finally marks the student property
        /// as updated.
        /// </summary>
        private async void CtcEditValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl EditValues is OnPreviewMouseLeftButtonDown.");

            await ThreadHelpers.Sleep(100.Milliseconds());

            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;
            
            IsEditing = true;

            CtcEditValues.Hide();
            CtcClearValues.Show();

            TxblSymbol.Hide();
            
            BdrHighlight.BorderBrush = SharedConstants.COLOR_ACCENT;
            BdrHighlight.Show();

            await ThreadHelpers.Sleep(100.Milliseconds());
            
            // The text box becomes editable and focused only after the second pause, with the
            // caret placed after the existing text.
            TxbxValue.IsReadOnly = false;
            TxbxValue.Focus();
            TxbxValue.CaretIndex = TxbxValue.Text.Length;

            TxbxValue.Padding = new Thickness(TxblSymbol.ActualWidth + 8d, 8d, SpnActions.ActualWidth + 4d, 8d);

            if (StudentProperty is not null)
            {
                StudentProperty.IsUpdated = true;
            }
        }
        
        private void CtcClearValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl ClearValues is OnPreviewMouseLeftButtonDown.");
            
            ClearValues();
        }
        
        #endregion EVENT HANDLING
    }
}
