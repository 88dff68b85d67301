/*
 * Builds a read-only profile block that lists a student's siblings, either current or former
 * depending on a constructor flag. On the first Loaded event it filters the siblings. For each one
 * it walks the visible property components and maps each property code to a fixed sibling field or
 * to a matching related-student value. It adds one generated control per property to the stack
 * panel, with a divider between consecutive siblings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for SiblingPropertyControl.xaml
    /// </summary>
    public partial class SiblingPropertyControl : PropertyControl
    {
        private readonly Student _student;
        private readonly List<PropertyComponent> _propertyComponents;
        /// <summary>
        /// True keeps siblings whose IsFormerStudent converts to false; false keeps only former
        /// students.
        /// </summary>
        private readonly bool _isCurrentSibling;
        /// <summary>
        /// Set on the first load so a repeated Loaded event does not append every row a second
        /// time.
        /// </summary>
        private bool _isDataLoaded;

        /// <summary>
        /// These are compared with the lower-cased, trimmed Property.Code; any other code falls
        /// through to the related-property lookup in the default branch.
        /// </summary>
        private const string FULL_NAME = "full_name";
        private const string YEAR_GROUP = "year_group";
        private const string FORM_GROUP = "form_group";
        private const string START_DATE = "sibling_start_date";
        private const string END_DATE = "sibling_end_date";
        private const string RELATIONSHIP = "sibling_relationship";

        public SiblingPropertyControl(Student student, List<PropertyComponent> propertyComponents, bool isCurrentSibling = true)
        {
            InitializeComponent();
            ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            _student = student;
            _propertyComponents = propertyComponents;
            _isCurrentSibling = isCurrentSibling;
        }

        private void LoadData()
        {
            try
            {
                // Only a null list shows the no-data grid; an empty list passes through, adds
                // nothing and leaves the grid hidden.
                if (_student.Siblings == null)
                {
                    GrdNoData.Show();
                    return;
                }

                // With _isCurrentSibling true, a sibling whose IsFormerStudent converts to false
                // gives false != true and is kept.
                var siblings = _student.Siblings.Where(s => s.IsFormerStudent.ToBoolean() != _isCurrentSibling).ToList();
                foreach (var student in siblings)
                {
                    // Rows follow the order of _propertyComponents, skipping any not flagged
                    // visible on the profile.
                    foreach (var propertyComponent in _propertyComponents.Where(propertyComponent => propertyComponent.SectionProperty.IsVisibleOnProfile))
                    {
                        switch (propertyComponent.Property.Code.ToLowerTrim())
                        {
                            case FULL_NAME:
                                CreatePropertyControl(propertyComponent, student.FullName);
                                break;
                            case YEAR_GROUP:
                                CreatePropertyControl(propertyComponent, student.YearGroup);
                                break;
                            case FORM_GROUP:
                                CreatePropertyControl(propertyComponent, student.FormGroup);
                                break;
                            case START_DATE:
                                CreatePropertyControl(propertyComponent, student.StartDate);
                                break;
                            case END_DATE:
                                CreatePropertyControl(propertyComponent, student.EndDate);
                                break;
                            case RELATIONSHIP:
                                CreatePropertyControl(propertyComponent, student.Relationship);
                                break;
                            default:
                                // The value is the first related property whose model id equals
                                // this sibling's AdmissionsPlusId; a null list or no match passes
                                // null to the generator.
                                var propertyValue = propertyComponent.RelatedStudentProperties?.FirstOrDefault(p =>
                                    p.AdmissionsPlusModelId == student.AdmissionsPlusId);
                                CreatePropertyControl(propertyComponent, propertyValue?.Value);
                                break;
                        }
                    }

                    // No divider follows the last sibling, so three siblings get dividers after
                    // the first and second only.
                    if (siblings.IndexOf(student) == siblings.Count - 1) continue;
                    SpnProperties.Children.Add(new System.Windows.Controls.Border
                    {
                        Height = 1,
                        Background = Common.Shared.SharedConstants.COLOR_PRIMARY,
                        CornerRadius = new CornerRadius(2),
                        Margin = new Thickness(32, 24, 32, 24),
                        HorizontalAlignment = HorizontalAlignment.Stretch
                    });
                    // The base class's property index is reset only when a divider is added, so
                    // the next sibling's properties are generated from index zero again.
                    CurrentPropertyIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining siblings, but rows already added stay in the
                // panel.
                Log.Event("Cannot generate sibling property control", ex);
            }
        }

        private void CreatePropertyControl(PropertyComponent propertyComponent, object? value)
        {
            // The base generator may return null, in which case the property gets no row.
            var control = GeneratePropertyControl(propertyComponent, value);
            if (control == null)
                return;
            SpnProperties.Children.Add(control);
        }

        private void SiblingPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isDataLoaded)
                return;
            _isDataLoaded = true;
            LoadData();
        }
    }
}
