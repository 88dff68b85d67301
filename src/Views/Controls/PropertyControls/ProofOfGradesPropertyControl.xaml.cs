/*
 * Edits a student's list of proof-of-grades types through four checkboxes. The constructor ticks
 * each box when an entry in the student's list equals the box's caption after both pass through
 * ToLowerTrim. Only after that does it store the student, so the Checked events raised while
 * loading change nothing. From then on, every check or uncheck rebuilds the student's list from
 * the captions of the ticked boxes.
 */
using Common.Extensions;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for ProofOfGradesPropertyControl.xaml
    /// </summary>
    public partial class ProofOfGradesPropertyControl : PropertyControl
    {
        /// <summary>
        /// Null when the constructor received a null student, and until the checkbox states are
        /// loaded; the checkbox handlers skip the update while it is null.
        /// </summary>
        private readonly Student _student;

        public ProofOfGradesPropertyControl(Student student)
        {
            InitializeComponent();

            // The full column width is set before the null check, so even an empty control spans
            // the row.
            ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;

            // With no student the title and boxes keep their XAML state, and _student stays null,
            // so later clicks write nothing.
            if (student == null)
                return;

            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            TxblTitle.Text = string.Empty;

            var proofOfGrades = student.ProofOfGrades.Clone();
            ChkAttachment.IsChecked = proofOfGrades.Any(pg => pg.ToLowerTrim() == GetCheckBoxText(ChkAttachment).ToLowerTrim());
            ChkSchoolExamSlip.IsChecked = proofOfGrades.Any(pg => pg.ToLowerTrim() == GetCheckBoxText(ChkSchoolExamSlip).ToLowerTrim());
            ChkSchoolDatabase.IsChecked = proofOfGrades.Any(pg => pg.ToLowerTrim() == GetCheckBoxText(ChkSchoolDatabase).ToLowerTrim());
            ChkExamCertificate.IsChecked = proofOfGrades.Any(pg => pg.ToLowerTrim() == GetCheckBoxText(ChkExamCertificate).ToLowerTrim());

            _student = student;
        }

        /// <summary>
        /// Returns the caption only when the box's Content is a TextBlock; any other content gives
        /// an empty string.
        /// </summary>
        private string GetCheckBoxText(CheckBox checkBox)
        {
            return checkBox?.Content is TextBlock txbl ? txbl.Text : string.Empty;
        }

        private void UpdateProofOfGrades()
        {
            if (_student == null)
                return;

            // A fresh list is built on every change instead of editing the old one, so entries are
            // never duplicated or left stale. Its order is fixed by the checks below, not by click
            // order: ticking ExamCertificate and then Attachment gives [Attachment caption,
            // ExamCertificate caption].
            _student.ProofOfGrades = new List<string>();

            if (ChkAttachment.IsChecked.ToBoolean())
                _student.ProofOfGrades.Add(GetCheckBoxText(ChkAttachment));

            if (ChkSchoolExamSlip.IsChecked.ToBoolean())
                _student.ProofOfGrades.Add(GetCheckBoxText(ChkSchoolExamSlip));

            if (ChkSchoolDatabase.IsChecked.ToBoolean())
                _student.ProofOfGrades.Add(GetCheckBoxText(ChkSchoolDatabase));

            if (ChkExamCertificate.IsChecked.ToBoolean())
                _student.ProofOfGrades.Add(GetCheckBoxText(ChkExamCertificate));
        }

        /// <summary>
        /// Setting IsChecked in the constructor raises this too, before the student is assigned,
        /// so the update is skipped during construction.
        /// </summary>
        private void ChkProofOfGrades_OnChecked(object sender, RoutedEventArgs e)
        {
            UpdateProofOfGrades();
        }

        /// <summary>
        /// Unchecking runs the same rebuild, so the cleared box's caption drops out of the list.
        /// </summary>
        private void ChkProofOfGrades_OnUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateProofOfGrades();
        }
    }
}
