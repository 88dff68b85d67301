/*
 * Shows one property value read-only: it takes the stored YAML text, or the property's default
 * when none is stored, decodes it to a string and replaces a boolean with "Yes" or "No". A value
 * that passes IsValidUrl is shown as a link box that displays ToUrlFileName's form and keeps the
 * full URL in its Tag; any other value goes into the plain text box. Hovering shows a highlight
 * border, and clicking the link opens its Tag through the shell.
 */
using Common.Extensions;
using YamlDotNet.Serialization;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using Common;
using static Common.Shared.SharedConstants;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for DefaultPropertyControl.xaml
    /// </summary>
    public partial class DefaultPropertyControl : PropertyControl
    {
        public DefaultPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();
            StudentProperty = propertyComponent.StudentProperty;

            ColumnSize = 1;

            // The stored ValueData is used only when it is non-null and not whitespace; otherwise
            // the property's DefaultValue is used, or an empty string when Property or its default
            // is null.
            var yamlValue = StudentProperty?.ValueData != null && StudentProperty.ValueData.IsNotNullOrWhiteSpace() ? StudentProperty.ValueData : propertyComponent.Property?.DefaultValue ?? string.Empty;
            var studentProperty = new DeserializerBuilder().Build().Deserialize<string>(yamlValue);

            // bool.TryParse ignores case, so "True" becomes "Yes" and "false" becomes "No"; any
            // other text is shown unchanged.
            if (bool.TryParse(studentProperty, out var isBoolean))
                studentProperty = isBoolean ? "Yes" : "No";

            CdPropertyTitle.Width = new System.Windows.GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;
            TxtValue.Text = studentProperty;

            if (studentProperty.IsValidUrl())
            {
                TxtValue.Hide(false);
                // The click handler reads the full URL from Tag, because Text holds only the
                // shortened form.
                TxbxUrl.Tag = studentProperty;
                TxbxUrl.Text = studentProperty.ToUrlFileName();
                TxbxUrl.Show();
            } else
            {
                TxtValue.Show();
                TxbxUrl.Hide(false);
            }

            // Rows alternate colours by index: index 0 gets the separator background, 1 gets
            // white, 2 the separator again.
            GrdContainer.Background = currentPropertyIndex % 2 == 0 ? COLOR_SEPARATOR_BACKGROUND : COLOR_WHITE;
        }

        private void DefaultPropertyControl_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            BdrHighlight.Show();
            BdrHighlight.BorderBrush = COLOR_BLOCK_BORDER;
        }

        private void DefaultPropertyControl_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            BdrHighlight.Hide();
        }

        private void TxbxUrl_OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Log.Event("TextBlock Value is OnPreviewMouseLeftButtonDown.");

            try
            {
                // Nothing is opened when the sender is not a TextBox or its Tag holds no text.
                if (!(sender is TextBox textBlock) || textBlock.Tag == null || textBlock.Tag.ToString().IsNullOrWhiteSpace())
                    return;

                // UseShellExecute hands the URL to the shell so its default handler opens it,
                // rather than starting it as a program.
                Process.Start(new ProcessStartInfo(textBlock.Tag.ToString()) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so a bad link leaves the view running.
                Log.Event("Cannot open url", ex, LogLevel.Error);
            }
        }
    }
}
