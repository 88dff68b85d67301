using System;
using System.Linq;
using System.Windows;
using Ookii.Dialogs.Wpf;
using AdmissionsPlus.Views;
using AdmissionsPlus.Models;
using System.Diagnostics;
using MaterialDesignThemes.Wpf;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Collections.Generic;

using Common;
using Common.Extensions;
using Common.Controls;
using Common.Shared;
using Common.ViewModels;

using AdmissionsPlus.Helpers;

using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {

        private void SyncDeletedObjectData(List<DeletedObject> deletedObjects)
        {

            if (!Session.IsSyncing)
                return;

            if (deletedObjects.IsEmpty())
                return;

            try
            {

                var groupedByDeletedObject = deletedObjects.GroupBy(d => d.ObjectType);

                using (var dbContext = new DbContext())
                {

                    foreach (var group in groupedByDeletedObject)
                    {

                        if (!Session.IsSyncing)
                            return;

                        if (group.Key.IsNullOrWhiteSpace())
                            continue;

                        switch (group.Key)
                        {
                            case "Student":

                                var studentIds = group.SelectMany(d => d.LiveSyncIds()).Distinct().Where(id => !id.IsNullOrWhiteSpace()).ToList();
                                var studentDataToRemove = dbContext.Set<Student>().Where(s => studentIds.Contains(s.LiveSyncStudentId)).ToList();

                                dbContext.Set<Student>().RemoveRange(studentDataToRemove);

                                foreach (var student in studentDataToRemove)
                                {
                                    DeleteStudent(student);
                                }

                                break;
                            case "ExamResult":

                                var gradeResultIds = group.SelectMany(d => d.LiveSyncIds()).Distinct().Where(id => !id.IsNullOrWhiteSpace()).ToList();
                                var gradeResultDataToRemove = dbContext.Set<GradeResult>().Where(s => gradeResultIds.Contains(s.LiveSyncGradeResultId)).ToList();

                                dbContext.Set<GradeResult>().RemoveRange(gradeResultDataToRemove);

                                break;
                            case "StudentCourseRegister":

                                var studentCourseIds = group.SelectMany(d => d.LiveSyncIds()).Distinct().Where(id => !id.IsNullOrWhiteSpace()).ToList();
                                var studentCourseDataToRemove = dbContext.Set<StudentCourse>().Where(s => studentCourseIds.Contains(s.LiveSyncStudentCourseId)).ToList();

                                dbContext.Set<StudentCourse>().RemoveRange(studentCourseDataToRemove);

                                break;
                            case "StudentClazzRegister":

                                var studentClassIds = group.SelectMany(d => d.LiveSyncIds()).Distinct().Where(id => !id.IsNullOrWhiteSpace()).ToList();
                                var studentClassDataToRemove = dbContext.Set<StudentClass>().Where(s => studentClassIds.Contains(s.LiveSyncStudentClassId)).ToList();

                                dbContext.Set<StudentClass>().RemoveRange(studentClassDataToRemove);

                                break;
                            case "Document":

                                var documentIds = group.SelectMany(d => d.LiveSyncIds()).Distinct().Where(id => !id.IsNullOrWhiteSpace()).ToList();
                                var documentDataToRemove = dbContext.Set<Document>().Where(s => documentIds.Contains(s.LiveSyncDocumentId)).ToList();

                                dbContext.Set<Document>().RemoveRange(documentDataToRemove);

                                break;
                            case "Telephone":

                                var telephoneIds = group.SelectMany(d => d.LiveSyncIds()).Distinct().Where(id => !id.IsNullOrWhiteSpace()).ToList();
                                var telephoneDataToRemove = dbContext.Set<Telephone>().Where(s => telephoneIds.Contains(s.LiveSyncTelephoneId)).ToList();

                                dbContext.Set<Telephone>().RemoveRange(telephoneDataToRemove);

                                break;
                            case "Staff":

                                var staffIds = group.SelectMany(d => d.LiveSyncIds()).Distinct().Where(id => !id.IsNullOrWhiteSpace()).ToList();
                                var staffDataToRemove = dbContext.Set<Staff>().Where(s => staffIds.Contains(s.LiveSyncStaffId)).ToList();

                                dbContext.Set<Staff>().RemoveRange(staffDataToRemove);

                                break;
                            default:
                                break;
                        }

                    }

                    // Update the app deleted objects Since we do not override appSettings with web data
                    var appSettings = dbContext.Set<AppSetting>().ToList();
                    var appDeletedObjectSetting = appSettings.FirstOrDefault(a => a.Key == "App Deleted Objects Last Sync At");
                    var webDeletedObjectSetting = appSettings.FirstOrDefault(a => a.Key == "Web Deleted Objects Last Sync At");

                    if (appDeletedObjectSetting is not null && _appDeletedObjectsLastSyncAt.HasValue)
                        appDeletedObjectSetting.Value = _appDeletedObjectsLastSyncAt.Value.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    
                    if (webDeletedObjectSetting is not null)
                        webDeletedObjectSetting.Value = _webDeletedObjectsLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");

                    if (!Session.IsSyncing)
                        return;

                    dbContext.SaveChanges();

                    _isInitialDeletedObjectsSync = false;

                }

            }
            catch (Exception e)
            {

#if DEBUG
                Debugger.Break();
#endif

                Log.Event("Cannot sync live deleted objects data on the local database", e, SharedEnums.LogLevel.Error);

            }

        }

    }
}
