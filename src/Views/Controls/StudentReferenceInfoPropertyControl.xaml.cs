/*
 * Builds a read-only list of rows describing a student's reference record. Each time the control
 * loads, it clears the panel, restarts the row counter and walks the supplied properties in order.
 * A property whose code matches one of the constants is shown from the matching ReferenceRecord
 * field, formatted as text and wrapped in a synthetic StudentProperty. Any other code goes to a
 * control chosen by the property's type, which takes its value from the student's stored
 * properties under the "ReferenceRecord" model. Every row takes the next index from one shared
 * counter.
 */
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Views.Sections.MyReferences;
using System;
using System.Collections.Generic;
using Common.Extensions;

namespace AdmissionsPlus.Views.Controls
{
    /// <summary>
    /// Interaction logic for StudentReferenceInfoPropertyControl.xaml
    /// </summary>
    public partial class StudentReferenceInfoPropertyControl : PropertyControl
    {
        #region Class Members

        /// <summary>
        /// Student whose ReferenceRecord and Properties supply every row value. When it is null,
        /// only the no-data panel is shown.
        /// </summary>
        private readonly Student _student;
        /// <summary>
        /// Properties to render, in display order. Each one yields exactly one row, so a duplicated
        /// code gives two rows.
        /// </summary>
        private readonly List<Property> _properties;

        /// <summary>
        /// Row index given to each created control. CreatePropertyControl and
        /// GenerateCustomizedControls both post-increment it, so the first row gets 0 and the next
        /// gets 1. It is reset on every load.
        /// </summary>
        private int _currentPropertyIndex = 0;

        #endregion

        #region Properties

        /// <summary>
        /// Codes recognised by LoadData. They are compared with property.Code after ToLowerTrim, so
        /// they are kept in lower case. A code not listed here falls through to
        /// GenerateCustomizedControls.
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

        #region Constructors

        /// <summary>
        /// Only stores the inputs. Rows are built in the Loaded handler, so nothing appears until
        /// the control is loaded.
        /// </summary>
        public StudentReferenceInfoPropertyControl(Student student, List<Property> properties)
        {
            InitializeComponent();
            ColumnSize = 3;
            CdPropertyTitle.Width = new System.Windows.GridLength(320);
            _student = student;
            _properties = properties;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is removed and added
        /// again. Clearing the panel and resetting the counter first keeps rows from being
        /// duplicated and restarts the indices at 0.
        /// </summary>
        private void StudentReferenceInfoPropertyControl_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SpnProperties.Children.Clear();
            _currentPropertyIndex = 0;
            LoadData();
        }

        #endregion

        #region Data Utils

