/*
 * Displays a property whose value is a YAML list of answers, showing each entry in an items
 * control. The constructor picks the stored value, or the property default, parses it as a list of
 * strings and shows the list. If parsing throws, it logs the offending value and shows the text
 * box instead of the list. Hovering only toggles a plain highlight border.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using Common;
using Common.Extensions;
using Common.Shared;
using YamlDotNet.Serialization;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for MultipleAnswersPropertyControl.xaml
    /// </summary>
    public partial class MultipleAnswersPropertyControl
    {
        #region CONSTRUCTOR
        
        public MultipleAnswersPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();

            Initialize(propertyComponent);
            
            ColumnSize = 1;

            GrdContainer.Background = currentPropertyIndex % 2 == 0 ? 
                SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE;
            
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            
            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? 
                propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;

            try
            {
                // Prefers the student's non-blank stored value, falling back to the property
                // default and then to an empty string.
                var studentPropertyValue = StudentProperty?.ValueData is not null && StudentProperty.ValueData.IsNotNullOrWhiteSpace() ? 
                    StudentProperty.ValueData : propertyComponent.Property?.DefaultValue ?? String.Empty;

                var values = new DeserializerBuilder()
                    .Build()
                    .Deserialize<List<string>>(studentPropertyValue) ?? new List<string>();

                IcAnswers.ItemsSource = values;
                
                IcAnswers.Show();
                
                TxbxValue.Hide();
            }
            catch (Exception exception)
            {
                // Recomputed because the variable declared in the try block is out of scope here;
                // it is used only in the log message.
                var studentPropertyValue = StudentProperty?.ValueData is not null && StudentProperty.ValueData.IsNotNullOrWhiteSpace() ? 
                    StudentProperty.ValueData : propertyComponent.Property?.DefaultValue ?? String.Empty;
                
                Log.Event($"Cannot load student property value '{studentPropertyValue}'", exception, SharedEnums.LogLevel.Error);
                
                // On a parse failure the list is hidden and the text box is shown in its place.
                IcAnswers.Hide();
                
                TxbxValue.Show();
            }
        }
        
        #endregion CONSTRUCTOR
        
        #region EVENT HANDLING

        private void MultipleAnswersPropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            BdrHighlight.Show();

            // Unlike the currency control, this border never switches to the accent colour,
            // because no edit state is tracked here.
            BdrHighlight.BorderBrush = SharedConstants.COLOR_BLOCK_BORDER;
        }

        private void MultipleAnswersPropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            BdrHighlight.Hide(true);
        }
        
        #endregion EVENT HANDLING
    }
}
