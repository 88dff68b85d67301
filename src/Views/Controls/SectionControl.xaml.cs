/*
 * Shows one enrolment section for a student: a numbered title, a confirm status, and a grid of
 * property controls. The constructor finds the student's StudentSection for this section code, or
 * makes a new one. On Loaded, LoadData fills the header and calls GenerateUI. GenerateUI builds
 * its controls only once. It gives some known Model/Name or Code pairs a single dedicated control.
 * For every other section it makes one control per visible property component, chosen by the
 * property type. UpdateControlPosition places each control and starts a new row when the next one
 * would not fit. The editing toggle turns editing on or off for all of the student's grade
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Views.Controls.PropertyControls;
using AdmissionsPlus.Views.Dialogs;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Shared;
using MaterialDesignThemes.Wpf;
using Telerik.Windows.Controls;

namespace AdmissionsPlus.Views.Controls
{
    public partial class SectionControl   
    {

        #region --- Variables ---

        /// <summary>
        /// Number of grid columns that controls flow across; the constructor sets it to 1.
        /// </summary>
        private readonly int _maxColumns;
        private readonly Student _student;
        private readonly Section _section;
        /// <summary>
        /// Either the student's matching entry from Sections or a new StudentSection. The new one
        /// is never added to _student.Sections.
        /// </summary>
        private readonly StudentSection _studentSection;
        /// <summary>
        /// Set only after a build succeeds, so repeated Loaded events don't rebuild the grid.
        /// </summary>
        private bool _isGenerated;
        /// <summary>
        /// Built with Clone from the dialog view model's courses. Only the Reference Record control
        /// receives it.
        /// </summary>
        private readonly List<Course> _applicationFormCourses;

        #endregion


        #region --- Functions ---

        /// <summary>
        /// Runs on each Loaded event. The header and confirm status are refreshed every time, while
        /// GenerateUI returns at once after its first success.
        /// </summary>
        private void LoadData()
        {
            // A CustomName that is null, empty or whitespace falls back to Name. The title then
            // reads like "3.  Name".
            var sectionName = _section.CustomName.IsNotNullOrWhiteSpace() ? _section.CustomName : _section.Name;
            TxblSectionName.Text = $"{_section.Sequence}.  {sectionName}";
            TxblSectionName.Tag = _section.Code;
            UpdateConfirmButton();

            GenerateUI();
        }

        private void GenerateUI()
        {
            if (_isGenerated) return;

            try
            {
                // Clears children, rows and columns, so a retry after a failed build starts from
                // an empty grid.
                GrdProperties.Children.Clear();
                GrdProperties.RowDefinitions.Clear();
                GrdProperties.ColumnDefinitions.Clear();
                var currentRow = 0;
                var currentColumn = 0;
                var order = 0;

                // Row 0 always exists; UpdateControlPosition adds any later rows.
                GrdProperties.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                for (var i = 0; i < _maxColumns; i++)
                {
                    GrdProperties.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });
                }

                // Makes sure the student's Properties list is never null from here on.
                _student.Properties ??= new List<StudentProperty>();

                // The special cases are checked in order and the first match wins. Each one adds
                // one dedicated control, marks the build done and returns, so the generic property
                // loop never runs. Apart from the Reference Info case, the comparisons use exact,
                // case-sensitive string equality.
                if (_section.Model == "Student" && _section.Code == "proof_of_grades")
                {
                    var proofOfGradesPropertyControl = new ProofOfGradesPropertyControl(_student);
                    GrdProperties.Children.Add(proofOfGradesPropertyControl);
                    UpdateControlPosition(proofOfGradesPropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                if (_section.Model == "Student" && _section.Code == "grades")
                {
                    // Grade sections show the editing toggle and hide the confirm button.
                    SpnEditing.Show();
                    BtnConfirm.Hide(false);
                    var gradeResultPropertyControl = new GradeResultPropertyControl();
                    GrdProperties.Children.Add(gradeResultPropertyControl);
                    if(_student.GradeResults.IsNotEmpty())
                    {
                        // The toggle starts checked only when there are grade results and every
                        // one of them already allows editing.
                        if (_student.GradeResults.All(gr => gr.IsEditingEnabled))
                            TglEditing.Check();
                    }
                    UpdateControlPosition(gradeResultPropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                // The student's own Phones section; a contact's section of that name is not this one.
                if (_section.Model == "Student" && _section.Name == "Phones")
                {
                    SpnEditing.Hide(false);
                    BtnConfirm.Hide(false);
                    var personPhonePropertyControl = new TelephonePropertyControl(_student, _section);
                    GrdProperties.Children.Add(personPhonePropertyControl);
                    UpdateControlPosition(personPhonePropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                if (_section.Model == "Student" && _section.Code == "uploaded_documents")
                {
                    var uploadedDocumentsPropertyControl = new UploadedDocumentsPropertyControl(_student, _section);
                    GrdProperties.Children.Add(uploadedDocumentsPropertyControl);
                    UpdateControlPosition(uploadedDocumentsPropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                if (_section.Model == "School" && _section.Name == "School History")
                {
                    var schoolHistoryPropertyControl = new SchoolHistoryPropertyControl(_student);
                    GrdProperties.Children.Add(schoolHistoryPropertyControl);
                    UpdateControlPosition(schoolHistoryPropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                if (_section.Model == "Guardian" && _section.Name == "Parent/Carer contact details")
                {
                    var guardianPropertyControl = new GuardianPropertyControl(_student, _section.PropertyComponents, isMainContacts: true);
                    GrdProperties.Children.Add(guardianPropertyControl);
                    UpdateControlPosition(guardianPropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                if (_section.Model == "OtherGuardian" && _section.Name == "Additional Contact Basic Details")
                {
                    var guardianPropertyControl = new GuardianPropertyControl(_student, _section.PropertyComponents, isMainContacts: false);
                    GrdProperties.Children.Add(guardianPropertyControl);
                    UpdateControlPosition(guardianPropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                if (_section.Model == "Sibling" && _section.Name == "Current Siblings")
                {
                    var siblingPropertyControl = new SiblingPropertyControl(_student, _section.PropertyComponents, isCurrentSibling: true);
                    GrdProperties.Children.Add(siblingPropertyControl);
                    UpdateControlPosition(siblingPropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                if (_section.Model == "Sibling" && _section.Name == "Former Siblings")
                {
                    var siblingPropertyControl = new SiblingPropertyControl(_student, _section.PropertyComponents, isCurrentSibling: false);
                    GrdProperties.Children.Add(siblingPropertyControl);
                    UpdateControlPosition(siblingPropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                if (_section.Model == "Reference" && _section.Name == "Reference")
                {
                    var studentReferencePropertyControl = new StudentReferencePropertyControl(_student, _section.PropertyComponents);
                    GrdProperties.Children.Add(studentReferencePropertyControl);
                    UpdateControlPosition(studentReferencePropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                if (_section.Model == "ReferenceRecord" && _section.Name == "Reference Record")
                {
                    var studentReferencePropertyControl = new StudentReferenceRecordPropertyControl(_student, _section.PropertyComponents, _applicationFormCourses);
                    GrdProperties.Children.Add(studentReferencePropertyControl);
                    UpdateControlPosition(studentReferencePropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                // Matches the model after ToLowerTrimSpaces on both sides, so case and spacing
                // differences in Model still match here. The name must still match exactly.
                if (_section.Model.ToLowerTrimSpaces() == "ReferenceRecord".ToLowerTrimSpaces() && _section.Name == "Reference Info")
                {
                    var studentReferencePropertyControl = new StudentReferenceInfoPropertyControl(_student, _section.PropertyComponents);
                    GrdProperties.Children.Add(studentReferencePropertyControl);
                    UpdateControlPosition(studentReferencePropertyControl, ref currentRow, ref currentColumn);
                    _isGenerated = true;
                    return;
                }

                // Controls are added in ascending Position order, and that order decides where
                // each one lands in the grid.
                foreach (var propertyComponent in _section.PropertyComponents.OrderBy(p => p.Position))
                {
                    if (!propertyComponent.SectionProperty.IsVisibleOnProfile) continue;

                    // The avatar property is left out of the profile grid.
                    if (propertyComponent.Property?.Code == "avatar") continue;

                    // A null Property makes the switch value null, so that component falls to the
                    // default control.
                    switch (propertyComponent.Property?.Type.ToLowerTrim())
                    {
                        case "text":
                            // order rises by one for each control that takes it.
                            // StateExamResultsPropertyControl takes no order and does not advance
                            // it. For example, text, state_exam_results, number gives orders 0,
                            // none and 1.
                            var singleLineTextPropertyControl = new SingleLineTextPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(singleLineTextPropertyControl);
                            UpdateControlPosition(singleLineTextPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "number":
                            var numericPropertyControl = new NumericPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(numericPropertyControl);
                            UpdateControlPosition(numericPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "currency":
                            var currencyPropertyControl = new CurrencyPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(currencyPropertyControl);
                            UpdateControlPosition(currencyPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "percent":
                            var percentPropertyControl = new PercentPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(percentPropertyControl);
                            UpdateControlPosition(percentPropertyControl, ref currentRow, ref currentColumn);
                            break;
                       case "date":
                            var datePickerPropertyControl = new DatePickerPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(datePickerPropertyControl);
                            UpdateControlPosition(datePickerPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "boolean":
                            var booleanPropertyControl = new BooleanPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(booleanPropertyControl);
                            UpdateControlPosition(booleanPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "tick_box":
                            var tickBoxPropertyControl = new TickBoxPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(tickBoxPropertyControl);
                            UpdateControlPosition(tickBoxPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        // Two type names share one control here, and the multiple-choice case
                        // below works the same way.
                        case "single_choice_checkboxes":
                        case "one_choice":
                            var singleChoicePropertyControl = new SingleChoicePropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(singleChoicePropertyControl);
                            UpdateControlPosition(singleChoicePropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "multiple_choices_checkboxes":
                        case "multiple_choices":
                            var multipleChoicesPropertyControl = new MultipleChoicesPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(multipleChoicesPropertyControl);
                            UpdateControlPosition(multipleChoicesPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "multiple_choices_boolean":
                            var multipleAnswersPropertyControl = new MultipleAnswersPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(multipleAnswersPropertyControl);
                            UpdateControlPosition(multipleAnswersPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "signature":
                            var signaturePropertyControl = new SignaturePropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(signaturePropertyControl);
                            UpdateControlPosition(signaturePropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "textarea":
                            var multipleLineTextPropertyControl = new MultipleLineTextPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(multipleLineTextPropertyControl);
                            UpdateControlPosition(multipleLineTextPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "state_exam_results":
                            var stateExamResultsPropertyControl = new StateExamResultsPropertyControl(propertyComponent);
                            GrdProperties.Children.Add(stateExamResultsPropertyControl);
                            UpdateControlPosition(stateExamResultsPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "file_input":
                            var fileInputPropertyControl = new FileInputPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(fileInputPropertyControl);
                            UpdateControlPosition(fileInputPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        case "multiple_files_input":
                            var multipleFilesInputPropertyControl = new MultipleFilesInputPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(multipleFilesInputPropertyControl);
                            UpdateControlPosition(multipleFilesInputPropertyControl, ref currentRow, ref currentColumn);
                            break;
                        default:
                            var defaultPropertyControl = new DefaultPropertyControl(propertyComponent, order++);
                            GrdProperties.Children.Add(defaultPropertyControl);
                            UpdateControlPosition(defaultPropertyControl, ref currentRow, ref currentColumn);
                            break;
                    }
                }

                // Not reached when an exception is thrown. _isGenerated then stays false and the
                // next Loaded tries again.
                _isGenerated = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the section stays on screen with whatever
                // controls were added before the failure.
                Log.Event("Cannot generate property controls", ex, SharedEnums.LogLevel.Error);
            }
        }

        /// <summary>
        /// Places controls left to right on the current row. When currentColumn plus ColumnSize
        /// would pass _maxColumns, it moves to column 0 of a new Auto row. With _maxColumns 1 and
        /// size-1 controls, the first goes to row 0, column 0. The next gives 1+1 &gt; 1, so it
        /// goes to row 1, and so on, one per row.
        /// </summary>
        private void UpdateControlPosition(AdmissionsPlus.Controls.PropertyControl propertyControl, ref int currentRow, ref int currentColumn)
        {
            if (currentColumn + propertyControl.ColumnSize > _maxColumns)
            {
                currentColumn = 0;
                currentRow += 1;
                GrdProperties.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            Grid.SetRow(propertyControl, currentRow);
            Grid.SetColumn(propertyControl, currentColumn);
            Grid.SetColumnSpan(propertyControl, propertyControl.ColumnSize);
            // Moves the cursor past the span, so the next call starts right after this control.
            currentColumn += propertyControl.ColumnSize;
        }

        private void UpdateConfirmButton()
        {
            // With no section record there is nothing to show, and the icon and text keep their
            // XAML defaults.
            if (_studentSection == null) return;

            // A confirmed section shows a green check, "CONFIRMED" and semibold text. An
            // unconfirmed one shows an outlined cross, "CONFIRM THESE DETAILS", text colour and
            // medium weight.
            IcoConfirmStatus.Kind = _studentSection.IsConfirmed ? PackIconKind.CheckCircle : PackIconKind.CloseCircleOutline;
            IcoConfirmStatus.Foreground = _studentSection.IsConfirmed ? SharedConstants.COLOR_GREEN : SharedConstants.COLOR_TEXT;
            TxblConfirmStatus.Text = _studentSection.IsConfirmed ? "CONFIRMED" : "CONFIRM THESE DETAILS";
            TxblConfirmStatus.Foreground = _studentSection.IsConfirmed ? SharedConstants.COLOR_GREEN : SharedConstants.COLOR_TEXT;
            TxblConfirmStatus.FontWeight = _studentSection.IsConfirmed ? FontWeights.SemiBold : FontWeights.Medium;
        }

        #endregion


        #region --- Init ---

        public SectionControl(Section section, EnrolmentProcessDialog enrolmentProcessDialog)
        {
            InitializeComponent();
            _section = section;
            _student = enrolmentProcessDialog.EnrolmentProcessViewModel.Student;
            // Copied at construction, so later changes to the view model's collection are not seen
            // by this control.
            _applicationFormCourses = enrolmentProcessDialog.EnrolmentProcessViewModel.ApplicationFormCourses.ToList().Clone();
            // Codes are compared after ToLowerTrim, so case and surrounding spaces do not affect
            // the match.
            _studentSection = _student.Sections.FirstOrDefault(s => s.Code.ToLowerTrim() == _section.Code.ToLowerTrim());

            if (_studentSection == null)
            {
                // A new, unconfirmed record with null ids, linked to the student and the section
                // by their ids. It lives only in this control.
                _studentSection = new StudentSection
                {
                    AppId = null,
                    AdmissionsPlusId = null,
                    Code = _section.Code,
                    IsConfirmed = false,
                    AdmissionsPlusStudentId = _student.AdmissionsPlusId,
                    StudentId = _student.AppId,
                    AdmissionsPlusSectionId = _section.AdmissionsPlusId,
                    SectionName = _section.Name,
                };
            }

            // The constructor sets one column, so every control is laid out in a single column.
            _maxColumns = 1;
            // The confirm button starts collapsed. The grades and phones branches also hide it.
            BtnConfirm.Visibility = Visibility.Collapsed;
        }

        #endregion


        #region --- Events ---

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is added to the visual
        /// tree again. LoadData relies on the _isGenerated guard for that case.
        /// </summary>
        private void SectionControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadData();

        }

        private void BtnConfirm_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event($@"Button Confirm is OnClick");

            if (_studentSection == null) return;

            // Only flips the in-memory flag and redraws the status; nothing is saved here.
            _studentSection.IsConfirmed = !_studentSection.IsConfirmed;
            UpdateConfirmButton();
        }

        private void TglEditing_OnChecked(object sender, RoutedEventArgs e)
        {
            // The label changes even when there are no grade results to update.
            TxblEditing.Text = "Lock to prevent changes";
            
            if (_student?.GradeResults == null) return;
            
            foreach (var gradeResult in _student.GradeResults)
            {
                // Sets the flag on every grade result, the same flag GenerateUI checks to decide
                // the toggle's starting state.
                gradeResult.IsEditingEnabled = true;
            }

            // Finds the grade control in the grid and the first RadButton inside it. If either is
            // missing, the null-conditional chain does nothing.
            GrdProperties.FindChildByType<GradeResultPropertyControl>()?.FindChildByType<Telerik.Windows.Controls.RadButton>()?.Enable();
        }

        private void TglEditing_OnUnchecked(object sender, RoutedEventArgs e)
        {
            TxblEditing.Text = "Unlock to make changes";

            if (_student?.GradeResults == null) return;

            foreach (var gradeResult in _student.GradeResults)
            {
                // The reverse of the checked handler: editing is turned off for every grade result
                // and the grade control's button is disabled.
                gradeResult.IsEditingEnabled = false;
            }

            GrdProperties.FindChildByType<GradeResultPropertyControl>()?.FindChildByType<Telerik.Windows.Controls.RadButton>()?.Disable();
        }

        #endregion
    }
}
