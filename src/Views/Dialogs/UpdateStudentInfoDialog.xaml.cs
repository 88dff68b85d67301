/*
 * Edits a student's legal and preferred names, date of birth and gender. The constructor copies
 * the given Student into the controls. Update checks the required fields in a fixed order; at the
 * first failure it focuses the control, shows a snackbar message and returns. When every check
 * passes, it sets _dialogResult to true and closes. After the dialog closes, GetResult reports the
 * outcome and GetStudentInfo builds a new Student from the current control values. Closing the
 * dialog any other way leaves the result null.
 */
using System;
using System.Windows;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Controls;
using Common.Extensions;
using static Common.Shared.SharedEnums;
using Humanizer;
using Telerik.Windows.Controls;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    ///     Interaction logic for UpdateStudentInfoDialog.xaml
    /// </summary>
    public partial class UpdateStudentInfoDialog : BaseDialog
    {
        #region ***** FIELDS *****

        /// <summary>
        /// Null until Update passes every check; nothing in this class sets it to false.
        /// </summary>
        private bool? _dialogResult;

        #endregion

        #region ***** CONSTRUCTORS *****

        public UpdateStudentInfoDialog(Student student)
        {
            InitializeComponent();
            TxtLegalForename.Text = student.LegalForename;
            TxtLegalSurname.Text = student.LegalSurname;
            TxtDateOfBirth.SelectedValue = student.Birthday;
            TxtPreferredForename.Text = student.PreferredForename;
            TxtPreferredSurname.Text = student.PreferredSurname;
            // Both sides go through ToLowerTrim, so case and surrounding spaces do not matter. Any
            // other gender value leaves the combo's selection untouched. Index 0 as Male and 1 as
            // Female must stay in line with GetStudentInfo.
            if (student.Gender.ToLowerTrim() == "Male".ToLowerTrim())
            {
                CboGender.SelectedIndex = 0;
            }
            else if (student.Gender.ToLowerTrim() == "Female".ToLowerTrim())
            {
                CboGender.SelectedIndex = 1;
            }

            Log.Event("Initialized");
        }

        #endregion ***** CONSTRUCTORS *****

        #region ***** FORM EVENTS *****

        private void BtnUpdate_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Update is OnClick");

            // The checks stop at the first failure, so only one message shows at a time.
            if (TxtLegalForename.Text.IsNullOrWhiteSpace())
            {
                TxtLegalForename.Focus();
                SnbUpdateStudentInfo.ShowMessage("Legal Forename is required", MessageType.Error);
                return;
            }

            if (TxtLegalSurname.Text.IsNullOrWhiteSpace())
            {
                TxtLegalSurname.Focus();
                SnbUpdateStudentInfo.ShowMessage("Legal Surname is required", MessageType.Error);
                return;
            }

            if (!TxtDateOfBirth.SelectedDate.HasValue)
            {
                TxtDateOfBirth.Focus();
                TxtDateOfBirth.IsDropDownOpen = true;
                SnbUpdateStudentInfo.ShowMessage("Date of birth is required", MessageType.Error);
                return;
            }

            // The comparison is greater-or-equal, so a date whose GetDay equals today's is
            // rejected as well as a later one.
            if (TxtDateOfBirth.SelectedDate.Value.GetDay() >= DateTime.Now.GetDay())
            {
                TxtDateOfBirth.Focus();
                TxtDateOfBirth.IsDropDownOpen = true;
                SnbUpdateStudentInfo.ShowMessage($"Date of birth must be on or before {DateTime.Now.GetDay():dd/MM/yyyy}", MessageType.Error);
                return;
            }

            // A negative index means no gender has been chosen.
            if (CboGender.SelectedIndex < 0)
            {
                CboGender.IsDropDownOpen = true;
                SnbUpdateStudentInfo.ShowMessage("Gender is required", MessageType.Error);
                return;
            }

            // This is the only place a result is set.
            _dialogResult = true;
            Close();
        }

        private void TxtDateOfBirth_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The date limits are applied only when the picker's watermark text box is found;
            // otherwise the picker keeps its default range.
            var textBox = TxtDateOfBirth.FindChildByType<RadWatermarkTextBox>();
            if (textBox == null)
            {
                return;
            }

            TxtDateOfBirth.SelectableDateStart = new DateTime(1900, 1, 1);
            // Yesterday is the latest date that can be picked, which agrees with Update rejecting
            // today.
            TxtDateOfBirth.SelectableDateEnd = DateTime.Now.AddDays(-1);
        }

        private void TxtDateOfBirth_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TxblDateOfBirthTitle.FontWeight = FontWeights.SemiBold;
        }

        private void TxtDateOfBirth_OnLostFocus(object sender, RoutedEventArgs e)
        {
            TxblDateOfBirthTitle.FontWeight = FontWeights.Regular;
        }

        #endregion ***** FORM EVENTS *****

        #region ***** METHODS *****

        /// <summary>
        /// Returns true after a successful Update and null when the dialog was closed any other
        /// way.
        /// </summary>
        public bool? GetResult()
        {
            return _dialogResult;
        }

        /// <summary>
        /// Builds a new Student holding only these six values, with the names trimmed. Index 0
        /// gives Male, and any other index, including -1, gives Female, so read this only after
        /// GetResult returns true.
        /// </summary>
        public Student GetStudentInfo()
        {
            return new Student
            {
                LegalForename = TxtLegalForename.Text.Trim(),
                LegalSurname = TxtLegalSurname.Text.Trim(),
                Birthday = TxtDateOfBirth.SelectedValue,
                PreferredForename = TxtPreferredForename.Text.Trim(),
                PreferredSurname = TxtPreferredSurname.Text.Trim(),
                Gender = CboGender.SelectedIndex == 0 ? "Male".Titleize() : "Female".Titleize(),
            };
        }

        #endregion ***** METHODS *****
    }
}
