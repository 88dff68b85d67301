/*
 * Shows a list of file links for one property, read from a student's stored values, in either a
 * compact text box or a full-width list. The constructor finds the matching value and parses it as
 * a JSON array of URLs. If the value is not such an array, the whole raw string becomes a single
 * entry. Each URL is wrapped in a FileInput for the items control, and a click on an entry opens
 * its URL through the operating system.
 */
using Newtonsoft.Json;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Common.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace AdmissionsPlus.Views.Controls
{
    public partial class MultipleFilesInputPropertyControl
    {
        public MultipleFilesInputPropertyControl(Property property, List<StudentProperty> properties, int currentPropertyIndex, string model = "Student")
        {
            this.InitializeComponent();
            this.ColumnSize = 1;

            // The match ignores case and surrounding spaces on both Code and Model, and the first
            // hit wins. With no match the value is an empty string, not null.
            var valueData = properties.FirstOrDefault(p => p.Code.ToLowerTrim() == property.Code.ToLowerTrim() && p.Model.ToLowerTrim() == model.ToLowerTrim())?.ValueData ?? string.Empty;

            var urls = new List<string>();
            try
            {
                urls = JsonConvert.DeserializeObject<List<string>>(valueData);
            }
            catch (Exception e)
            {
                Log.Event($"Cannot deserialize multiple files input object {valueData}", e, SharedEnums.LogLevel.Error);
                // On malformed JSON the raw value is kept as one URL, so a plain single link still
                // shows.
                urls = new List<string> { valueData };
            }

            // A null parse result yields an empty list here instead of throwing.
            var files = 
                (from f in urls ?? new List<string>()
                    select new FileInput() { Url = f, Name = f.ToUrlFileName() }).ToList();

            this.CdPropertyTitle.Width = new GridLength(320);
            MaterialDesignThemes.Wpf.HintAssist.SetHint(this.TxtCompactText, property.Name);
            // The compact box shows the raw stored text, not the parsed names.
            this.TxtCompactText.Text = valueData.EscapeBlank();

            this.TxblFullTitle.Text = property.Name;
            this.IcUrls.ItemsSource = files;

            
            // Rows alternate by index: index 0 or 2 gets the separator colour, and index 1 or 3
            // gets white.
            this.GrdFullMode.Background = currentPropertyIndex % 2 == 0 ? SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE;
            
            this.GrdFullMode.Visibility = (!App.AppSettings.IsCompactProfile).ToVisibility();
            // Both grids read the same setting with opposite values, so only one mode is visible.
            this.GrdCompactMode.Visibility = App.AppSettings.IsCompactProfile.ToVisibility();
        }

        private  void TxblUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock Value is OnPreviewMouseLeftButtonDown.");

            try
            {
                // Only a TextBlock bound to a FileInput with a valid URL is opened; anything else
                // is ignored. Errors from Process.Start are logged and not rethrown.
                if (!(sender is TextBlock textBlock) || !(textBlock.DataContext is FileInput file) || !file.Url.IsValidUrl())
                    return;

                Process.Start(file.Url);
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open url", ex, SharedEnums.LogLevel.Error);
            }
        }
    }
}
