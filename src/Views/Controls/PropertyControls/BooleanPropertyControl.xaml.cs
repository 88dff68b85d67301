/*
 * Shows a yes/no property as a read-only text box with a popup list of the two options, and stores
 * the chosen value in StudentProperty.Value as YAML. The constructor reads the stored or default
 * value, deserializes it and hands it to SetValueData, which selects the matching option. A
 * changed selection raises LsbOptions_OnSelectionChanged, which writes the text, serializes it and
 * calls SetValueData again. The edit button opens the popup, the clear button empties the value
 * and reopens it, and closing the popup runs ConfirmValues. _isProcessing is set while the popup
 * is open, so losing focus or the mouse leaving does not end the editing look.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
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
    /// Interaction logic for BooleanPropertyControl.xaml
    /// </summary>
    public partial class BooleanPropertyControl
    {
        /// <summary>
        /// True from the popup's Opened event until its Closed event; it makes the focus-loss and
        /// mouse-leave handlers return early.
        /// </summary>
        private bool _isProcessing;

        public BooleanPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();
            Initialize(propertyComponent);

            SpnActions.Visibility = false.ToVisibility();

            ColumnSize = 1;

            // Rows alternate by index parity: index 0 or 2 gets the separator background, and
            // index 1 or 3 gets white.
            GrdContainer.Background = currentPropertyIndex % 2 == 0
                                          ? SharedConstants.COLOR_SEPARATOR_BACKGROUND
                                          : SharedConstants.COLOR_WHITE;

            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);

            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace()
                                 ? propertyComponent.SectionProperty.CustomName
                                 : propertyComponent.SectionProperty.Name;

            LsbOptions.ItemsSource = new List<string> { "Yes", "No" };

            // A stored value is used only when it is non-blank; otherwise the property's default
            // is used, and an empty string if there is none.
            var defaultValue = StudentProperty?.ValueData != null && !StudentProperty.ValueData.IsNullOrWhiteSpace()
                                   ? StudentProperty.ValueData
                                   : propertyComponent.Property?.DefaultValue ?? string.Empty;

            var yamlValue = defaultValue;

            var deserializer = new DeserializerBuilder().Build();
            // The stored text is YAML, so it is turned back into a plain string before it is
            // matched against the options.
            var data = deserializer.Deserialize<string>(yamlValue);

            SetValueData(data, yamlValue);

            PuOptions.CustomPopupPlacementCallback += PuOptions_CustomPopupPlacementCallback;
        }

        /// <summary>
        /// Maps the text to an option: "yes" or "true" selects "Yes", "no" or "false" selects "No",
        /// and any other text selects nothing. yamlValue is what gets stored. Exceptions are logged
        /// and swallowed, so a throw before the last step leaves StudentProperty.Value unchanged.
        /// </summary>
        private void SetValueData(string valueData, string yamlValue)
        {
            try
            {
                string selected = null;
                if (valueData.ToLowerTrim() == "Yes".ToLowerTrim() || valueData.ToLowerTrim() == "True".ToLowerTrim())
                {
                    selected = "Yes";
                }
                else if (valueData.ToLowerTrim() == "No".ToLowerTrim() || valueData.ToLowerTrim() == "False".ToLowerTrim())
                {
                    selected = "No";
                }

                // Setting the selection raises LsbOptions_OnSelectionChanged, which calls back
                // into this method. On that second pass the item already matches, so the check
                // stops the cycle. For example, "Yes" sets "Yes", and the re-entry sees "Yes" and
                // skips.
                if (LsbOptions.SelectedItem?.ToString() != selected)
                {
                    LsbOptions.SelectedItem = selected;
                }

                if (StudentProperty != null)
                {
                    StudentProperty.Value = yamlValue;
                }
            }
            catch (Exception e)
            {
                Log.Event("Cannot parse option data", e);
            }
        }

        /// <summary>
        /// When called while _isProcessing is set, it only clears the flag. Otherwise it shows the
        /// edit button and hides the clear button, and after a 100 ms wait it locks the text box.
        /// </summary>
        private async void ConfirmValues()
        {
            if (_isProcessing)
            {
                _isProcessing = false;
                return;
            }

            CtcEditValues.Show();
            CtcClearValues.Hide(false);

            await 100.Milliseconds().Sleep();

            TxbxValue.IsReadOnly = true;
            // The right padding keeps the text clear of SpnActions' current width plus 4.
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        /// <summary>
        /// Empties the value through SetValueData, which clears the selection, and then opens the
        /// popup so a new option can be picked.
        /// </summary>
        private async void ClearValues()
        {
            await 100.Milliseconds().Sleep();

            CtcClearValues.Show();
            CtcEditValues.Hide(false);

            SetValueData(string.Empty, string.Empty);

            PuOptions.IsOpen = true;
            
            TxbxValue.IsReadOnly = true;
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void SetPopupShadowDirection(double direction)
        {
            var popupShadow = new DropShadowEffect
            {
                BlurRadius = 16,
                Opacity = 0.24,
                ShadowDepth = 8,
                Direction = direction,
                RenderingBias = RenderingBias.Performance,
                Color = Colors.Black
            };

            // Freezing makes the effect unmodifiable, which lets WPF use it without tracking
            // changes.
            popupShadow.Freeze();
            (PuOptions.Child as Border).Effect = popupShadow;
        }

        #region Events

        private void BooleanPropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            BdrHighlight.Show();
            // While the popup is open, the accent brush shows that the control is being edited.
            BdrHighlight.BorderBrush = !_isProcessing ? SharedConstants.COLOR_BLOCK_BORDER : SharedConstants.COLOR_ACCENT;
        }

        private void BooleanPropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (_isProcessing)
            {
                return;
            }

            BdrHighlight.Hide(true);
        }

        private void BooleanPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void BooleanPropertyControl_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void BooleanPropertyControl_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                return;
            }

            ConfirmValues();
        }

        /// <summary>
        /// Hit testing is turned off for the whole awaited sequence, so extra clicks cannot start
        /// it again. It is restored at the end.
        /// </summary>
        private async void CtcEditValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CtcEditValues.IsHitTestVisible = false;

            Log.Event("ContentControl EditValues is OnPreviewMouseLeftButtonDown.");

            CtcEditValues.Hide(false);
            CtcClearValues.Show();

            await 100.Milliseconds().Sleep();

            PuOptions.IsOpen = true;

            TxbxValue.CaretIndex = TxbxValue.Text.Length;
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);

            CtcEditValues.IsHitTestVisible = true;
        }

        private void CtcClearValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl ClearValues is OnPreviewMouseLeftButtonDown.");
            ClearValues();
        }

        private void LsbOptions_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, for example by ClearValues, the else branch empties
            // both the text and the stored value.
            if (LsbOptions.SelectedItem != null && StudentProperty != null)
            {
                // IsUpdated is set whenever an item becomes selected, including the selection made
                // during construction.
                StudentProperty.IsUpdated = true;

                TxbxValue.Text = LsbOptions.SelectedItem.ToString();

                var serializer = new SerializerBuilder().Build();
                // The chosen text is serialized to YAML, which is the form the constructor later
                // deserializes.
                var yamlValue = serializer.Serialize(TxbxValue.Text);

                SetValueData(TxbxValue.Text, yamlValue);

                PuOptions.IsOpen = false;
            }
            else
            {
                TxbxValue.Text = string.Empty;
                SetValueData(TxbxValue.Text, string.Empty);
            }
        }

        private void PuOptions_OnOpened(object sender, EventArgs e)
        {
            BdrHighlight.BorderBrush = SharedConstants.COLOR_ACCENT;
            BdrHighlight.Show();

            // Registers this control as the dialog's active property while the popup is open;
            // PuOptions_OnClosed sets it back to null.
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;
            App.MainWindow.EnrolmentProcessDialog.IsPopUpOpening = true;

            _isProcessing = true;
        }

        private void PuOptions_OnClosed(object sender, EventArgs e)
        {
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = null;
            App.MainWindow.EnrolmentProcessDialog.IsPopUpOpening = false;

            BdrHighlight.Hide(true);
            BdrHighlight.BorderBrush = SharedConstants.COLOR_BLOCK_BORDER;

            // The flag is cleared before ConfirmValues is called, so the call finishes the edit
            // instead of only resetting the flag.
            _isProcessing = false;

            ConfirmValues();
        }

        private CustomPopupPlacement[] PuOptions_CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            // This is the text box's bottom edge in screen coordinates: its top Y plus the target
            // height.
            var popupBottomPosition = TxbxValue.PointToScreen(new Point()).Y + targetSize.Height;
            var availableWorkArea = SystemParameters.WorkArea.Height - popupBottomPosition;

            // If the popup fits below the box it opens 2 below it, and otherwise 8 above it. For
            // example, with a work area of 1040, a box top of 900 and a height of 36, the space
            // left is 104. A 120-high popup does not fit, so it is placed at -128.
            if (availableWorkArea >= popupSize.Height)
            {
                // Direction is in degrees counter-clockwise from the right, so 320 casts the
                // shadow down-right and 30 casts it up-right. Either way it falls away from the
                // text box.
                SetPopupShadowDirection(320);
                return new[]
                {
                    new CustomPopupPlacement(new Point(0, targetSize.Height + 2), PopupPrimaryAxis.Horizontal)
                };
            }

            SetPopupShadowDirection(30);
            return new[] {
                new CustomPopupPlacement(new Point(0, -(popupSize.Height + 8)), PopupPrimaryAxis.Horizontal)
            };
        }

        #endregion
    }
}
