/*
 * Shows one property as a read-only text box with a popup list of options, and writes the chosen
 * option back to StudentProperty as a YAML string. The constructor sorts the options, reads the
 * stored YAML (or the property default), deserializes it and selects the matching option through
 * SetValueData. Picking an item serializes its Value and feeds SetValueData again. The popup's
 * open and close handlers set and clear _isProcessing and the dialog's ActivePropertyControl and
 * IsPopUpOpening, and closing runs ConfirmValues. For the Student model's gender property, values
 * are also copied to the view model's Student.Gender, and an empty value brings back the gender
 * from before the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Humanizer;
using YamlDotNet.Serialization;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    public partial class SingleChoicePropertyControl
    {
        /// <summary>
        /// Set when the popup opens and cleared when it closes. While set, lost focus skips
        /// ConfirmValues and mouse leave keeps the highlight.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// Sorted by Position and also used as the list's ItemsSource.
        /// </summary>
        private readonly List<PropertyOption> _options;
        /// <summary>
        /// Compared with "Student" to pick out the gender case.
        /// </summary>
        private readonly string _propertyModel;

        /// <summary>
        /// valueData is the plain option value and yamlValue is its YAML form, which is what gets
        /// stored in StudentProperty.Value.
        /// </summary>
        public void SetValueData(string valueData, string yamlValue)
        {
            try
            {
                // With no options at all, a non-blank raw value is just shown as text and
                // StudentProperty is left unchanged.
                if (_options.IsEmpty() && valueData.IsNotNullOrWhiteSpace())
                {
                    TxbxValue.Text = valueData;

                    return;
                }

                // Both sides go through ToLowerTrim before comparing. If nothing matches, this is
                // null, and assigning it below clears the selection.
                var selectedOption = _options.FirstOrDefault(o => o.Value.ToLowerTrim() == valueData.ToLowerTrim());

                // Setting SelectedItem raises LsbOptions_OnSelectionChanged, which calls back into
                // this method. Skipping the assignment when the item is already selected ends that
                // round trip.
                if (LsbOptions.SelectedItem as PropertyOption != selectedOption)
                {
                    LsbOptions.SelectedItem = selectedOption;
                }

                if (StudentProperty != null)
                {
                    if (StudentProperty.Code == "gender" && _propertyModel == "Student")
                    {
                        // An empty gender is never stored. The list goes back to the gender the
                        // student had before saving, and StudentProperty.Value is not set to the empty value.
                        if (valueData.IsNullOrWhiteSpace())
                        {
                            var beforeGender = App.MainWindow.EnrolmentProcessDialog.EnrolmentProcessViewModel.BeforeSaveStudent.Gender;
                            // This assignment raises SelectionChanged again, which calls this
                            // method with the old gender's value and YAML.
                            LsbOptions.SelectedItem = _options.FirstOrDefault(o => o.Value.ToLowerTrim() == beforeGender?.ToLowerTrim());
                            return;
                        }
                        else
                        {
                            App.MainWindow.EnrolmentProcessDialog.EnrolmentProcessViewModel.Student.Gender = valueData;
                        }
                    }
                    // For properties other than gender, any value is stored here, blank ones
                    // included.
                    StudentProperty.Value = yamlValue;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the control keeps whatever state was set
                // before the exception.
                Log.Event("Cannot parse option data", ex);
            }
        }

        /// <summary>
        /// Swaps back to the edit button and leaves the text read-only. If _isProcessing is set,
        /// the flag is cleared and nothing else happens.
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
            await ThreadHelpers.Sleep(100.Milliseconds());

            TxbxValue.IsReadOnly = true;
            // The right padding leaves room for the action buttons. For example, an SpnActions
            // width of 60 gives a padding of 64.
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        /// <summary>
        /// Empties the value and opens the popup so the user can pick again. The 100 ms wait comes
        /// before the buttons are swapped.
        /// </summary>
        private async void ClearValues()
        {
            await ThreadHelpers.Sleep(100.Milliseconds());

            CtcClearValues.Show();
            CtcEditValues.Hide(false);
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;

            // Unless some option's Value is blank, nothing matches, so the selection clears and
            // the null-selection branch of the handler runs. For gender, this restores the
            // pre-save gender instead.
            SetValueData(string.Empty, string.Empty);

            PuOptions.IsOpen = true;
            TxbxValue.IsReadOnly = true;
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void SetPopupShadowDirection(double direction)
        {
            var dropShadowEffect = new DropShadowEffect
            {
                BlurRadius = 16,
                Opacity = 0.24,
                ShadowDepth = 8,
                Direction = direction,
                RenderingBias = RenderingBias.Performance,
                Color = Colors.Black
            };

            // A frozen effect can't be modified afterwards.
            dropShadowEffect.Freeze();

            ((Border)PuOptions.Child).Effect = dropShadowEffect;
        }

        /// <summary>
        /// currentPropertyIndex only sets the row stripe: even indexes get the separator background
        /// and odd ones get white.
        /// </summary>
        public SingleChoicePropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();
            Initialize(propertyComponent);

            _propertyModel = propertyComponent.SectionProperty.Model;
            // The action buttons stay hidden unless the gender case below shows them.
            SpnActions.Visibility = false.ToVisibility();
            ColumnSize = 1;

            GrdContainer.Background = currentPropertyIndex % 2 == 0 ? SharedConstants.COLOR_SEPARATOR_BACKGROUND : (Brush)SharedConstants.COLOR_WHITE;
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;

            // Options with a null Position sort last, because they are treated as int.MaxValue.
            // OrderBy keeps the original order among ties.
            LsbOptions.ItemsSource = _options = propertyComponent.PropertyOptions.OrderBy(po => po.Position.GetValueOrDefault(int.MaxValue)).ToList();

            if (StudentProperty?.Code == "gender" && _propertyModel == "Student")
            {
                // Gender is seeded from the view model's student, not from the stored property
                // value.
                StudentProperty.ValueData = App.MainWindow.EnrolmentProcessDialog.EnrolmentProcessViewModel.Student.Gender;
                SpnActions.Show();
            }

            // The stored ValueData is used when it isn't blank. Otherwise the property default is
            // used, or an empty string if there is none.
            var yamlValue = StudentProperty?.ValueData != null && !StudentProperty.ValueData.IsNullOrWhiteSpace() ? StudentProperty.ValueData : (propertyComponent.Property?.DefaultValue ?? string.Empty);
            var valueData = new DeserializerBuilder().Build().Deserialize<string>(yamlValue);

            SetValueData(valueData, yamlValue);
            PuOptions.CustomPopupPlacementCallback += PuOptions_CustomPopupPlacementCallback;
        }

        private void SingleChoicePropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            BdrHighlight.Show();
            BdrHighlight.BorderBrush = !_isProcessing ? SharedConstants.COLOR_BLOCK_BORDER : (Brush)SharedConstants.COLOR_ACCENT;
        }

        private void SingleChoicePropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (_isProcessing)
            {
                return;
            }

            BdrHighlight.Hide();
        }

        private void SingleChoicePropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void SingleChoicePropertyControl_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void SingleChoicePropertyControl_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                return;
            }

            ConfirmValues();
        }

        /// <summary>
        /// Hit testing stays off until the end of this method, so clicks during the 100 ms wait
        /// can't start it again.
        /// </summary>
        private async void CtcEditValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CtcEditValues.IsHitTestVisible = false;
            Log.Event("ContentControl EditValues is OnPreviewMouseLeftButtonDown.");
            CtcEditValues.Hide(false);
            CtcClearValues.Show();
            await ThreadHelpers.Sleep(100.Milliseconds());

            PuOptions.IsOpen = true;

            // Puts the caret after the last character.
            TxbxValue.CaretIndex = TxbxValue.Text.Length;
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
            CtcEditValues.IsHitTestVisible = true;
        }

        private void CtcClearValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl ClearValues is OnPreviewMouseLeftButtonDown.");
            ClearValues();
        }

        private void LsbOptions_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Both a selected item and a StudentProperty are needed to store anything. Otherwise
            // the text and value are cleared below.
            if (LsbOptions.SelectedItem != null && StudentProperty != null)
            {
                var selectedOption = LsbOptions.SelectedItem as PropertyOption;
                var valueData = selectedOption?.Value ?? string.Empty;

                StudentProperty.IsUpdated = true;
                TxbxValue.Text = selectedOption?.Label ?? string.Empty;

                // The YAML form of the option value is what SetValueData saves to
                // StudentProperty.Value.
                var yamlValue = new SerializerBuilder().Build().Serialize(valueData);

                SetValueData(valueData, yamlValue);
                // Closing the popup raises PuOptions_OnClosed, which runs ConfirmValues.
                PuOptions.IsOpen = false;
                return;
            }

            // This is reached when the selection becomes null or there is no StudentProperty.
            TxbxValue.Text = string.Empty;
            SetValueData(TxbxValue.Text, string.Empty);
        }

        private void PuOptions_OnOpened(object sender, EventArgs e)
        {
            BdrHighlight.BorderBrush = SharedConstants.COLOR_ACCENT;
            BdrHighlight.Show();
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;
            App.MainWindow.EnrolmentProcessDialog.IsPopUpOpening = true;
            // While this is set, OnLostFocus skips confirming, so focus moving into the popup
            // doesn't end editing.
            _isProcessing = true;
        }

        private void PuOptions_OnClosed(object sender, EventArgs e)
        {
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = null;
            App.MainWindow.EnrolmentProcessDialog.IsPopUpOpening = false;
            BdrHighlight.Hide();
            BdrHighlight.BorderBrush = SharedConstants.COLOR_BLOCK_BORDER;
            // The flag is cleared before ConfirmValues so that it does its work instead of just
            // resetting the flag.
            _isProcessing = false;
            ConfirmValues();
        }

        private CustomPopupPlacement[] PuOptions_CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            // Compares the space below the text box with the popup's height. For example, with a
            // work area 1040 high, a box top of 900 and a target height of 36, the space is 104. A
            // popup 200 high doesn't fit, so it is placed above at -208.
            if (SystemParameters.WorkArea.Height - (TxbxValue.PointToScreen(new Point(0, 0)).Y + targetSize.Height) >= popupSize.Height)
            {
                // The popup opens 2 below the box, with the shadow at 320 degrees.
                SetPopupShadowDirection(320);

                return new[]
                {
                    new CustomPopupPlacement(new Point(0, targetSize.Height + 2), PopupPrimaryAxis.Horizontal)
                };
            }

            // The popup opens above the box, 8 clear of it, with the shadow at 30 degrees.
            SetPopupShadowDirection(30);

            return new[]
            {
                new CustomPopupPlacement(new Point(0, -(popupSize.Height + 8)), PopupPrimaryAxis.Horizontal)
            };
        }
    }
}
