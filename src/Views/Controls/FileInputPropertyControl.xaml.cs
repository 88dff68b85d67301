/*
 * Displays one stored file-input value of a student property as a row, in either a compact or a
 * full layout. The constructor finds the matching stored entry and reads a URL from its JSON, or
 * uses the raw text if it is not JSON. It then fills both layouts and shows only the one the app
 * settings select. In full mode a valid URL appears as its file name, with the whole URL kept in
 * Tag, which the mouse handler reads to open the link.
 */
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using Common.Extensions;
using Common.Shared;

namespace AdmissionsPlus.Views.Controls
{
    /// <summary>
    /// Interaction logic for FileInputPropertyControl.xaml
    /// </summary>
    public partial class FileInputPropertyControl : PropertyControl
    {
        public FileInputPropertyControl(Property property, List<StudentProperty> properties,
            int currentPropertyIndex, string model = "Student")
        {
            InitializeComponent();
            ColumnSize = 1;

            // Both code and model must match after ToLowerTrim, so an entry with the same code
            // under another model is ignored. When nothing matches, the value is an empty string.
            var valueData = properties.FirstOrDefault(p =>
                                p.Code.ToLowerTrim() == property.Code.ToLowerTrim() && p.Model.ToLowerTrim() == model.ToLowerTrim())
                            ?.ValueData ?? string.Empty;
            var url = string.Empty;

            try
            {
                // A null deserialization result leaves url null, which is replaced by an empty
                // string below.
                url = JsonConvert.DeserializeObject<FileInput>(valueData)?.Url;
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot deserialize file input object {valueData}", ex);
                // Text that cannot be parsed as JSON is treated as the URL itself.
                url = valueData;
            }

            url ??= string.Empty;
            var urlFileName = url.ToUrlFileName();

            CdPropertyTitle.Width = new System.Windows.GridLength(320);
            HintAssist.SetHint(TxtCompactText, property.Name);
            TxtCompactText.Text = valueData.EscapeBlank();

            TxblFullTitle.Text = property.Name;
            TxtFullValue.Text = TxblUrl.Text = urlFileName;
            TxtFullValue.Tag = TxblUrl.Tag = url;

            if (url.IsValidUrl())
            {
                TxtFullValue.Hide(); TxblUrl.Show();
            }

            else
            {
                TxtFullValue.Show(); TxblUrl.Hide();
            }

            // Alternates the row shading: index 0 gets the separator colour, 1 gets white, 2 gets
            // the separator colour again.
            GrdFullMode.Background = currentPropertyIndex % 2 == 0 ? SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE;
            GrdFullMode.Visibility = (!App.AppSettings.IsCompactProfile).ToVisibility();
            GrdCompactMode.Visibility = App.AppSettings.IsCompactProfile.ToVisibility();
        }

        private void TxblUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock Value is OnPreviewMouseLeftButtonDown.");
            try
            {
                // The link opens only when the sender is a TextBox whose Tag is non-blank text
                // that passes IsValidUrl. Errors from Process.Start are logged and not rethrown.
                if (sender is TextBox { Tag: { } } control &&
                    !control.Tag.ToString().IsNullOrWhiteSpace() &&
                    control.Tag.ToString().IsValidUrl())
                {
                    System.Diagnostics.Process.Start(control.Tag.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open url", ex);
            }
        }
    }
}
