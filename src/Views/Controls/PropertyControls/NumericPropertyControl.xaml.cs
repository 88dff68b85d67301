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

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    public partial class NumericPropertyControl
    {
        #region Public members
        
        /// <summary>
        /// True between pressing edit or clear and the next confirm; the mouse and focus handlers
        /// read it to keep the accent border and to decide on confirming.
        /// </summary>
        public bool IsEditing;

        #endregion

        #region Private members

        // https://regex101.com/r/UKdPur/1
        private readonly Regex _numericRegex = new Regex(@"^-?\d*(\.\d*)?$");

        #endregion

        #region Public methods

        /// <summary>
        /// The YAML text is stored on the student property first, then the plain value is shown in
        /// the text box.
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
            IsEditing = false;

            CtcEditValues.Show();
            CtcClearValues.Hide();

            // This line of code fixes error when user adds custom popup in TabControl
            // Error: System.InvalidOperationException: Popup can only be used from the thread it was created on.
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = null;

            await ThreadHelpers.Sleep(100.Milliseconds());

            TxbxValue.IsReadOnly = true;
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);

            // Moving logical focus to this control and then clearing keyboard focus ends typing in
            // the text box.
            FocusManager.SetFocusedElement(this, this);
            Keyboard.ClearFocus();

            BdrHighlight.Hide();
            BdrHighlight.BorderBrush = SharedConstants.COLOR_BLOCK_BORDER;

            // Reformatting runs only on confirm, so part-typed values like "3." stay as typed
            // while editing.
            string valueData = ReformatData(TxbxValue.Text.Trim());
            string yamlValue = new YamlDotNet.Serialization.SerializerBuilder()
                                           .Build()
                                           .Serialize(valueData);

            SetValueData(valueData, yamlValue);
        }

        public async void ClearValues()
        {
            IsEditing = true;

            await ThreadHelpers.Sleep(100.Milliseconds());

            CtcClearValues.Show();
            CtcEditValues.Hide();

            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;
            // Clearing writes an empty string as the stored value instead of a YAML-serialized
            // empty string.
            SetValueData(string.Empty, string.Empty);

            TxbxValue.IsReadOnly = false;
            TxbxValue.CaretIndex = TxbxValue.Text.Length;
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        /// <summary>
        /// Completes bare dots for storage: "3." becomes "3.0" and ".5" becomes "0.5". A lone "."
        /// becomes "0.0", and "-.5" is left as it is.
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

        #endregion

        #region Private methods

        /// <summary>
        /// Because the pattern is anchored at both ends, any invalid character gives a failed match
        /// and an empty result; no partial value is kept.
        /// </summary>
        private string RemoveInvalidCharacters(string text)
        {
            Match match = _numericRegex.Match(text);

            // Some invalid character were found.
            if (!match.Success)
            {
                return string.Empty;
            }

            return match.Value;
        }

        #endregion

        #region Constructor

        public NumericPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();
            Initialize(propertyComponent);

            SpnActions.Visibility = false.ToVisibility();

            ColumnSize = 1;
            GrdContainer.Background = currentPropertyIndex % 2 == 0 ? SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE;
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;

            string yamlValue = (StudentProperty?.ValueData != null && !StudentProperty.ValueData.IsNullOrWhiteSpace()) ? (StudentProperty.ValueData) : (propertyComponent.Property?.DefaultValue ?? string.Empty);
            string valueData = new YamlDotNet.Serialization.DeserializerBuilder().Build().Deserialize<string>(yamlValue);

            // The raw stored text is written back unchanged here, so loading does not re-serialize
            // it.
            SetValueData(valueData, yamlValue);
        }

        #endregion

        #region Events

        /// <summary>
        ///     Mouse Enter action event of UserControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">MouseEventArgs object</param>
        private void NumericPropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            BdrHighlight.Show();
            BdrHighlight.BorderBrush = !IsEditing ? SharedConstants.COLOR_BLOCK_BORDER : SharedConstants.COLOR_ACCENT;
        }

        /// <summary>
        ///     Mouse Leave action event of UserControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">MouseEventArgs object</param>
        private void NumericPropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsEditing)
            {
                BdrHighlight.Hide();
            }
        }

        /// <summary>
        ///     Loaded event of UserControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">RoutedEventArgs object</param>
        private void NumericPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        /// <summary>
        ///     Got Focus event of UserControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">RoutedEventArgs object</param>
        private void NumericPropertyControl_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void NumericPropertyControl_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Focus loss confirms only while editing; in view state there is nothing to commit.
            if (!IsEditing)
            {
                return;
            }

            ConfirmValue();
        }

        /// <summary>
        ///     Preview Text Input event of TextBox.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">TextCompositionEventArgs object</param>
        private void TxbxValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Checks the text as it would be after the insert, so typed characters that would
            // break the pattern are rejected before they appear. Text replacing a selection is not
            // accounted for.
            string text = TxbxValue.Text.Insert(TxbxValue.CaretIndex, e.Text);

            e.Handled = !_numericRegex.IsMatch(text);
        }

        /// <summary>
        ///     Preview Key Down event of TextBox.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">KeyEventArgs object</param>
        private void TxbxValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Editing and caret keys pass straight through; PreviewTextInput does not see them.
            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right)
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

            // Tab and Enter commit the value and are swallowed, so focus does not move and no
            // newline is entered.
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                ConfirmValue();
                e.Handled = true;
            }
        }

        private void TxbxValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Catches text that does not come from typing, such as pasted text, which
            // PreviewTextInput never sees.
            if (!_numericRegex.IsMatch(TxbxValue.Text))
            {
                // Unhooked while the text is replaced so the assignment does not fire this handler
                // again.
                TxbxValue.TextChanged -= TxbxValue_TextChanged;

                // Remove invalid characters from TextBox
                TxbxValue.Text = RemoveInvalidCharacters(TxbxValue.Text);
                TxbxValue.CaretIndex = TxbxValue.Text.Length;

                TxbxValue.TextChanged += TxbxValue_TextChanged;
            }
        }

        /// <summary>
        ///     PreviewMouseLeftButtonDown event of ContentControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">MouseButtonEventArgs object</param>
        private async void CtcEditValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl EditValues is OnPreviewMouseLeftButtonDown.");
            // The first delay lets the click finish before the icons swap; the second lets layout
            // update so ActualWidth includes the clear icon.
            await ThreadHelpers.Sleep(100.Milliseconds());

            // This line of code fixes error when user adds custom popup in TabControl
            // Error: System.InvalidOperationException: Popup can only be used from the thread it was created on.
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;

            IsEditing = true;

            CtcEditValues.Hide();
            CtcClearValues.Show();

            BdrHighlight.BorderBrush = SharedConstants.COLOR_ACCENT;
            BdrHighlight.Show();

            await ThreadHelpers.Sleep(100.Milliseconds());

            TxbxValue.IsReadOnly = false;
            TxbxValue.Focus();
            TxbxValue.CaretIndex = TxbxValue.Text.Length;
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);

            // Set student form data property is updated
            if (StudentProperty != null)
            {
                StudentProperty.IsUpdated = true;
            }
        }

        /// <summary>
        ///     PreviewMouseLeftButtonDown event of ContentControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">MouseButtonEventArgs object</param>
        private void CtcClearValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl ClearValues is OnPreviewMouseLeftButtonDown.");

            ClearValues();
        }

        #endregion
    }
}
