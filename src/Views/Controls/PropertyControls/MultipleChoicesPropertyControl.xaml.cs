/*
 * Shows a multiple-choice property as a list box of selectable options, with the chosen ones also
 * shown in a separate answers view. The constructor sorts the options and reads a YAML list of
 * strings from the student's stored value or the property's default. It then selects the matching
 * options through SetValueData. Clicking the edit control sets _isEditing, registers this control
 * as the dialog's active property control and shows the list. ConfirmValues clears the flag,
 * serializes the selected values back to YAML and swaps the list for the answers view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;


using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;

using Humanizer;

using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    public partial class MultipleChoicesPropertyControl
    {
        /// <summary>
        /// True from an edit or clear click until ConfirmValues runs. While it is true, the
        /// highlight stays on mouse leave and focus loss does not confirm.
        /// </summary>
        private bool                              _isEditing;
        private List<PropertyOption>              _options;

        public MultipleChoicesPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();
            Initialize(propertyComponent);

            SpnActions.Visibility  = false.ToVisibility();
            ColumnSize             = 1;
            GrdContainer.Background        = currentPropertyIndex % 2 == 0 ? SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE;
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;

            // Options with no Position sort last through int.MaxValue; for example, positions 2,
            // null and 1 give the order 1, 2, null.
            _options = propertyComponent.PropertyOptions.OrderBy(po => po.Position ?? int.MaxValue).ToList();
            LsbOptions.ItemsSource = _options;

            // The stored value is used only when it is not blank; otherwise the property default
            // is used, and failing that an empty string.
            string yamlValue = (StudentProperty?.ValueData != null && !StudentProperty.ValueData.IsNullOrWhiteSpace()) ? StudentProperty.ValueData : (propertyComponent.Property?.DefaultValue ?? string.Empty);

            // Empty YAML deserializes to null, which becomes an empty list so nothing is selected;
            // a value that is not a list of strings is logged and selects nothing too.
            List<string> options;
            try
            {
                options = new DeserializerBuilder().Build().Deserialize<List<string>>(yamlValue) ?? new List<string>();
            }
            catch (Exception ex)
            {
                Log.Event("Cannot parse option data", ex);
                options = new List<string>();
            }

            SetValueData(options, yamlValue);
        }

        /// <summary>
        /// Works in two passes: it first unselects every selected option whose Value is not in
        /// options, then selects the option for each string. Afterwards it records yamlValue as the
        /// student's value.
        /// </summary>
        private void SetValueData (List<string> options, string yamlValue)
        {
            try
            {
                // unselect it
                foreach (PropertyOption selectedOption in LsbOptions.SelectedItems.Cast<PropertyOption>().ToList())
                {
                    if (options.All(o => selectedOption.Value != o))
                    {
                        LsbOptions.SelectedItems.Remove(selectedOption);
                    }
                }

                // select it
                foreach (string option in options)
                {
                    // FirstOrDefault gives null when no option has that Value.
                    PropertyOption newSelectedItem = _options.FirstOrDefault(o => o.Value == option);
                    LsbOptions.SelectedItems.Add(newSelectedItem);
                }

                if (StudentProperty != null)
                {
                    StudentProperty.Value = yamlValue;
                }
            }
            catch (Exception ex)
            {
                Log.Event("Cannot parse option data", ex);
            }
        }

        /// <summary>
        /// Ends an edit. The 100 ms waits space out the control swaps from the click that triggered
        /// the confirm.
        /// </summary>
        public async void ConfirmValues()
        {
            _isEditing = false;
            await ThreadHelpers.Sleep(100.Milliseconds());
            CtcEditValues.Show();
            CtcClearValues.Hide();
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = null;
            if (!IsMouseOver)
            {
                BdrHighlight.Hide(true);
            }
            else
            {
                // The border is the accent colour while the pointer is over GrdWrapper, and the
                // block border elsewhere on the control.
                BdrHighlight.BorderBrush = !GrdWrapper.IsMouseOver ? SharedConstants.COLOR_BLOCK_BORDER : SharedConstants.COLOR_ACCENT;
            }

            var selectedOptions = LsbOptions.SelectedItems.Cast<PropertyOption>().ToList();
            // The options' values are saved, the list of strings the constructor reads back.
            string yamlValue    = new SerializerBuilder().Build().Serialize(selectedOptions.Select(o => o.Value).ToList());

            // The strings come from the current selection, so every one of them matches an option;
            // the call mainly stores yamlValue on StudentProperty.
            SetValueData(selectedOptions.Select(o => o.Value).ToList(), yamlValue);

            await ThreadHelpers.Sleep(100.Milliseconds());
            // Hit testing is turned off so the hidden list takes no clicks until the edit handler
            // enables it again.
            LsbOptions.IsHitTestVisible = false;
            LsbOptions.Hide();
            IcAnswers.Show();
        }

        /// <summary>
        /// Starts an edit with nothing selected and stores an empty string as the value. Confirming
        /// without picking anything then saves an empty list.
        /// </summary>
        private async void ClearValues()
        {
            await ThreadHelpers.Sleep(100.Milliseconds());

            _isEditing                                       = true;
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;
            CtcClearValues.Show();
            CtcEditValues.Hide();
            LsbOptions.UnselectAll();
            SetValueData(new List<string>(), string.Empty);

            LsbOptions.Show();
            IcAnswers.Hide();
        }

        private void MultipleChoicesPropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            BdrHighlight.Show();
            BdrHighlight.BorderBrush = !_isEditing ? SharedConstants.COLOR_BLOCK_BORDER : SharedConstants.COLOR_ACCENT;
        }

        private void MultipleChoicesPropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (_isEditing)
            {
                return;
            }

            BdrHighlight.Hide(true);
        }

        /// <summary>
        /// Focus loss runs ConfirmValues only while not editing; during an edit it is ignored.
        /// </summary>
        private void MultipleChoicesPropertyControl_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (_isEditing)
            {
                return;
            }

            ConfirmValues();
        }

        private async void CtcEditValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Disabling the edit control for the 100 ms wait stops repeat clicks from rerunning
            // this handler before the list is shown.
            CtcEditValues.IsHitTestVisible = false;
            Log.Event("Border Edit is OnPreviewMouseLeftButtonDown.");
            CtcEditValues.Hide();
            CtcClearValues.Show();
            BdrHighlight.BorderBrush                             = SharedConstants.COLOR_ACCENT;

            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;
            _isEditing                                       = true;

            await ThreadHelpers.Sleep(100.Milliseconds());

            LsbOptions.IsHitTestVisible = true;
            CtcEditValues.IsHitTestVisible = true;
            LsbOptions.Show();
            IcAnswers.Hide();
        }

        private void CtcClearValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl ClearValues is OnPreviewMouseLeftButtonDown.");

            ClearValues();
        }

        private void LsbOptions_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItems = LsbOptions.SelectedItems.Cast<PropertyOption>().ToList();
            // Each selection change gives the answers view a fresh copy of the selected options.
            IcAnswers.ItemsSource = selectedItems;

            // IsUpdated is set only when at least one option is selected, so a selection emptied
            // to nothing leaves it unchanged.
            if (selectedItems.IsNotEmpty() && StudentProperty != null)
            {
                StudentProperty.IsUpdated = true;
            }
        }
    }
}
