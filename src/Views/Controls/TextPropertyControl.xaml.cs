/*
 * Builds one row for a text-valued property in two layouts, a compact hinted text box and a full
 * title-and-value grid, and shows the layout the compact-profile setting asks for. The value is
 * the first entry in the list whose code and model match case-insensitively, or an empty string
 * when none does. A value that is a valid URL shows as a short file-name link whose Tag keeps the
 * full URL, which the click handler starts as a process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Common.Shared;
using MaterialDesignThemes.Wpf;

namespace AdmissionsPlus.Views.Controls
{
    public partial class TextPropertyControl
    {
        public TextPropertyControl(Property property, List<StudentProperty> properties, int currentPropertyIndex,
            string model = "Student")
        {
            InitializeComponent();

            ColumnSize = 1;

            var propertyValue = properties.FirstOrDefault(p =>
                p.Code.ToLowerTrim() == property.Code.ToLowerTrim() &&
                p.Model.ToLowerTrim() == model.ToLowerTrim())?.ValueData ?? string.Empty;

            // Full mode
            CdPropertyTitle.Width = new(320);

            // Compact mode
            HintAssist.SetHint(TxtCompactText, property.Name);
            // Compact mode shows the value passed through EscapeBlank, while full mode gets the
            // raw value.
            TxtCompactText.Text = propertyValue.EscapeBlank();

            // Full mode
            TxblFullTitle.Text = property.Name;
            TxtFullValue.Text = propertyValue;

            if (propertyValue.IsValidUrl())
            {
                TxtFullValue.Hide(false);
                // Tag keeps the full URL because Text shows only the shortened file name.
                TxblUrl.Tag = propertyValue;
                TxblUrl.Text = propertyValue.ToUrlFileName();
                TxblUrl.Show();
            }
            else
            {
                TxtFullValue.Show();
                TxblUrl.Hide(false);
            }

            // Rows alternate by index: 0, 2, 4 get the separator color and 1, 3, 5 get white.
            GrdFullMode.Background = currentPropertyIndex % 2 == 0
                ? SharedConstants.COLOR_SEPARATOR_BACKGROUND
                : SharedConstants.COLOR_WHITE;
            GrdFullMode.Visibility = (!App.AppSettings.IsCompactProfile).ToVisibility();
            GrdCompactMode.Visibility = App.AppSettings.IsCompactProfile.ToVisibility();
        }

        private void TxblUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock Value is OnPreviewMouseLeftButtonDown.");
            try
            {
                // The handler does nothing unless the sender is a TextBox with a non-blank Tag.
                if (sender is not TextBox row || row.Tag == null || row.Tag.ToString().IsNullOrWhiteSpace()) return;

                // Exceptions from starting the URL are caught and logged, so a failed open does
                // not reach the caller.
                Process.Start(row.Tag.ToString());
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open url", ex, SharedEnums.LogLevel.ERROR);
            }
        }

    }
}
