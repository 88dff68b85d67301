/*
 * Keeps an in-memory student list, filtered by enrolment status, in step with a changed student
 * record. UpdateExistingStudent matches the incoming record to a listed one by LiveSync id or
 * AdmissionsPlus id. If the record now belongs to another application form, the listed student is
 * deleted. Otherwise UpdateStudentList decides whether it stays, moves to the top or leaves the
 * list under the current filter, and then the new field values are copied onto the matched
 * instance. An unmatched record for the current form is added at the top when it passes the
 * filter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AdmissionsPlus.Helpers;
using static AdmissionsPlus.Helpers.Enums;
using AdmissionsPlus.Models;
using AdmissionsPlus.Views;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.ViewModels;
using SQLite;
using Microsoft.VisualBasic;
using System.Windows.Media.Animation;
using System.Resources;
using Common.Shared;
using static AdmissionsPlus.Helpers.Session;

namespace AdmissionsPlus.ViewModels;

public partial class EnrolmentViewModel: BaseViewModel
{
    private void UpdateExistingStudent(Student updatedStudent, ObservableCollection<Student> students, EnrolmentStatus enrolmentStatus)
    {
        // A list not loaded yet is left alone; an empty one can still take an applicant.
        if (students == null) return;

        // A match on either id is enough, and each comparison first needs the listed id to be
        // non-null. Because && binds tighter than ||, this reads as (LiveSync ids equal) or
        // (AdmissionsPlus ids equal).
        var existingStudent = students.FirstOrDefault(s =>
            s.LiveSyncStudentId != null && s.LiveSyncStudentId == updatedStudent.LiveSyncStudentId ||
            s.AdmissionsPlusId != null && s.AdmissionsPlusId == updatedStudent.AdmissionsPlusId);

        if (existingStudent != null)
        {
            // A record moved to another application form no longer belongs in this view, so it is
            // removed rather than updated.
            if (updatedStudent.AdmissionsPlusApplicationFormId != CurrentApplicationForm.AdmissionsPlusId)
            {
                DeleteStudent(existingStudent);
                return;
            }
            
            // This runs before UpdateStudentData because it compares the old EnrollmentStatus on
            // existingStudent with the new one; copying first would make the two statuses always
            // equal.
            UpdateStudentList(updatedStudent, existingStudent, students, enrolmentStatus);

            // Fields are copied onto the matched instance, which the list call may already have
            // replaced in the list with updatedStudent.
            UpdateStudentData(existingStudent, updatedStudent);
            return;
        }

        if (updatedStudent.AdmissionsPlusApplicationFormId != CurrentApplicationForm.AdmissionsPlusId) return;

        // An unmatched record for this form enters at the top only when it fits the filter or the
        // filter is All.
        if (enrolmentStatus.IsSameStatus(updatedStudent.EnrollmentStatus) || enrolmentStatus == EnrolmentStatus.All)
        {
            students.Insert(0, updatedStudent);
        }
    }

    /// <summary>
    /// Overwrites each listed field of existingStudent with the incoming value; ProofOfGrades goes
    /// through CleanList() rather than being assigned directly.
    /// </summary>
    private void UpdateStudentData(Student existingStudent, Student updatedStudent)
    {
        existingStudent.LiveSyncStudentId = updatedStudent.LiveSyncStudentId;
        existingStudent.AdmissionsPlusId = updatedStudent.AdmissionsPlusId;
        existingStudent.EnrollmentStatus = updatedStudent.EnrollmentStatus;
        existingStudent.ApplicationStatus = updatedStudent.ApplicationStatus;
        existingStudent.OfferStatus = updatedStudent.OfferStatus;
        existingStudent.UpdatedAt = updatedStudent.UpdatedAt;
        existingStudent.GeneralNotes = updatedStudent.GeneralNotes;
        existingStudent.AdmissionsPlusFormGroupId = updatedStudent.AdmissionsPlusFormGroupId;
        existingStudent.AdmissionsPlusApplicationFormId = updatedStudent.AdmissionsPlusApplicationFormId;
        existingStudent.TotalPointScore = updatedStudent.TotalPointScore;
        existingStudent.AveragePointScore = updatedStudent.AveragePointScore;
        existingStudent.ProofOfGrades = updatedStudent.ProofOfGrades.CleanList();
        existingStudent.Color = updatedStudent.Color;
        existingStudent.ColorCoding = updatedStudent.ColorCoding;
        existingStudent.IsRedFlag = updatedStudent.IsRedFlag;
        existingStudent.LegalForename = updatedStudent.LegalForename;
        existingStudent.LegalSurname = updatedStudent.LegalSurname;
        existingStudent.PreferredForename = updatedStudent.PreferredForename;
        existingStudent.PreferredSurname = updatedStudent.PreferredSurname;
        existingStudent.Birthday = updatedStudent.Birthday;
        existingStudent.Gender = updatedStudent.Gender;
        existingStudent.CurrentSchoolName = updatedStudent.CurrentSchoolName;
        existingStudent.Email = updatedStudent.Email;
        existingStudent.EnrolledByTeacher = updatedStudent.EnrolledByTeacher;
        existingStudent.UpdatedByTeacher = updatedStudent.UpdatedByTeacher;
        existingStudent.IsUpdatedByWeb = updatedStudent.IsUpdatedByWeb;
        existingStudent.NeedRecalculateData = updatedStudent.NeedRecalculateData;
    }
    
    /// <summary>
    /// Maps a LiveStudent onto a Student, taking AdmissionsPlusStudentId as AdmissionsPlusId;
    /// fields it does not set, such as OfferStatus, scores and colour, keep their current values.
    /// </summary>
    private void UpdateStudentData(Student existingStudent, LiveStudent updatedStudent)
    {
        existingStudent.LiveSyncStudentId = updatedStudent.LiveSyncStudentId ;
        existingStudent.AdmissionsPlusId = updatedStudent.AdmissionsPlusStudentId;
        // A blank or "0" form group id is stored as null, so "0" gives null while "12" stays "12".
        existingStudent.AdmissionsPlusFormGroupId = !updatedStudent.FormGroupId.IsNullOrWhiteSpace() && updatedStudent.FormGroupId != "0" ? updatedStudent.FormGroupId : null;
        existingStudent.AdmissionsPlusApplicationFormId = updatedStudent.AdmissionsPlusApplicationFormId;
        existingStudent.EnrollmentStatus = updatedStudent.EnrollmentStatus;
        existingStudent.ApplicationStatus = updatedStudent.ApplicationStatus;
        existingStudent.GeneralNotes = updatedStudent.GeneralNotes;
        existingStudent.ProofOfGrades = updatedStudent.ProofOfGrades.CleanList();
        existingStudent.LegalForename = updatedStudent.LegalForename;
        existingStudent.LegalSurname = updatedStudent.LegalSurname;
        // A missing Internal flag becomes false.
        existingStudent.Internal = updatedStudent.Internal ?? false;
        existingStudent.PreferredForename = updatedStudent.PreferredForename;
        existingStudent.PreferredSurname = updatedStudent.PreferredSurname;
        existingStudent.Birthday = updatedStudent.Birthday;
        existingStudent.Gender = updatedStudent.Gender;
        existingStudent.CurrentSchoolName = updatedStudent.CurrentSchoolName;
        existingStudent.Email = updatedStudent.Email;
        existingStudent.EnrolledByTeacher = updatedStudent.EnrolledByTeacher;
        existingStudent.UpdatedByTeacher = updatedStudent.UpdatedByTeacher;
        existingStudent.IsUpdatedByWeb = updatedStudent.IsUpdatedByWeb;
        // Set to true whatever the incoming record holds, whereas the Student overload copies the
        // flag.
        existingStudent.NeedRecalculateData = true;
        existingStudent.UpdatedAt = updatedStudent.UpdatedAt;
    }

    /// <summary>
    /// Places updatedStudent in the list by comparing it with currentStudent's status before that
    /// status changes; the list entry is found by AppId, not by the sync ids.
    /// </summary>
    public void UpdateStudentList(Student updatedStudent, Student currentStudent, ObservableCollection<Student> students, EnrolmentStatus enrolmentStatus)
    {
        var existingStudent = students.FirstOrDefault(s => s.AppId == currentStudent?.AppId);
        // Under the All filter every record stays visible, so a found entry is simply swapped for
        // the new instance at the top.
        if (existingStudent != null && enrolmentStatus == EnrolmentStatus.All)
        {
            students.Remove(existingStudent);
            students.Insert(0, updatedStudent);
            return;
        }
        
        // With the status unchanged, the record is kept and moved to the top as the new instance
        // if the filter shows that status; otherwise it is removed.
        if (updatedStudent.EnrollmentStatus == currentStudent.EnrollmentStatus)
        {
            if (enrolmentStatus.IsSameStatus(currentStudent.EnrollmentStatus))
            {
                students.Remove(existingStudent);
                students.Insert(0, updatedStudent);
            }
            else
            {
                students.Remove(existingStudent);
            }

            return;
        }
            
        // The status changed away from the filtered one, for example filter A with old status A
        // and new status B, so the student leaves the view. This check compares the old status
        // with the filter's description string instead of calling IsSameStatus.
        if (currentStudent.EnrollmentStatus == enrolmentStatus.GetDescription())
        {
            students.Remove(existingStudent);
            return;
        }

        // The status changed into the filtered one, for example old B and new A under filter A, so
        // the student is added at the top; any other change leaves the list as it is.
        if (enrolmentStatus.IsSameStatus(updatedStudent.EnrollmentStatus))
        {
            students.Insert(0, updatedStudent);
        }
    }
}
