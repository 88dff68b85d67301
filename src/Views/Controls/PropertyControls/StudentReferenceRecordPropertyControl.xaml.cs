/*
 * Shows a student's reference record as property rows driven by configuration. On each Loaded
 * event the panel is cleared, and LoadData walks the supplied PropertyComponents in order,
 * skipping those not visible on the profile. It maps each property code to one ReferenceRecord
 * field, and codes with no case fall back to a matching related student property. Every row goes
 * through CreatePropertyControl, which asks the base GeneratePropertyControl for a control and
 * appends it to SpnProperties. When a record exists, a final tick-box row built from the student's
 * chosen courses is always added last.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using YamlDotNet.Serialization;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for StudentReferenceRecordPropertyControl.xaml
    /// </summary>
    public partial class StudentReferenceRecordPropertyControl : PropertyControl
    {
        #region Private Variables

        private readonly Student _student;
        private readonly List<PropertyComponent> _propertyComponents;
        /// <summary>
        /// Courses listed under the suitability question. The constructor guarantees this is never
        /// null.
        /// </summary>
        private readonly List<Course> _applicationFormCourses;

        #endregion

        #region Private Constants

        /// <summary>
        /// Case labels are written in lower snake case so they match Property.Code after
        /// ToLowerTrim. A new code must be added here in the same form.
        /// </summary>
        private const string NAME_TITLE = "name";
        private const string POSITION_TITLE = "position";
        private const string SCHOOL_TITLE = "school";
        private const string STRENGTH_TITLE = "strength";
        private const string WEAKNESS_TITLE = "weakness";
        private const string SPECIAL_NEED_TITLE = "special_need";
        private const string REFEREE_RELATIONSHIP_TITLE = "referee_relationship";
        private const string FIRST_NAME_TITLE = "first_name";
        private const string LAST_NAME_TITLE = "last_name";
        private const string YOUR_PREFERRED_EMAIL_TITLE = "your_preferred_email";
        private const string YOUR_PREFERRED_TELEPHONE_TITLE = "your_preferred_telephone";
        private const string STUDENT_SUITABLE_TITLE = "student_suitable";
        private const string COMPLETED_TITLE = "completed";
        private const string GRADES_CONFIRMED_TITLE = "grades_confirmed";
        private const string CREATED_AT_TITLE = "created_at";
        private const string UPDATED_AT_TITLE = "updated_at";
        private const string TOKEN_TITLE = "token";
        private const string REASON_NOT_SUITABLE_TITLE = "reason_not_suitable";
        private const string SCHOOL_OTHER_TITLE = "school_other";
        private const string SCHOOL_OUTSIDE_UK_TITLE = "school_outside_uk";
        private const string ATTACHED_REFERENCE_TITLE = "attached_reference";
        private const string COMPLETED_AT_TITLE = "completed_at";
        private const string SCHOOL_PRIVACY_POLICY_AGREED_TITLE = "school_privacy_policy_agreed";
        private const string REGISTER_TERM_PRIVACY_TITLE = "register_term_privacy";
        private const string SUBMITTED_AT_TITLE = "submitted_at";
        private const string CURRENTLY_AT_SCHOOL_OR_NURSERY_TITLE = "currently_at_school_or_nursery";
        private const string ATTACHED_REFERENCE_UPLOADED_AT_TITLE = "attached_reference_uploaded_at";
    
        #endregion

        #region Private Methods

        private void LoadData()
        {
            // Without a reference record nothing is built, not even the course row, and the
            // no-data grid is shown instead.
            if (_student?.ReferenceRecord == null)
            {
                GrdNoData.Show();

                return;
            }

            // Row order follows the order of _propertyComponents, not the order of the case labels
            // below.
            foreach (PropertyComponent propertyComponent in _propertyComponents)
            {
                // Hidden properties produce no row at all, rather than an empty one.
                if (!propertyComponent.SectionProperty.IsVisibleOnProfile)
                {
                    continue;
                }

                // Each configured component yields at most one row, chosen by Property.Code, so
                // duplicate codes in the list produce duplicate rows.
                switch (propertyComponent.Property.Code.ToLowerTrim())
                {
                    case NAME_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.Name);

                        break;

                    case POSITION_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.Position);

                        break;

                    case SCHOOL_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.School);

                        break;

                    case STRENGTH_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.Strength);

                        break;

                    case WEAKNESS_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.Weakness);

                        break;

                    case SPECIAL_NEED_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.SpecialNeed);

                        break;

                    case REFEREE_RELATIONSHIP_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.RefereeRelationship);

                        break;

                    case FIRST_NAME_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.FirstName);

                        break;

                    case LAST_NAME_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.LastName);

                        break;

                    case YOUR_PREFERRED_EMAIL_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.PreferredEmail);

                        break;

                    case YOUR_PREFERRED_TELEPHONE_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.PreferredTelephone);

                        break;

                    // IsStudentSuitable is turned into Yes or No text here, and the same flag is
                    // shown again in the tick-box course row added after the loop.
                    case STUDENT_SUITABLE_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsStudentSuitable.ToBoolean().ToYesNo());

                        break;

                    case COMPLETED_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsCompleted.ToBoolean().ToYesNo());

                        break;

                    case GRADES_CONFIRMED_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsGradesConfirmed.ToBoolean().ToYesNo());

                        break;

                    // Date fields such as CreatedAt are passed unformatted, so their display text
                    // depends on GeneratePropertyControl.
                    case CREATED_AT_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.CreatedAt);

                        break;

                    case UPDATED_AT_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.UpdatedAt);

                        break;

                    case TOKEN_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.Token);

                        break;

                    case REASON_NOT_SUITABLE_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.ReasonWhyNotSuitable);

                        break;

                    case SCHOOL_OTHER_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.SchoolOther);

                        break;

                    case SCHOOL_OUTSIDE_UK_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.SchoolOutsideUk);

                        break;

                    case ATTACHED_REFERENCE_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.AttachedReference);

                        break;

                    case COMPLETED_AT_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.CompletedAt);

                        break;

                    case SCHOOL_PRIVACY_POLICY_AGREED_TITLE:

                        // Unlike the three Yes/No cases above, these flag fields are passed as raw
                        // values, which leaves their formatting to GeneratePropertyControl.
                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsSchoolPrivacyPolicyAgreed);

                        break;

                    case REGISTER_TERM_PRIVACY_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsRegisterTermPrivacy);

                        break;

                    case SUBMITTED_AT_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.SubmittedAt);

                        break;

                    case CURRENTLY_AT_SCHOOL_OR_NURSERY_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.IsCurrentlyAtSchoolOrNursery);

                        break;

                    case ATTACHED_REFERENCE_UPLOADED_AT_TITLE:

                        CreatePropertyControl(propertyComponent, _student.ReferenceRecord.AttachedReferenceUploadedAt);

                        break;

                    // Any code without a case, such as a custom field, falls through to the
                    // student properties linked to this component.
                    default:

                        // Picks the first related property whose AdmissionsPlusModelId equals the
                        // record's AdmissionsPlusId. With ids 5 and 7 on the related list and 7 on
                        // the record, the second one's Value is used. If there is no list or no
                        // match, null is passed as the value.
                        StudentProperty studentProperty = propertyComponent.RelatedStudentProperties?.FirstOrDefault(p => p.AdmissionsPlusModelId == _student.ReferenceRecord.AdmissionsPlusId);

                        CreatePropertyControl(propertyComponent, studentProperty?.Value);

                        break;
                }
            }

            // Builds the label of the suitability row. With courses Maths and Art, the text is the
            // question line followed by two new lines, each indented by four spaces and a bullet
            // before the title. With no courses, only the question line remains.
            StringBuilder applicationFormCoursesStringBuilder = new StringBuilder();
            // A null LegalForename leaves the sentence starting with a space, since concatenation
            // treats null as empty.
            applicationFormCoursesStringBuilder.Append(_student.LegalForename + " has chosen these courses. Are these suitable?");

            foreach (Course course in _applicationFormCourses)
            {
                applicationFormCoursesStringBuilder.Append(Environment.NewLine + "    •  " + course.Title);
            }

            // This row is added outside the configured list, so IsVisibleOnProfile filtering does
            // not apply to it. Its code is student_suitable and its model is ReferenceRecord. The
            // stored value is the bool itself, while the value passed alongside is its Yes or No
            // text.
            CreatePropertyControl(new PropertyComponent
            {
                Property = new Property
                {
                    Type = "tick_box"
                },
                SectionProperty = new SectionProperty
                {
                    CustomName = applicationFormCoursesStringBuilder.ToString(),
                    Name = applicationFormCoursesStringBuilder.ToString(),
                    IsVisibleOnProfile = true,
                    Code = STUDENT_SUITABLE_TITLE,
                    Model = "ReferenceRecord"
                },
                StudentProperty = new StudentProperty
                {
                    Value =  _student.ReferenceRecord.IsStudentSuitable.ToBoolean()
                }
            }, _student.ReferenceRecord.IsStudentSuitable.ToBoolean().ToYesNo());
        }

        /// <summary>
        /// Shared by every row in LoadData. A null from GeneratePropertyControl means there is no
        /// control for that component, and the row is skipped without notice.
        /// </summary>
        private void CreatePropertyControl(PropertyComponent propertyComponent, object value)
        {
            PropertyControl propertyControl = GeneratePropertyControl(propertyComponent, value);

            if (propertyControl == null)
            {
                return;
            }

            SpnProperties.Children.Add(propertyControl);
        }

        #endregion

        #region Public Constructors

        public StudentReferenceRecordPropertyControl(Student student, List<PropertyComponent> propertyComponents, List<Course> applicationFormCourses)
        {
            InitializeComponent();
            // Takes the maximum column size and a fixed title column width, the same as the
            // reference control.
            ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);

            _student = student;
            _propertyComponents = propertyComponents;
            // A null course list becomes empty, so LoadData can loop over it without a check, and
            // the question line is still shown.
            _applicationFormCourses = applicationFormCourses ?? new List<Course>();
        }

        #endregion

        #region Event Functions

        /// <summary>
        /// Rows are built on Loaded, not in the constructor. Each Loaded raise clears SpnProperties
        /// before the rows are added again.
        /// </summary>
        private void StudentReferenceRecordPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            SpnProperties.Children.Clear();
            LoadData();
        }

        #endregion
    }
}
