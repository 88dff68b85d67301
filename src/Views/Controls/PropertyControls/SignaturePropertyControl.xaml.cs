/*
 * Shows a stored signature as an image loaded from a URL. The constructor takes the student's
 * stored value or the property default and parses it as a YAML scalar string. It sets the image
 * source only when the result is a valid URL; otherwise the image stays empty. Hovering toggles a
 * plain highlight border.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using Common.Extensions;
using Common.Shared;
using YamlDotNet.Serialization;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for SignaturePropertyControl.xaml
    /// </summary>
    public partial class SignaturePropertyControl
    {
        #region CONSTRUCTOR
        
        public SignaturePropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();

            Initialize(propertyComponent);
            
            ColumnSize = 1;

            GrdContainer.Background = currentPropertyIndex % 2 == 0 ? 
                SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE;
            
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            
            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? 
                propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;
            
            // Falls back from a non-blank stored value to the property default, then to an empty
            // string.
            var studentPropertyValue = StudentProperty?.ValueData is not null && StudentProperty.ValueData.IsNotNullOrWhiteSpace() ? 
                StudentProperty.ValueData : propertyComponent.Property?.DefaultValue ?? String.Empty;

            var data = new DeserializerBuilder()
                .Build()
                .Deserialize<string>(studentPropertyValue);

            // Any value that fails the URL check leaves ImgSignature without a source.
            if (data.IsValidUrl())
            {
                // RelativeOrAbsolute lets the Uri constructor accept a relative address as well as
                // an absolute one.
                ImgSignature.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(data, UriKind.RelativeOrAbsolute));
            }
        }
        
        #endregion CONSTRUCTOR
        
        #region EVENT HANDLING
        
        private void SignaturePropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            BdrHighlight.Show();
            
            // The border always uses the plain block colour, since this control has no editing
            // state.
            BdrHighlight.BorderBrush = SharedConstants.COLOR_BLOCK_BORDER;
        }

        private void SignaturePropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            BdrHighlight.Hide(true);
        }
        #endregion EVENT HANDLING
    }
}
