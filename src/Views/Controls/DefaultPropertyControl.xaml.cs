/*
 * Shows one stored student property as a titled row. It looks up the value by property code and
 * model, then fills both a compact field and a full-width row, and the compact-profile setting
 * decides which of the two is visible. When the value is a URL, the full row hides the plain text
 * and shows a link-style block instead. That block's Tag holds the raw address, and the mouse
 * handler passes it to Process.Start only if it parses as an absolute http or https URI.
 */
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Common.Shared;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#nullable enable
namespace AdmissionsPlus.Views.Controls
{
    public partial class DefaultPropertyControl : PropertyControl
    {
        public DefaultPropertyControl(
          Property property,
          List<StudentProperty> properties,
          int currentPropertyIndex,
          string model = "Student")
        {
            this.InitializeComponent();
            this.ColumnSize = 1;
            // With no property the control keeps its XAML defaults and column size. Past this
            // point properties must be non-null, since FirstOrDefault rejects a null source.
            if (property == null)
                return;
            // Both sides of the Code and Model comparisons go through ToLowerTrim. The first match
            // supplies the value, and no match gives an empty string.
            string data = properties.FirstOrDefault<StudentProperty>((Func<StudentProperty, bool>) (p => p.Code.ToLowerTrim() == property.Code.ToLowerTrim() && p.Model.ToLowerTrim() == model.ToLowerTrim()))?.ValueData ?? string.Empty;
            HintAssist.SetHint((DependencyObject) this.TxtCompactDefault, (object) property.Name);
            this.CdPropertyTitle.Width = new GridLength(320.0);
            this.TxtCompactDefault.Text = data.EscapeBlank();
            this.TxblFullTitle.Text = property.Name;
            this.TxtFullValue.Text = data;
            if (data.IsValidUrl())
            {
                this.TxtFullValue.Hide(false);
                // Tag keeps the full address for the click handler, while the visible text is only
                // ToUrlFileName's form of it.
                this.TxblUrl.Tag = (object) data;
                this.TxblUrl.Text = data.ToUrlFileName();
                this.TxblUrl.Show();
            }
            else
            {
                this.TxtFullValue.Show();
                this.TxblUrl.Hide(false);
            }
            // Even indexes get the separator colour and odd ones white, so rows 0, 1, 2 come out
            // separator, white, separator.
            this.GrdFullMode.Background = currentPropertyIndex % 2 == 0 ? (Brush) SharedConstants.COLOR_SEPARATOR_BACKGROUND : (Brush) SharedConstants.COLOR_WHITE;
            this.GrdFullMode.Visibility = (!App.AppSettings.IsCompactProfile).ToVisibility(false);
            this.GrdCompactMode.Visibility = App.AppSettings.IsCompactProfile.ToVisibility(false);
        }

        private void TxblUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock Value is OnPreviewMouseLeftButtonDown.");
            try
            {
                if (!(sender is TextBox textBox) || textBox.Tag == null || textBox.Tag.ToString().IsNullOrWhiteSpace())
                    return;
                // Relative addresses and schemes other than http or https return quietly, and any
                // exception from Process.Start is logged rather than rethrown.
                if (!Uri.TryCreate(textBox.Tag.ToString(), UriKind.Absolute, out Uri? uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    return;
                Process.Start(uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open url", ex, SharedEnums.LogLevel.Error);
            }
        }
    }
}