        private void LoadData()
        {
            // Covers both a null student and a student without a reference record; the properties
            // are not examined then. An empty property list instead leaves the panel empty and
            // does not show GrdNoData.
            if (_student?.ReferenceRecord == null)
            {
                GrdNoData.Show();
                return;
            }

            foreach (var property in _properties)
            {
                // Dispatches on the code. The order of rows follows _properties, not the order of
                // these cases, because each row is added to the panel as soon as it is built.
                switch (property.Code.ToLowerTrim())
                {
                    // Plain text fields are passed through unchanged, so a null field becomes a
                    // StudentProperty whose ValueData is null.
                    case NAME:
                        var studentItem = CreateStudentProperty(_student.ReferenceRecord.Name);
                        var item = CreatePropertyControl(property.Name, studentItem);
                        SpnProperties.Children.Add(item);
                        break;
                    case POSITION:
                        var positionItem = CreateStudentProperty(_student.ReferenceRecord.Position);
                        var itemPosition = CreatePropertyControl(property.Name, positionItem);
                        SpnProperties.Children.Add(itemPosition);
                        break;
                    case SCHOOL:
                        var schoolItem = CreateStudentProperty(_student.ReferenceRecord.School);
                        var itemSchool = CreatePropertyControl(property.Name, schoolItem);
                        SpnProperties.Children.Add(itemSchool);
                        break;
                    case STRENGTH:
                        var strengthItem = CreateStudentProperty(_student.ReferenceRecord.Strength);
                        var itemStrength = CreatePropertyControl(property.Name, strengthItem);
                        SpnProperties.Children.Add(itemStrength);
                        break;
                    case WEAKNESS:
                        var weaknessItem = CreateStudentProperty(_student.ReferenceRecord.Weakness);
                        var itemWeakness = CreatePropertyControl(property.Name, weaknessItem);
                        SpnProperties.Children.Add(itemWeakness);
                        break;
                    case SPECIAL_NEED:
                        var specialNeedItem = CreateStudentProperty(_student.ReferenceRecord.SpecialNeed);
                        var itemSpecialNeed = CreatePropertyControl(property.Name, specialNeedItem);
                        SpnProperties.Children.Add(itemSpecialNeed);
                        break;
                    case REFEREE_RELATIONSHIP:
                        var refereeItem = CreateStudentProperty(_student.ReferenceRecord.RefereeRelationship);
                        var itemRefereeItem = CreatePropertyControl(property.Name, refereeItem);
                        SpnProperties.Children.Add(itemRefereeItem);
                        break;
                    case FIRST_NAME:
                        var firstNameItem = CreateStudentProperty(_student.ReferenceRecord.FirstName);
                        var itemFirstName = CreatePropertyControl(property.Name, firstNameItem);
                        SpnProperties.Children.Add(itemFirstName);
                        break;
                    case LAST_NAME:
                        var lastNameItem = CreateStudentProperty(_student.ReferenceRecord.LastName);
                        var itemLastName = CreatePropertyControl(property.Name, lastNameItem);
                        SpnProperties.Children.Add(itemLastName);
                        break;
                    case YOUR_PREFERRED_EMAIL:
                        var preferredEmailItem = CreateStudentProperty(_student.ReferenceRecord.PreferredEmail);
                        var itemPreferredEmail = CreatePropertyControl(property.Name, preferredEmailItem);
                        SpnProperties.Children.Add(itemPreferredEmail);
                        break;
                    case YOUR_PREFERRED_TELEPHONE:
                        var preferredPhoneItem = CreateStudentProperty(_student.ReferenceRecord.PreferredTelephone);
                        var itemPreferredPhone = CreatePropertyControl(property.Name, preferredPhoneItem);
                        SpnProperties.Children.Add(itemPreferredPhone);
                        break;
                    case STUDENT_SUITABLE:
                        // Nullable flags go through FormatNullableBooleanValue, so null and false
                        // both display "No".
                        var studentSuitableItem = CreateStudentProperty(FormatNullableBooleanValue(_student.ReferenceRecord.IsStudentSuitable));
                        var itemStudentSuitable = CreatePropertyControl(property.Name, studentSuitableItem);
                        SpnProperties.Children.Add(itemStudentSuitable);
                        break;
                    case COMPLETED:
                        // Compares with true, so a null flag and a false flag both show
                        // "Incomplete". Only true shows "Completed".
                        var completedItem = CreateStudentProperty(_student.ReferenceRecord.IsCompleted == true ? "Completed" : "Incomplete");
                        var itemCompleted = CreatePropertyControl(property.Name, completedItem);
                        SpnProperties.Children.Add(itemCompleted);
                        break;
                    case GRADES_CONFIRMED:
                        // Written inline rather than through FormatNullableBooleanValue, but with
                        // the same result: only true gives "Yes".
                        var gradesConfirmedItem = CreateStudentProperty(_student.ReferenceRecord.IsGradesConfirmed == true ? "Yes" : "No");
                        var itemGradesConfirmed = CreatePropertyControl(property.Name, gradesConfirmedItem);
                        SpnProperties.Children.Add(itemGradesConfirmed);
                        break;
                    case CREATED_AT:
                        // Formatted as a two-digit day, a two-digit month and a four-digit year
                        // joined by hyphens. A null value formats as empty text.
                        var createdAtItem = CreateStudentProperty($"{_student.ReferenceRecord.CreatedAt:dd-MM-yyyy}");
                        var itemCreatedAt = CreatePropertyControl(property.Name, createdAtItem);
                        SpnProperties.Children.Add(itemCreatedAt);
                        break;
                    case UPDATED_AT:
                        var updatedAtItem = CreateStudentProperty($"{_student.ReferenceRecord.UpdatedAt:dd-MM-yyyy}");
                        var itemUpdatedAt = CreatePropertyControl(property.Name, updatedAtItem);
                        SpnProperties.Children.Add(itemUpdatedAt);
                        break;
                    case TOKEN:
                        var tokenItem = CreateStudentProperty(_student.ReferenceRecord.Token);
                        var itemToken = CreatePropertyControl(property.Name, tokenItem);
                        SpnProperties.Children.Add(itemToken);
                        break;
                    case REASON_NOT_SUITABLE:
                        var reasonNotSuitableItem = CreateStudentProperty(_student.ReferenceRecord.ReasonWhyNotSuitable);
                        var itemReasonNotSuitable = CreatePropertyControl(property.Name, reasonNotSuitableItem);
                        SpnProperties.Children.Add(itemReasonNotSuitable);
                        break;
                    case SCHOOL_OTHER:
                        var schoolOtherItem = CreateStudentProperty(_student.ReferenceRecord.SchoolOther);
                        var itemSchoolOther = CreatePropertyControl(property.Name, schoolOtherItem);
                        SpnProperties.Children.Add(itemSchoolOther);
                        break;
                    case SCHOOL_OUTSIDE_UK:
                        // Like the suitability flag, an unanswered value shows "No".
                        var schoolOutSideUkItem = CreateStudentProperty(FormatNullableBooleanValue(_student.ReferenceRecord.SchoolOutsideUk));
                        var itemSchoolOutsideUk = CreatePropertyControl(property.Name, schoolOutSideUkItem);
                        SpnProperties.Children.Add(itemSchoolOutsideUk);
                        break;
                    case ATTACHED_REFERENCE:
                        var attachedReferenceItem = CreateStudentProperty(_student.ReferenceRecord.AttachedReference);
                        var itemAttachedReference = CreatePropertyControl(property.Name, attachedReferenceItem);
                        SpnProperties.Children.Add(itemAttachedReference);
                        break;
                    case COMPLETED_AT:
                        // Uses the same day-month-year pattern as the creation and update times.
                        var completedAtItem = CreateStudentProperty($"{_student.ReferenceRecord.CompletedAt:dd-MM-yyyy}");
                        var itemCompletedAt = CreatePropertyControl(property.Name, completedAtItem);
                        SpnProperties.Children.Add(itemCompletedAt);
                        break;
                    case SCHOOL_PRIVACY_POLICY_AGREED:
                        var isSchoolPrivacyPolicyAgreedItem = CreateStudentProperty(FormatNullableBooleanValue(_student.ReferenceRecord.IsSchoolPrivacyPolicyAgreed));
                        var itemIsSchoolPrivacyPolicyAgreed = CreatePropertyControl(property.Name, isSchoolPrivacyPolicyAgreedItem);
                        SpnProperties.Children.Add(itemIsSchoolPrivacyPolicyAgreed);
                        break;
                    case REGISTER_TERM_PRIVACY:
                        var isRegisterTermPrivacyItem = CreateStudentProperty(FormatNullableBooleanValue(_student.ReferenceRecord.IsRegisterTermPrivacy));
                        var itemIsRegisterTermPrivacy = CreatePropertyControl(property.Name, isRegisterTermPrivacyItem);
                        SpnProperties.Children.Add(itemIsRegisterTermPrivacy);
                        break;
                    case SUBMITTED_AT:
                        // Unlike the other timestamps, this uses the value's default string form,
                        // so its format follows the current culture. If the value is a DateTime,
                        // the time is included. A null value gives empty text.
                        var submittedAtItem = CreateStudentProperty(string.Format("{0}", _student.ReferenceRecord.SubmittedAt));
                        var itemSubmittedAt = CreatePropertyControl(property.Name, submittedAtItem);
                        SpnProperties.Children.Add(itemSubmittedAt);
                        break;
                    case CURRENTLY_AT_SCHOOL_OR_NURSERY:
                        var isCurrentlyAtSchoolOrNurseryItem = CreateStudentProperty(FormatNullableBooleanValue(_student.ReferenceRecord.IsCurrentlyAtSchoolOrNursery));
                        var itemIsCurrentlyAtSchoolOrNursery = CreatePropertyControl(property.Name, isCurrentlyAtSchoolOrNurseryItem);
                        SpnProperties.Children.Add(itemIsCurrentlyAtSchoolOrNursery);
                        break;
                    case ATTACHED_REFERENCE_UPLOADED_AT:
                        // Uses the same default string form as the submission time, not the fixed
                        // day-month-year pattern.
                        var attachedReferenceUploadedAtItem = CreateStudentProperty(string.Format("{0}", _student.ReferenceRecord.AttachedReferenceUploadedAt));
                        var itemAttachedReferenceUploadedAt = CreatePropertyControl(property.Name, attachedReferenceUploadedAtItem);
                        SpnProperties.Children.Add(itemAttachedReferenceUploadedAt);
                        break;
                    default:
                        // Codes not listed above are rendered according to the property's type,
                        // from the student's stored properties.
                        GenerateCustomizedControls(property);
                        break;
                }
            }
        }

