/*
 * Edits a student's proof-of-grades list through four check boxes, matching each stored entry
 * against the text of a box's TextBlock content. The constructor ticks the boxes from the stored
 * list before it assigns _student. Every later Checked or Unchecked event then rebuilds the list
 * from scratch, in box order, out of the texts of the ticked boxes.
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
    public partial class ProofOfGradesPropertyControl : PropertyControl
    {
        /// <summary>
        /// Stays null until the very end of the constructor, and UpdateProofOfGrades does nothing
        /// while it is null.
        /// </summary>
        private readonly Student _student;

        private string GetCheckBoxText(CheckBox checkBox)
        {
            // A null box, or one whose content is not a TextBlock, yields an empty string.
            return checkBox?.Content is TextBlock content ? content.Text : string.Empty;
        }

        private void UpdateProofOfGrades()
        {
            if (this._student == null)
                return;
            // A fresh list replaces the old one on each change. Entries matching none of the four
            // box texts are dropped on the first tick or untick, and repeated entries end up as
            // one.
            this._student.ProofOfGrades = new List<string>();
            if (this.ChkAttachment.IsChecked.ToBoolean())
                this._student.ProofOfGrades.Add(this.GetCheckBoxText(this.ChkAttachment));
            if (this.ChkSchoolExamSlip.IsChecked.ToBoolean())
                this._student.ProofOfGrades.Add(this.GetCheckBoxText(this.ChkSchoolExamSlip));
            if (this.ChkSchoolDatabase.IsChecked.ToBoolean())
                this._student.ProofOfGrades.Add(this.GetCheckBoxText(this.ChkSchoolDatabase));
            if (this.ChkExamCertificate.IsChecked.ToBoolean())
                this._student.ProofOfGrades.Add(this.GetCheckBoxText(this.ChkExamCertificate));
        }

        public ProofOfGradesPropertyControl(Property property, Student student)
        {
            this.InitializeComponent();
            this.ColumnSize = 3;
            // If either argument is null, the boxes keep their XAML state and _student stays null,
            // so later ticks change nothing.
            if (property == null || student == null)
                return;
            this.CdPropertyTitle.Width = new GridLength(320.0);
            this.TxblTitle.Text = string.Empty;
            // Setting IsChecked below raises Checked before _student is set, so displaying the
            // student leaves the list as stored.
            List<string> list = student.ProofOfGrades.Clone<List<string>>();
            // A box is ticked when any stored entry equals its text once both go through
            // ToLowerTrim, so an empty stored list leaves all four boxes unticked.
            this.ChkAttachment.IsChecked = new bool?(list.Any<string>((Func<string, bool>) (pg => pg.ToLowerTrim() == this.GetCheckBoxText(this.ChkAttachment).ToLowerTrim())));
            this.ChkSchoolExamSlip.IsChecked = new bool?(list.Any<string>((Func<string, bool>) (pg => pg.ToLowerTrim() == this.GetCheckBoxText(this.ChkSchoolExamSlip).ToLowerTrim())));
            this.ChkSchoolDatabase.IsChecked = new bool?(list.Any<string>((Func<string, bool>) (pg => pg.ToLowerTrim() == this.GetCheckBoxText(this.ChkSchoolDatabase).ToLowerTrim())));
            this.ChkExamCertificate.IsChecked = new bool?(list.Any<string>((Func<string, bool>) (pg => pg.ToLowerTrim() == this.GetCheckBoxText(this.ChkExamCertificate).ToLowerTrim())));
            // From here on, every tick or untick overwrites student.ProofOfGrades with a new list.
            this._student = student;
        }

        private void ChkProofOfGrades_OnChecked(object sender, RoutedEventArgs e)
        {
            this.UpdateProofOfGrades();
        }

        private void ChkProofOfGrades_OnUnchecked(object sender, RoutedEventArgs e)
        {
            this.UpdateProofOfGrades();
        }
    }
}
