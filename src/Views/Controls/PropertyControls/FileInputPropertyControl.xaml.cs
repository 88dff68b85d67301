/*
 * Shows one file-valued property as read-only text. The student's stored YAML value, or else the
 * property's default, is deserialized to a string. A valid URL is shown as a link label and
 * anything else as a plain text box. Both controls keep the full value in Tag and show a shortened
 * file name as Text, so the click handler can open the real address. Rows alternate background by
 * their index.
 */
using AdmissionsPlus.Controls;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using YamlDotNet.Serialization;
using AdmissionsPlus.Models.App;
using Common;
using Common.Extensions;
using Common.Shared;
using System;

namespace AdmissionsPlus.Views.Controls.PropertyControls;
///// <summary>
///// Interaction logic for FileInputPropertyControl.xaml
///// </summary>
public partial class FileInputPropertyControl : PropertyControl
{
    public FileInputPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
    {
        this.InitializeComponent();
        this.Initialize(propertyComponent);
        this.ColumnSize = 1;

        // Even indexes get the separator colour and odd ones white, so index 0 is shaded, 1 is
        // white and 2 is shaded again.
        this.GrdContainer.Background = (currentPropertyIndex % 2 == 0 ? SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE);
        this.CdPropertyTitle.Width = new System.Windows.GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
        // CustomName wins only when it has non-whitespace text; otherwise the property's own Name
        // is shown.
        this.TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;

        // A stored value that is null or only whitespace falls back to the default, and a missing
        // Property or default gives an empty string.
        var yamlValue = StudentProperty?.ValueData != null && !StudentProperty.ValueData.IsNullOrWhiteSpace() ? StudentProperty.ValueData : propertyComponent.Property?.DefaultValue ?? string.Empty;
        // A YAML document that deserializes to null is replaced by an empty string, so the
        // extension calls below always get a string.
        var valueSelection = new DeserializerBuilder().Build().Deserialize<string>(yamlValue) ?? string.Empty;
        var urlText = valueSelection.ToUrlFileName();
        // Tag holds the full value for opening, while Text below holds only the file name taken
        // from it.
        this.TxbxValue.Tag = this.TxblUrl.Tag = valueSelection;
        this.TxbxValue.Text = this.TxblUrl.Text = urlText;

        // Exactly one of the two controls is left visible, chosen by whether the value parses as a
        // URL.
        if (valueSelection.IsValidUrl())
        {
            this.TxbxValue.Hide();
            this.TxblUrl.Show();
        }
        else
        {
            this.TxbxValue.Show();
            this.TxblUrl.Hide();
        }
    }

    private void TxblUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event($"TextBlock Value is OnPreviewMouseLeftButtonDown.");
        try
        {
            var textBlock = sender as TextBox;
            // Returns without doing anything when Tag is missing, blank or not a valid URL.
            if (textBlock?.Tag == null || textBlock.Tag.ToString().IsNullOrWhiteSpace() || !textBlock.Tag.ToString().IsValidUrl())
            {
                return;
            }

            // UseShellExecute hands the address to the operating system, which opens it with its
            // default handler.
            Process.Start(new ProcessStartInfo(textBlock.Tag.ToString()) { UseShellExecute = true });
        }
        catch (System.Exception exception)
        {
            // Failures are logged and swallowed, so a bad link does not break the UI.
            Log.Event($"Cannot open url", exception);
        }
    }
}