        /// <summary>
        /// Creates the control for a property outside the fixed reference fields. The type after
        /// ToLowerTrim selects the text, file-input or multiple-files control. Anything else,
        /// including an unknown type, gets DefaultPropertyControl. Each control receives the full
        /// _student.Properties list and the model "ReferenceRecord" and picks its own entry;
        /// FileInputPropertyControl, for instance, takes the entry whose code and model both match.
        /// </summary>
        private void GenerateCustomizedControls(Property property)
        {
            switch (property.Type.ToLowerTrim())
            {
                case "text":
                    // The shared counter is incremented here too, so these rows continue the same
                    // index sequence as the fixed-field rows.
                    var textPropertyControl = new TextPropertyControl(property, _student.Properties, _currentPropertyIndex++,
                        "ReferenceRecord");
                    SpnProperties.Children.Add(textPropertyControl);
                    break;
                case "file_input":
                    var fileInputPropertyControl = new FileInputPropertyControl(property, _student.Properties, _currentPropertyIndex++,
                        "ReferenceRecord");
                    SpnProperties.Children.Add(fileInputPropertyControl);
                    break;
                case "multiple_files_input":
                    var multipleFilesInputPropertyControl = new MultipleFilesInputPropertyControl(property, _student.Properties, _currentPropertyIndex++,
                        "ReferenceRecord");
                    SpnProperties.Children.Add(multipleFilesInputPropertyControl);
                    break;
                default:
                    var defaultPropertyControl = new DefaultPropertyControl(property, _student.Properties, _currentPropertyIndex++,
                        "ReferenceRecord");
                    SpnProperties.Children.Add(defaultPropertyControl);
                    break;
            }
        }

        /// <summary>
        /// Maps a tri-state flag to display text: true gives "Yes", while false and null both give
        /// "No". An unanswered question therefore looks the same as a negative answer.
        /// </summary>
        private string FormatNullableBooleanValue(bool? nullableBooleanValue)
        {
            return nullableBooleanValue == true ? "Yes" : "No";
        }

        /// <summary>
        /// Wraps one value that is already formatted as a TextPropertyControl row. The Property
        /// carries only the display title, and the list holds just the given StudentProperty. Each
        /// call uses up the next row index.
        /// </summary>
        private System.Windows.UIElement CreatePropertyControl(string title, StudentProperty studentProperty)
        {
            return new TextPropertyControl(new Property()
            {
                Name = title
            }, new List<StudentProperty>() { studentProperty }, _currentPropertyIndex++, "ReferenceRecord");
        }

        /// <summary>
        /// Builds a StudentProperty that holds an already formatted value under the
        /// "ReferenceRecord" model. Its Code is not set.
        /// </summary>
        private StudentProperty CreateStudentProperty(string value)
        {
            return new StudentProperty()
            {
                ValueData = value,
                Model = "ReferenceRecord"
            };
        }

        #endregion
    }
}
