/*
 * Renders a read-only profile section with the fields of a student's single reference record. On
 * Loaded, LoadData goes through the property components in order and skips those not visible on
 * the profile. It maps each remaining component's property code to the matching reference-record
 * field, and uses the component's own student property value for any other code. Each value goes
 * through CreatePropertyControl to the inherited GeneratePropertyControl, and only non-null
 * controls are added to SpnProperties.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using Common.Extensions;
using Common.Shared;

namespace AdmissionsPlus.Views.Controls.PropertyControls {
    public partial class StudentReferenceInfoPropertyControl {
        /// <summary>
        /// Source of the reference record. The student or its record may be null, and then only the
        /// no-data panel is shown.
        /// </summary>
        private readonly Student _student;
        /// <summary>
        /// Property definitions held by reference; their order decides the order of the rows.
        /// </summary>
        private readonly List<PropertyComponent> _propertyComponents;

        /// <summary>
        /// Codes compared with the result of ToLowerTrim on each component's property code. The
        /// _TITLE suffix belongs only to the constant names, not their values, and any code not
        /// listed here takes the default branch.
        /// </summary>
        private const string NAME_TITLE                           = "name";
        private const string POSITION_TITLE                       = "position";
        private const string SCHOOL_TITLE                         = "school";
        private const string STRENGTH_TITLE                       = "strength";
        private const string WEAKNESS_TITLE                       = "weakness";
        private const string SPECIAL_NEED_TITLE                   = "special_need";
        private const string REFEREE_RELATIONSHIP_TITLE           = "referee_relationship";
        private const string FIRST_NAME_TITLE                     = "first_name";
        private const string LAST_NAME_TITLE                      = "last_name";
        private const string YOUR_PREFERRED_EMAIL_TITLE           = "your_preferred_email";
        private const string YOUR_PREFERRED_TELEPHONE_TITLE       = "your_preferred_telephone";
        private const string STUDENT_SUITABLE_TITLE               = "student_suitable";
        private const string COMPLETED_TITLE                      = "completed";
        private const string GRADES_CONFIRMED_TITLE               = "grades_confirmed";
        private const string CREATED_AT_TITLE                     = "created_at";
        private const string UPDATED_AT_TITLE                     = "updated_at";
        private const string TOKEN_TITLE                          = "token";
        private const string REASON_NOT_SUITABLE_TITLE            = "reason_not_suitable";
        private const string SCHOOL_OTHER_TITLE                   = "school_other";
        private const string SCHOOL_OUTSIDE_UK_TITLE              = "school_outside_uk";
        private const string ATTACHED_REFERENCE_TITLE             = "attached_reference";
        private const string COMPLETED_AT_TITLE                   = "completed_at";
        private const string SCHOOL_PRIVACY_POLICY_AGREED_TITLE   = "school_privacy_policy_agreed";
        private const string REGISTER_TERM_PRIVACY_TITLE          = "register_term_privacy";
        private const string SUBMITTED_AT_TITLE                   = "submitted_at";
        private const string CURRENTLY_AT_SCHOOL_OR_NURSERY_TITLE = "currently_at_school_or_nursery";
        private const string ATTACHED_REFERENCE_UPLOADED_AT_TITLE = "attached_reference_uploaded_at";
        
        /// <summary>
        /// Builds one row per visible component from the reference record. Exceptions are not
        /// caught here, so one thrown while building a row, including inside
        /// GeneratePropertyControl, propagates out of the Loaded handler.
        /// </summary>
        private void LoadData() {
            // The null-conditional covers both a null student and a student with no reference
            // record. In either case GrdNoData is shown and no rows are built.
            if (_student?.ReferenceRecord == null) {
                GrdNoData.Show();
                return;
            }          
            // Each visible component yields at most one row, and the order of the components is
            // the order of the rows.
            foreach (var propertyComponent in _propertyComponents) {
                if (!propertyComponent.SectionProperty.IsVisibleOnProfile) continue;

                // Each case reads one field from _student.ReferenceRecord and passes it as object,
                // leaving the handling of its type to GeneratePropertyControl.
                switch (propertyComponent.Property.Code.ToLowerTrim()) {
                    case NAME_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.Name);
                        continue;
                    case POSITION_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.Position);
                        continue;
                    case SCHOOL_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.School);
                        continue;
                    case STRENGTH_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.Strength);
                        continue;
                    case WEAKNESS_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.Weakness);
                        continue;
                    case SPECIAL_NEED_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.SpecialNeed);
                        continue;
                    case REFEREE_RELATIONSHIP_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.RefereeRelationship);
                        continue;
                    case FIRST_NAME_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.FirstName);
                        continue;
                    case LAST_NAME_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.LastName);
                        continue;
                    // The your_preferred_* codes map to PreferredEmail and PreferredTelephone. The
                    // code names and field names differ here, so both must be kept in step when
                    // either one changes.
                    case YOUR_PREFERRED_EMAIL_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.PreferredEmail);
                        continue;
                    case YOUR_PREFERRED_TELEPHONE_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.PreferredTelephone);
                        continue;
                    case STUDENT_SUITABLE_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsStudentSuitable);
                        continue;
                    case COMPLETED_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsCompleted);
                        continue;
                    case GRADES_CONFIRMED_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsGradesConfirmed);
                        continue;
                    case CREATED_AT_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.CreatedAt);
                        continue;
                    case UPDATED_AT_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.UpdatedAt);
                        continue;
                    case TOKEN_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.Token);
                        continue;
                    // reason_not_suitable maps to ReasonWhyNotSuitable, another place where the
                    // code and the field name differ.
                    case REASON_NOT_SUITABLE_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.ReasonWhyNotSuitable);
                        continue;
                    case SCHOOL_OTHER_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.SchoolOther);
                        continue;
                    case SCHOOL_OUTSIDE_UK_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.SchoolOutsideUk);
                        continue;
                    case ATTACHED_REFERENCE_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.AttachedReference);
                        continue;
                    case COMPLETED_AT_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.CompletedAt);
                        continue;
                    case SCHOOL_PRIVACY_POLICY_AGREED_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsSchoolPrivacyPolicyAgreed);
                        continue;
                    case REGISTER_TERM_PRIVACY_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsRegisterTermPrivacy);
                        continue;
                    case SUBMITTED_AT_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.SubmittedAt);
                        continue;
                    case CURRENTLY_AT_SCHOOL_OR_NURSERY_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsCurrentlyAtSchoolOrNursery);
                        continue;
                    case ATTACHED_REFERENCE_UPLOADED_AT_TITLE:
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.AttachedReferenceUploadedAt);
                        continue;
                    default:
                        // Codes with no fixed field use the component's own StudentProperty value.
                        // If the component has no StudentProperty, the row is generated with null.
                        CreatePropertyControl(propertyComponent, propertyComponent.StudentProperty?.Value);
                        continue;
                }
            }
        }

        /// <summary>
        /// A null result from GeneratePropertyControl adds no row; otherwise the control is
        /// appended to SpnProperties in call order.
        /// </summary>
        private void CreatePropertyControl(PropertyComponent propertyComponent, object value) {
            var control = GeneratePropertyControl(propertyComponent, value);
            if (control == null) return;

            SpnProperties.Children.Add(control);
        }


        /// <summary>
        /// Only stores the inputs and sets the column size and title width from shared constants.
        /// No rows exist until Loaded fires.
        /// </summary>
        public StudentReferenceInfoPropertyControl(Student student, List<PropertyComponent> propertyComponents) {
            InitializeComponent();
            ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            _student = student;
            _propertyComponents = propertyComponents;
        }
        
        /// <summary>
        /// Clears SpnProperties before LoadData so that each Loaded rebuilds the rows from the
        /// current record instead of appending a second copy.
        /// </summary>
        private void StudentReferenceInfoPropertyControl_OnLoaded(object sender, RoutedEventArgs e) {
            SpnProperties.Children.Clear();
            LoadData();
        }
        
    }
}
