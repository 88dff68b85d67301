/*
 * Builds a read-only view of a student's reference record, with one row per entry in a supplied
 * list of property definitions, or shows only GrdNoData when the record is missing. LoadData walks
 * the definitions in list order and matches the ToLowerTrim result of each Code against the code
 * constants. A matched code formats one ReferenceRecord field as text and shows it in a
 * single-value TextPropertyControl titled with the definition's Name. Any other code goes to
 * GenerateCustomizedControls, which picks a control class by the definition's Type and passes it
 * the student's own property list. Both paths take row indices from one counter that LoadData
 * resets to zero.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Views.Controls;
using Common.Extensions;

namespace AdmissionsPlus.Views.Controls
{
    /// <summary>
    /// This class is used for student Reference Record
    /// </summary>
    public partial class StudentReferenceRecordPropertyControl
    {
        /// <summary>
        /// Read by LoadData and GenerateCustomizedControls; LoadData's null-conditional check
        /// treats a null student like a missing record.
        /// </summary>
        private readonly Student _student;
        /// <summary>
        /// These definitions set the row order, the titles and, for unmatched codes, the Type that
        /// selects a control. The list reference is stored rather than copied, so changes made to
        /// the list before a load affect the rows that load builds.
        /// </summary>
        private readonly List<Property> _properties;
        /// <summary>
        /// Shared by CreatePropertyControl and GenerateCustomizedControls; each row takes the
        /// current value and then increments it, so indices run consecutively in the order rows are
        /// added.
        /// </summary>
        private int _currentPropertyIndex;


        #region Properties

        /// <summary>
        /// Codes recognized by LoadData, all lower-case with underscores. Each is compared with the
        /// ToLowerTrim result of a definition's Code, not the raw Code. A definition whose result
        /// matches none of them falls through to GenerateCustomizedControls instead of being
        /// skipped.
        /// </summary>
        public const string NAME = "name";
        public const string POSITION = "position";
        public const string SCHOOL = "school";
        public const string STRENGTH = "strength";
        public const string WEAKNESS = "weakness";
        public const string SPECIAL_NEED = "special_need";
        public const string REFEREE_RELATIONSHIP = "referee_relationship";
        public const string FIRST_NAME = "first_name";
        public const string LAST_NAME = "last_name";
        public const string YOUR_PREFERRED_EMAIL = "your_preferred_email";
        public const string YOUR_PREFERRED_TELEPHONE = "your_preferred_telephone";
        public const string STUDENT_SUITABLE = "student_suitable";
        public const string COMPLETED = "completed";
        public const string GRADES_CONFIRMED = "grades_confirmed";
        public const string CREATED_AT = "created_at";
        public const string UPDATED_AT = "updated_at";
        public const string TOKEN = "token";
        public const string REASON_NOT_SUITABLE = "reason_not_suitable";
        public const string SCHOOL_OTHER = "school_other";
        public const string SCHOOL_OUTSIDE_UK = "school_outside_uk";
        public const string ATTACHED_REFERENCE = "attached_reference";
        public const string COMPLETED_AT = "completed_at";
        public const string SCHOOL_PRIVACY_POLICY_AGREED = "school_privacy_policy_agreed";
        public const string REGISTER_TERM_PRIVACY = "register_term_privacy";
        public const string SUBMITTED_AT = "submitted_at";
        public const string CURRENTLY_AT_SCHOOL_OR_NURSERY = "currently_at_school_or_nursery";
        public const string ATTACHED_REFERENCE_UPLOADED_AT = "attached_reference_uploaded_at";
        #endregion

        /// <summary>
        /// Only stores its arguments; no rows exist until Loaded fires.
        /// </summary>
        public StudentReferenceRecordPropertyControl(Student student, List<Property> properties)
        {
            InitializeComponent();

            // Three columns, with the title column fixed at 320 device-independent units.
            ColumnSize = 3;
            CdPropertyTitle.Width = new GridLength(320);

            _student = student;
            _properties = properties;
        }

        /// <summary>
        /// Unlike the reference control, the clearing happens inside LoadData, so any call to
        /// LoadData rebuilds from an empty panel.
        /// </summary>
        private void StudentReferenceRecordPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Builds one read-only row per configured property. If Loaded fires again, the existing
        /// rows are cleared and built again.
        /// </summary>
        private void LoadData()
        {
            SpnProperties.Children.Clear();
            // Reset together with the clear so that numbering restarts at 0 instead of continuing
            // from the previous load.
            _currentPropertyIndex = 0;
            if (_student?.ReferenceRecord == null)
            {
                // No rows are added, and rows from an earlier load were already removed by the
                // clear above.
                GrdNoData.Show();
            }
            else
            {
                // When the record exists, _properties must not be null, because foreach enumerates
                // it directly. For example, codes name, school and a custom code give a Name row
                // at index 0, a School row at 1 and a custom control at 2. A code listed twice
                // gives two rows, and a record field with no matching definition is not shown.
                foreach (var property in _properties)
                {
                    // The switch compares the ToLowerTrim result, not the raw Code, with the
                    // constants; the row title always comes from property.Name, not from the code.
                    switch (property.Code.ToLowerTrim())
                    {
                        case NAME:

                            // Text fields pass straight through, so a null field gives a row whose
                            // value is null.
                            var nameProp = CreateStudentProperty(_student.ReferenceRecord.Name);
                            var nameControl = CreatePropertyControl(property.Name, nameProp);
                            SpnProperties.Children.Add(nameControl);

                            break;
                        case POSITION:

                            var positionProp = CreateStudentProperty(_student.ReferenceRecord.Position);
                            var positionControl = CreatePropertyControl(property.Name, positionProp);
                            SpnProperties.Children.Add(positionControl);

                            break;
                        case SCHOOL:

                            var schoolProp = CreateStudentProperty(_student.ReferenceRecord.School);
                            var schoolControl = CreatePropertyControl(property.Name, schoolProp);
                            SpnProperties.Children.Add(schoolControl);

                            break;
                        case STRENGTH:

                            var strengthProp = CreateStudentProperty(_student.ReferenceRecord.Strength);
                            var strengthControl = CreatePropertyControl(property.Name, strengthProp);
                            SpnProperties.Children.Add(strengthControl);

                            break;
                        case WEAKNESS:

                            var weaknessProp = CreateStudentProperty(_student.ReferenceRecord.Weakness);
                            var weaknessControl = CreatePropertyControl(property.Name, weaknessProp);
                            SpnProperties.Children.Add(weaknessControl);

                            break;
                        case SPECIAL_NEED:

                            var specialNeedProp = CreateStudentProperty(_student.ReferenceRecord.SpecialNeed);
                            var specialNeedControl = CreatePropertyControl(property.Name, specialNeedProp);
                            SpnProperties.Children.Add(specialNeedControl);

                            break;
                        case REFEREE_RELATIONSHIP:

                            var refereeRelationshipProp = CreateStudentProperty(_student.ReferenceRecord.RefereeRelationship);
                            var refereeRelationshipControl = CreatePropertyControl(property.Name, refereeRelationshipProp);
                            SpnProperties.Children.Add(refereeRelationshipControl);

                            break;
                        case FIRST_NAME:

                            var firstNameProp = CreateStudentProperty(_student.ReferenceRecord.FirstName);
                            var firstNameControl = CreatePropertyControl(property.Name, firstNameProp);
                            SpnProperties.Children.Add(firstNameControl);

                            break;
                        case LAST_NAME:

                            var lastNameProp = CreateStudentProperty(_student.ReferenceRecord.LastName);
                            var lastNameControl = CreatePropertyControl(property.Name, lastNameProp);
                            SpnProperties.Children.Add(lastNameControl);

                            break;
                        case YOUR_PREFERRED_EMAIL:

                            var preferredEmailProp = CreateStudentProperty(_student.ReferenceRecord.PreferredEmail);
                            var preferredEmailControl = CreatePropertyControl(property.Name, preferredEmailProp);
                            SpnProperties.Children.Add(preferredEmailControl);

                            break;
                        case YOUR_PREFERRED_TELEPHONE:

                            var telephoneProp = CreateStudentProperty(_student.ReferenceRecord.PreferredTelephone);
                            var telephoneControl = CreatePropertyControl(property.Name, telephoneProp);
                            SpnProperties.Children.Add(telephoneControl);

                            break;
                        case STUDENT_SUITABLE:

                            // FormatNullableBooleanValue shows both false and null as No, so an
                            // unanswered question looks the same as a negative answer.
                            var studentSuitableProp = CreateStudentProperty(FormatNullableBooleanValue(_student.ReferenceRecord.IsStudentSuitable));
                            var studentSuitableControl = CreatePropertyControl(property.Name, studentSuitableProp);
                            SpnProperties.Children.Add(studentSuitableControl);

                            break;

                        case COMPLETED:

                            // This row uses Completed or Incomplete rather than Yes or No, and a
                            // null flag counts as Incomplete.
                            var completedProp = CreateStudentProperty(_student.ReferenceRecord.IsCompleted.GetValueOrDefault() ? "Completed" : "Incomplete");
                            var completedControl = CreatePropertyControl(property.Name, completedProp);
                            SpnProperties.Children.Add(completedControl);

                            break;

                        case GRADES_CONFIRMED:

                            // Formatted inline the same way as FormatNullableBooleanValue, with
                            // null giving No.
                            var gradesConfirmedProp = CreateStudentProperty(_student.ReferenceRecord.IsGradesConfirmed.GetValueOrDefault() ? "Yes" : "No");
                            var gradesConfirmedControl = CreatePropertyControl(property.Name, gradesConfirmedProp);
                            SpnProperties.Children.Add(gradesConfirmedControl);

                            break;

                        case CREATED_AT:

                            // Two-digit day and month and a four-digit year, joined by hyphens.
                            // string.Format turns a null argument into an empty string, so a
                            // missing timestamp shows as blank.
                            var createdAtProp = CreateStudentProperty(string.Format("{0:dd-MM-yyyy}", _student.ReferenceRecord.CreatedAt));
                            var createdAtControl = CreatePropertyControl(property.Name, createdAtProp);
                            SpnProperties.Children.Add(createdAtControl);

                            break;

                        case UPDATED_AT:

                            // Same dd-MM-yyyy pattern and null handling as CreatedAt.
                            var updatedAtProp = CreateStudentProperty(string.Format("{0:dd-MM-yyyy}", _student.ReferenceRecord.UpdatedAt));
                            var updatedAtControl = CreatePropertyControl(property.Name, updatedAtProp);
                            SpnProperties.Children.Add(updatedAtControl);

                            break;

                        case TOKEN:

                            var tokenProp = CreateStudentProperty(_student.ReferenceRecord.Token);
                            var tokenControl = CreatePropertyControl(property.Name, tokenProp);
                            SpnProperties.Children.Add(tokenControl);

                            break;

                        case REASON_NOT_SUITABLE:

                            // Shown whatever the suitability answer is; a null reason leaves the
                            // row value null.
                            var reasonNotSuitableProp = CreateStudentProperty(_student.ReferenceRecord.ReasonWhyNotSuitable);
                            var reasonNotSuitableControl = CreatePropertyControl(property.Name, reasonNotSuitableProp);
                            SpnProperties.Children.Add(reasonNotSuitableControl);

                            break;

                        case SCHOOL_OTHER:

                            var schoolOtherProp = CreateStudentProperty(_student.ReferenceRecord.SchoolOther);
                            var schoolOtherControl = CreatePropertyControl(property.Name, schoolOtherProp);
                            SpnProperties.Children.Add(schoolOtherControl);

                            break;

                        case SCHOOL_OUTSIDE_UK:

                            var schoolOutsideUkProp = CreateStudentProperty(FormatNullableBooleanValue(_student.ReferenceRecord.SchoolOutsideUk));
                            var schoolOutsideUkControl = CreatePropertyControl(property.Name, schoolOutsideUkProp);
                            SpnProperties.Children.Add(schoolOutsideUkControl);

                            break;

                        case ATTACHED_REFERENCE:

                            // The attachment value is shown as plain text in a
                            // TextPropertyControl, not in one of the file controls used for custom
                            // types.
                            var attachedReferenceProp = CreateStudentProperty(_student.ReferenceRecord.AttachedReference);
                            var attachedReferenceControl = CreatePropertyControl(property.Name, attachedReferenceProp);
                            SpnProperties.Children.Add(attachedReferenceControl);

                            break;

                        case COMPLETED_AT:

                            // Same dd-MM-yyyy pattern as CreatedAt.
                            var completedAtProp = CreateStudentProperty(string.Format("{0:dd-MM-yyyy}", _student.ReferenceRecord.CompletedAt));
                            var completedAtControl = CreatePropertyControl(property.Name, completedAtProp);
                            SpnProperties.Children.Add(completedAtControl);

                            break;

                        case SCHOOL_PRIVACY_POLICY_AGREED:

                            var schoolPrivacyPolicyAgreedProp = CreateStudentProperty(FormatNullableBooleanValue(_student.ReferenceRecord.IsSchoolPrivacyPolicyAgreed));
                            var schoolPrivacyPolicyAgreedControl = CreatePropertyControl(property.Name, schoolPrivacyPolicyAgreedProp);
                            SpnProperties.Children.Add(schoolPrivacyPolicyAgreedControl);

                            break;

                        case REGISTER_TERM_PRIVACY:

                            var registerTermPrivacyProp = CreateStudentProperty(FormatNullableBooleanValue(_student.ReferenceRecord.IsRegisterTermPrivacy));
                            var registerTermPrivacyControl = CreatePropertyControl(property.Name, registerTermPrivacyProp);
                            SpnProperties.Children.Add(registerTermPrivacyControl);

                            break;

                        case SUBMITTED_AT:

                            // Plain {0} formatting shows this value in its type's default string
                            // form for the current culture, not in the dd-MM-yyyy pattern used for
                            // the other timestamps.
                            var submittedAtProp = CreateStudentProperty(string.Format("{0}", _student.ReferenceRecord.SubmittedAt));
                            var submittedAtControl = CreatePropertyControl(property.Name, submittedAtProp);
                            SpnProperties.Children.Add(submittedAtControl);

                            break;

                        case CURRENTLY_AT_SCHOOL_OR_NURSERY:

                            var currentlyAtSchoolOrNurseryProp = CreateStudentProperty(FormatNullableBooleanValue(_student.ReferenceRecord.IsCurrentlyAtSchoolOrNursery));
                            var currentlyAtSchoolOrNurseryControl = CreatePropertyControl(property.Name, currentlyAtSchoolOrNurseryProp);
                            SpnProperties.Children.Add(currentlyAtSchoolOrNurseryControl);

                            break;

                        case ATTACHED_REFERENCE_UPLOADED_AT:

                            // Same plain {0} formatting as SubmittedAt.
                            var attachedReferenceUploadedAtProp = CreateStudentProperty(string.Format("{0}", _student.ReferenceRecord.AttachedReferenceUploadedAt));
                            var attachedReferenceUploadedAtControl = CreatePropertyControl(property.Name, attachedReferenceUploadedAtProp);
                            SpnProperties.Children.Add(attachedReferenceUploadedAtControl);

                            break;


                        default:

                            // Unrecognized codes still produce a row: the definition's Type
                            // chooses the control, and the control is bound to the student's
                            // property list instead of a ReferenceRecord field.
                            GenerateCustomizedControls(property);

                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Generate Customized property controls and add them to Spn Data.
        /// </summary>
        /// <param name="property"></param>
        private void GenerateCustomizedControls(Property property)
        {
            // The ToLowerTrim result of Type is compared with three literal type names; any other
            // result gets a DefaultPropertyControl.
            var type = property.Type.ToLowerTrim();
            switch (type)
            {
                case "text":

                    // Unlike the fixed rows, this passes the definition itself and the full
                    // _student.Properties list, with ReferenceRecord as the model name. _student
                    // is non-null here because LoadData calls this method only after checking the
                    // record.
                    var textPropControl = new TextPropertyControl(
                        property,
                        _student.Properties,
                        _currentPropertyIndex++,
                        "ReferenceRecord"
                    );

                    SpnProperties.Children.Add(textPropControl);

                    break;

                case "file_input":

                    // Same arguments as the text case; only the control class differs.
                    var fileInputPropControl = new FileInputPropertyControl(
                        property,
                        _student.Properties,
                        _currentPropertyIndex++,
                        "ReferenceRecord"
                    );

                    SpnProperties.Children.Add(fileInputPropControl);

                    break;

                case "multiple_files_input":

                    // Same arguments again, for definitions whose type allows several files.
                    var multipleFilesInputControl = new MultipleFilesInputPropertyControl(
                        property,
                        _student.Properties,
                        _currentPropertyIndex++,
                        "ReferenceRecord"
                    );

                    SpnProperties.Children.Add(multipleFilesInputControl);

                    break;

                default:

                    // Fallback for every other type, so each unmatched definition still yields
                    // exactly one row and uses exactly one index.
                    var defaultPropControl = new DefaultPropertyControl(
                        property,
                        _student.Properties,
                        _currentPropertyIndex++,
                        "ReferenceRecord"
                    );

                    SpnProperties.Children.Add(defaultPropControl);

                    break;
            }
        }


        /// <summary>
        /// Format a nullable boolean to Yes or No
        /// </summary>
        /// <param name="nullableBooleanValue"></param>
        /// <returns></returns>
        private string FormatNullableBooleanValue(bool? nullableBooleanValue) =>
            nullableBooleanValue.GetValueOrDefault() ? "Yes" : "No";


        /// <summary>
        /// Create Text Property Control for reference record properties
        /// </summary>
        /// <param name="title"></param>
        /// <param name="studentProperty"></param>
        /// <returns></returns>
        private UIElement CreatePropertyControl(string title, StudentProperty studentProperty) => new TextPropertyControl(new Property { Name = title },
                                                                                                                                  new List<StudentProperty> { studentProperty },
                                                                                                                                  _currentPropertyIndex++,
                                                                                                                                  "ReferenceRecord");


        /// <summary>
        /// Create Student Reference Property
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private StudentProperty CreateStudentProperty(string value) =>
            new StudentProperty()
            {
                ValueData = value,
                Model = "ReferenceRecord",
            };

    }
}
