/*
 * Shows one student property as a title and value pair. The value comes from the first entry whose
 * Code and Model match the given property and model after ToLowerTrim, or is an empty string when
 * none does.
 */
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#nullable enable
namespace AdmissionsPlus.Views.Controls
{
    public partial class StateExamResultsPropertyControl : PropertyControl
    {
        public StateExamResultsPropertyControl(
          Property property,
          List<StudentProperty> properties,
          string model = "Student")
        {
            this.InitializeComponent();
            this.ColumnSize = 3;
            // A null property leaves the XAML defaults in place; otherwise properties must not be
            // null.
            if (property == null)
                return;
            StudentProperty studentProperty = properties.FirstOrDefault<StudentProperty>((Func<StudentProperty, bool>) (p => p.Code.ToLowerTrim() == property.Code.ToLowerTrim() && p.Model.ToLowerTrim() == model.ToLowerTrim()));
            this.CdPropertyTitle.Width = new GridLength(320.0);
            this.TxblTitle.Text = property.Name;
            this.TxtValue.Text = studentProperty?.ValueData ?? string.Empty;
        }
    }
}
