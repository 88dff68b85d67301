/*
 * Draws a progress summary for a list of student sections in two grids. GrdContainer gets one bar
 * segment per section, placed side by side. GrdProgressStatus gets one row per section, showing
 * the name, a colon and the confirmation text. Each segment and each status line takes its look
 * from the section's IsConfirmed flag. GenerateUI reads ActualWidth, so it gives sensible sizes
 * only once the control has been laid out.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AdmissionsPlus.Models.Databases;
using Common.Controls;
using Common.Shared;

namespace AdmissionsPlus.Views.Controls
{
    public partial class ProgressStepControl
    {

        #region --- Functions ---

        /// <summary>
        /// Adds new column and row definitions and children on each call, without clearing what is
        /// already in either grid.
        /// </summary>
        public void GenerateUI(List<StudentSection> studentSections)
        {
            DataContext = studentSections;
            // Shares the width among the segments after taking off 2 units per gap, since each
            // inner edge has a 1-unit margin. The result is then clamped to 12..20. For example,
            // width 200 with 5 sections gives (200-8)/5 = 38.4, which becomes 20; width 60 gives
            // 10.4, which becomes 12.
            var min = (ActualWidth - (2 * (studentSections.Count - 1))) / studentSections.Count;
            if (min >= 20) min = 20;
            else if (min <= 12) min = 12;

            foreach (var studentSection in studentSections)
            {
                // One equal star column per section, so segment i sits in column i of the bar
                // grid.
                GrdContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });
                GrdProgressStatus.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
                // The position comes from IndexOf on the same list, and it is used as both the bar
                // column and the status row.
                var i = studentSections.IndexOf(studentSection);

                var border = new Border
                {
                    Width = min,
                    Height = 12,
                    Background = studentSection.IsConfirmed ? SharedConstants.COLOR_MAIN : SharedConstants.COLOR_BLOCK_PRESSED,
                    BorderBrush = studentSection.IsConfirmed ? SharedConstants.COLOR_MAIN : SharedConstants.COLOR_CHART_GRAY,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(0),
                    Margin = new Thickness(1,0,1,0)
                };
                // The first and last segments get rounded outer corners and no outer margin, so
                // the bar reads as one rounded strip.
                if (i == 0)
                {
                    border.CornerRadius = new CornerRadius(4,0,0,4);
                    border.Margin = new Thickness(0, 0, 1, 0);
                }
                else if (i == studentSections.Count-1)
                {
                    border.CornerRadius = new CornerRadius(0,4,4,0);
                    border.Margin = new Thickness(1, 0, 0, 0);
                }

                GrdContainer.Children.Add(border);
                Grid.SetColumn(border, i);

                var txblSection = new TextBlock
                {
                    Height = 32,
                    FontSize = 15,
                    Text = studentSection.SectionName,
                    Style = SharedConstants.STYLE_TEXT_BLOCK
                };

                var txblSeparator = new TextBlock
                {
                    Height = 32,
                    FontSize = 15,
                    Margin = new Thickness(16, 0, 16, 0),
                    Text = ":",
                    Style = SharedConstants.STYLE_TEXT_BLOCK
                };

                var txblProgressStatus = new TextBlock
                {
                    Height = 32,
                    FontSize = 15,
                    Text = studentSection.IsConfirmed ? "Confirmed" : "Not yet confirmed",
                    Foreground = studentSection.IsConfirmed ? SharedConstants.COLOR_GREEN : SharedConstants.COLOR_TEXT,
                    Opacity = studentSection.IsConfirmed ? 1 : 0.8,
                    Style = SharedConstants.STYLE_MEDIUM_TEXT_BLOCK
                };

                // The three text blocks of a section share row i and fill grid columns 0, 1 and 2.
                GrdProgressStatus.Children.Add(txblSection);
                Grid.SetColumn(txblSection, 0);
                Grid.SetRow(txblSection, i);

                GrdProgressStatus.Children.Add(txblSeparator);
                Grid.SetColumn(txblSeparator, 1);
                Grid.SetRow(txblSeparator, i);

                GrdProgressStatus.Children.Add(txblProgressStatus);
                Grid.SetColumn(txblProgressStatus, 2);
                Grid.SetRow(txblProgressStatus, i);
            }

        }

        #endregion


        #region --- Init ---

        public ProgressStepControl()
        {
            InitializeComponent();
        }

        #endregion


    }
}
