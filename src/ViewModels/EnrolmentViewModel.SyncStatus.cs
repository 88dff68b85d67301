/*
 * Asks the live-sync server for its sync status and turns the reply into per-entity download
 * flags, "since" timestamps, page sizes, a polling interval and a connection-strength rating,
 * stored on the view model and the shared Session. CheckSyncStatus is the entry point. It refuses
 * to run while Session.IsSyncing is set, clears the previous round's flags and since-points, and
 * restores default page sizes. It then fetches the status and compares each server timestamp with
 * the last one it remembered. The two private helpers each open their own DbContext: one upserts
 * the cold-data download time as an app setting, the other flags every student for recalculation.
 */
using Common;
using Common.Extensions;
using Common.ViewModels;
using Ookii.Dialogs.Wpf;
using Telerik.Windows.Controls.Navigation;
using Telerik.Windows.Controls.TabView;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using System.Net.Http;
using AdmissionsPlus.Models.App;
using Common.Shared;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using AdmissionsPlus.Models;
using AdmissionsPlus.Views;
using System.Net.Http.Headers;
using MaterialDesignThemes.Wpf;
using Telerik.Windows.Controls.GridView;
using System.Windows.Input;
using static Common.Shared.SharedEnums;
using Common.Models;

namespace AdmissionsPlus.ViewModels {
    public partial class EnrolmentViewModel : BaseViewModel {
        /// <summary>
        /// Returns true only when the status call succeeded and every field has been applied; every
        /// failure path returns false and leaves ErrorMessage set. The two parameters force warm or
        /// cold data flags on before the server is asked, in addition to whatever the server reply
        /// triggers.
        /// </summary>
        public bool CheckSyncStatus(bool needDownloadWarmData = false, bool needDownloadColdData = false) {
            // Re-entry guard: a second call while a sync is in progress does nothing. None of the
            // return paths below clear IsSyncing, so it stays true after this method returns.
            if (Session.IsSyncing) {
                return false;
            }
            // A pending login request for warm data is honoured even when the caller did not ask
            // for it.
            if (needDownloadWarmData || Session.NeedDownloadWarmDataOnLogin) {
                SetDownloadWarmDataFlags();
            }
            if (needDownloadColdData) {
                SetDownloadColdDataFlags();
            }
            // From here on the previous round's state is discarded, so even an early failure below
            // leaves no stale flags or since-points behind.
            Session.IsSyncing = true;
            NeedResetDatabase = false;
            ServerConnectionStrength = Enums.ServerConnectionStrength.Disconnected;

            ErrorMessage = "";

            // These are the "since" points for the next incremental download; null means nothing
            // newer was found for that entity this round.
            _studentLastSyncAt = null;
            _gradeLastSyncAt = null;
            _studentCourseLastSyncAt = null;
            _studentClassLastSyncAt = null;
            _documentLastSyncAt = null;
            _telephoneLastSyncAt = null;
            _applicationFormLastSyncAt = null;
            _enrolmentSettingLastSyncAt = null;
            _deletedObjectsLastSyncAt = null;
            _admissionOfferLastSyncAt = null;

            // Each flag starts false and is turned on only by a newer server timestamp further
            // down.
            _needDownloadStudentData = false;
            _needDownloadGradeData = false;
            _needDownloadStudentCourseData = false;
            _needDownloadStudentClassData = false;
            _needDownloadDocumentData = false;
            _needDownloadTelephoneData = false;
            _needDownloadApplicationFormData = false;
            _needDownloadEnrolmentSettingData = false;
            _needDownloadDeletedObjectsData = false;
            _needDownloadAdmissionOfferData = false;

            // Defaults that apply whenever the server leaves a size unset or sends zero or a
            // negative value. Students page at 500, every other entity at 1000, and polling runs
            // every 30.
            Session.LiveSyncStudentPaginationSize = 500;
            Session.LiveSyncGradePaginationSize = 1000;
            Session.LiveSyncStudentCoursePaginationSize = 1000;
            Session.LiveSyncStudentClassPaginationSize = 1000;
            Session.LiveSyncDocumentPaginationSize = 1000;
            Session.LiveSyncTelephonePaginationSize = 1000;
            Session.LiveSyncEnrolmentSettingPaginationSize = 1000;
            Session.LiveSyncApplicationFormPaginationSize = 1000;
            Session.LiveSyncDeletedObjectsPaginationSize = 1000;
            Session.LiveSyncPollingInterval = 30;
            Session.LiveSyncAdmissionOfferPaginationSize = 1000;

            // Local time is the fallback; it is replaced by the server's clock only if the reply
            // carries one.
            Session.ServerTime = DateTime.Now;

            // All three of key, secret and URL are required. Without any one of them the server is
            // never contacted and the strength stays Disconnected.
            if (Session.LiveSyncApiKey.IsNullOrWhiteSpace() || Session.LiveSyncApiSecret.IsNullOrWhiteSpace() || Session.SchoolLiveSyncApiUrl.IsNullOrWhiteSpace()) {
                ServerConnectionStrength = Enums.ServerConnectionStrength.Disconnected;
                ErrorMessage = "Cannot check sync status due to missing API core data";
                Log.Event(ErrorMessage);
                return false;
            }

            try {
                var queryParams = new {
                    api_key = Session.LiveSyncApiKey,
                    api_secret = Session.LiveSyncApiSecret,
                };
                // The stopwatch spans the whole blocking request, so the measured time includes
                // thread-pool scheduling as well as network time.
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                // The call runs on a thread-pool thread and is then blocked on with .Result.
                // Any fault surfaces as an AggregateException, which the catch below handles.
                var task = Task.Run(() =>                 {
                    return ApiExtensions.Get<SyncStatus>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_CHECK_STATUS, queryParams);
                });
                // Item1 of the returned tuple is the parsed status; Item3 is only appended to the
                // log when parsing yields nothing.
                var syncStatus = task.Result.Item1;
                // A null status counts as a failed call. The method returns before the stopwatch
                // is read, so strength remains Disconnected.
                if (syncStatus == null) {
                    ServerConnectionStrength = Enums.ServerConnectionStrength.Disconnected;
                    ErrorMessage = "Something went wrong with the API";
                    Log.Event(ErrorMessage + ": " + task.Result.Item3);
                    return false;
                }
                stopWatch.Stop();
                double duration = stopWatch.Elapsed.TotalSeconds;
                // Rating by round-trip time: 2.5 s is Excellent, 7 s is Fair, and 12 s is Poor.
                // The 3 s and 10 s boundaries fall into the better band.
                if (duration <= 3) {
                    ServerConnectionStrength = Enums.ServerConnectionStrength.Excellent;
                }
                else if (duration <= 10) {
                    ServerConnectionStrength = Enums.ServerConnectionStrength.Fair;
                }
                else {
                    ServerConnectionStrength = Enums.ServerConnectionStrength.Poor;
                }
                // App settings are reloaded before the reset comparisons that follow.
                ReloadAppSettings();
                // A reset is acted on only when the server's time is strictly newer than the one
                // already stored, or when none is stored. Repeated calls with the same server
                // value therefore request a database reset only once.
                if (syncStatus.ServerLastResetAt != null && (Session.ServerLastResetAt == null || syncStatus.ServerLastResetAt > Session.ServerLastResetAt)) {
                    Session.ServerLastResetAt = syncStatus.ServerLastResetAt.Value;
                    NeedResetDatabase = true;
                    SaveServerLastReset();
                }
                // A settings reset on the server forces both warm and cold downloads, whatever the
                // caller passed in.
                if (syncStatus.ServerLastResetSettingsAt != null && (Session.ServerLastResetSettingsAt == null || syncStatus.ServerLastResetSettingsAt > Session.ServerLastResetSettingsAt)) {
                    Session.ServerLastResetSettingsAt = syncStatus.ServerLastResetSettingsAt.Value;
                    SetDownloadWarmDataFlags();
                    SetDownloadColdDataFlags();
                    SaveServerLastResetSettings();
                }
                // Each entity has a web timestamp and an app timestamp. When the web one advances,
                // the previously remembered web time becomes the since-point and the new value is
                // remembered. Example: stored 10:00, server 11:00 gives since = 10:00 and stored =
                // 11:00.
                if (syncStatus.WebStudentLastSyncAt != null && (_webStudentLastSyncAt == null || _webStudentLastSyncAt < syncStatus.WebStudentLastSyncAt.Value)) {
                    _needDownloadStudentData = true;
                    _studentLastSyncAt = _webStudentLastSyncAt;
                    _webStudentLastSyncAt = syncStatus.WebStudentLastSyncAt.Value;
                }
                if (syncStatus.AppStudentLastSyncAt != null && (_appStudentLastSyncAt == null || _appStudentLastSyncAt < syncStatus.AppStudentLastSyncAt.Value)) {
                    // The previous app time replaces the since-point when web did not trigger, or
                    // when the server's app time is earlier than its web time. Example: stored web
                    // 10:00, stored app 09:00, server web 11:00, server app 10:30 gives since =
                    // 09:00. If the server's app time is 12:00 instead, since stays 10:00. A null
                    // server web time makes the comparison false.
                    if ((syncStatus.AppStudentLastSyncAt < syncStatus.WebStudentLastSyncAt) || _needDownloadStudentData == false) {
                        _studentLastSyncAt = _appStudentLastSyncAt;
                    }
                    _needDownloadStudentData = true;
                    _appStudentLastSyncAt = syncStatus.AppStudentLastSyncAt.Value;
                }
                if (syncStatus.WebGradeLastSyncAt != null && (_webGradeLastSyncAt == null || _webGradeLastSyncAt < syncStatus.WebGradeLastSyncAt.Value)) {
                    _needDownloadGradeData = true;
                    _gradeLastSyncAt = _webGradeLastSyncAt;
                    _webGradeLastSyncAt = syncStatus.WebGradeLastSyncAt.Value;
                }
                if (syncStatus.AppGradeLastSyncAt != null && (_appGradeLastSyncAt == null || _appGradeLastSyncAt < syncStatus.AppGradeLastSyncAt.Value)) {
                    if ((syncStatus.AppGradeLastSyncAt < syncStatus.WebGradeLastSyncAt) || _needDownloadGradeData == false) {
                        _gradeLastSyncAt = _appGradeLastSyncAt;
                    }
                    _needDownloadGradeData = true;
                    _appGradeLastSyncAt = syncStatus.AppGradeLastSyncAt.Value;
                }
                if (syncStatus.WebStudentCourseLastSyncAt != null && (_webStudentCourseLastSyncAt == null || _webStudentCourseLastSyncAt < syncStatus.WebStudentCourseLastSyncAt.Value)) {
                    _needDownloadStudentCourseData = true;
                    _studentCourseLastSyncAt = _webStudentCourseLastSyncAt;
                    _webStudentCourseLastSyncAt = syncStatus.WebStudentCourseLastSyncAt.Value;
                }
                if (syncStatus.AppStudentCourseLastSyncAt != null && (_appStudentCourseLastSyncAt == null || _appStudentCourseLastSyncAt < syncStatus.AppStudentCourseLastSyncAt.Value)) {
                    if ((syncStatus.AppStudentCourseLastSyncAt < syncStatus.WebStudentCourseLastSyncAt) || _needDownloadStudentCourseData == false) {
                        _studentCourseLastSyncAt = _appStudentCourseLastSyncAt;
                    }
                    _needDownloadStudentCourseData = true;
                    _appStudentCourseLastSyncAt = syncStatus.AppStudentCourseLastSyncAt.Value;
                }
                if (syncStatus.WebStudentClassLastSyncAt != null && (_webStudentClassLastSyncAt == null || _webStudentClassLastSyncAt < syncStatus.WebStudentClassLastSyncAt.Value)) {
                    _needDownloadStudentClassData = true;
                    _studentClassLastSyncAt = _webStudentClassLastSyncAt;
                    _webStudentClassLastSyncAt = syncStatus.WebStudentClassLastSyncAt.Value;
                }
                if (syncStatus.AppStudentClassLastSyncAt != null && (_appStudentClassLastSyncAt == null || _appStudentClassLastSyncAt < syncStatus.AppStudentClassLastSyncAt.Value)) {
                    if ((syncStatus.AppStudentClassLastSyncAt < syncStatus.WebStudentClassLastSyncAt) || _needDownloadStudentClassData == false) {
                        _studentClassLastSyncAt = _appStudentClassLastSyncAt;
                    }
                    _needDownloadStudentClassData = true;
                    _appStudentClassLastSyncAt = syncStatus.AppStudentClassLastSyncAt.Value;
                }
                if (syncStatus.WebDocumentLastSyncAt != null && (_webDocumentLastSyncAt == null || _webDocumentLastSyncAt < syncStatus.WebDocumentLastSyncAt.Value)) {
                    _needDownloadDocumentData = true;
                    _documentLastSyncAt = _webDocumentLastSyncAt;
                    _webDocumentLastSyncAt = syncStatus.WebDocumentLastSyncAt.Value;
                }
                if (syncStatus.AppDocumentLastSyncAt != null && (_appDocumentLastSyncAt == null || _appDocumentLastSyncAt < syncStatus.AppDocumentLastSyncAt.Value)) {
                    if ((syncStatus.AppDocumentLastSyncAt < syncStatus.WebDocumentLastSyncAt) || _needDownloadDocumentData == false) {
                        _documentLastSyncAt = _appDocumentLastSyncAt;
                    }
                    _needDownloadDocumentData = true;
                    _appDocumentLastSyncAt = syncStatus.AppDocumentLastSyncAt.Value;
                }
                if (syncStatus.WebTelephoneLastSyncAt != null && (_webTelephoneLastSyncAt == null || _webTelephoneLastSyncAt < syncStatus.WebTelephoneLastSyncAt.Value)) {
                    _needDownloadTelephoneData = true;
                    _telephoneLastSyncAt = _webTelephoneLastSyncAt;
                    _webTelephoneLastSyncAt = syncStatus.WebTelephoneLastSyncAt.Value;
                }
                if (syncStatus.AppTelephoneLastSyncAt != null && (_appTelephoneLastSyncAt == null || _appTelephoneLastSyncAt < syncStatus.AppTelephoneLastSyncAt.Value)) {
                    if ((syncStatus.AppTelephoneLastSyncAt < syncStatus.WebTelephoneLastSyncAt) || _needDownloadTelephoneData == false) {
                        _telephoneLastSyncAt = _appTelephoneLastSyncAt;
                    }
                    _needDownloadTelephoneData = true;
                    _appTelephoneLastSyncAt = syncStatus.AppTelephoneLastSyncAt.Value;
                }
                // Admission offers follow the same web/app rule as students, grades, courses,
                // classes, documents and telephones above.
                if (syncStatus.WebAdmissionOfferLastSyncAt != null && (_webAdmissionOfferLastSyncAt == null || _webAdmissionOfferLastSyncAt < syncStatus.WebAdmissionOfferLastSyncAt.Value)) {
                    _needDownloadAdmissionOfferData = true;
                    _admissionOfferLastSyncAt = _webAdmissionOfferLastSyncAt;
                    _webAdmissionOfferLastSyncAt = syncStatus.WebAdmissionOfferLastSyncAt.Value;
                }
                if (syncStatus.AppAdmissionOfferLastSyncAt != null && (_appAdmissionOfferLastSyncAt == null || _appAdmissionOfferLastSyncAt < syncStatus.AppAdmissionOfferLastSyncAt.Value)) {
                    if ((syncStatus.AppAdmissionOfferLastSyncAt < syncStatus.WebAdmissionOfferLastSyncAt) || _needDownloadAdmissionOfferData == false) {
                        _admissionOfferLastSyncAt = _appAdmissionOfferLastSyncAt;
                    }
                    _needDownloadAdmissionOfferData = true;
                    _appAdmissionOfferLastSyncAt = syncStatus.AppAdmissionOfferLastSyncAt.Value;
                }
                // Application forms are keyed on the server's enrolment-setting timestamps but
                // tracked in their own remembered fields. The same server value can therefore
                // trigger both application-form and enrolment-setting downloads.
                if (syncStatus.WebEnrolmentSettingLastSyncAt != null && (_webApplicationFormLastSyncAt == null || _webApplicationFormLastSyncAt < syncStatus.WebEnrolmentSettingLastSyncAt.Value)) {
                    _needDownloadApplicationFormData = true;
                    _applicationFormLastSyncAt = _webApplicationFormLastSyncAt;
                    _webApplicationFormLastSyncAt = syncStatus.WebEnrolmentSettingLastSyncAt.Value;
                }
                if (syncStatus.AppEnrolmentSettingLastSyncAt != null && (_appApplicationFormLastSyncAt == null || _appApplicationFormLastSyncAt < syncStatus.AppEnrolmentSettingLastSyncAt.Value)) {
                    if ((syncStatus.AppEnrolmentSettingLastSyncAt < syncStatus.WebEnrolmentSettingLastSyncAt) || _needDownloadApplicationFormData == false) {
                        _applicationFormLastSyncAt = _appApplicationFormLastSyncAt;
                    }
                    _needDownloadApplicationFormData = true;
                    _appApplicationFormLastSyncAt = syncStatus.AppEnrolmentSettingLastSyncAt.Value;
                }
                // With no remembered web time the settings are always downloaded. The since-point
                // stays null and the remembered times are left untouched, so this branch fires
                // again on every call until they are set elsewhere.
                if (_webEnrolmentSettingLastSyncAt == null) {
                    _needDownloadEnrolmentSettingData = true;
                }
                else {
                    // Unlike the other entities, this check runs only once a remembered web time
                    // exists.
                    if (syncStatus.WebEnrolmentSettingLastSyncAt != null && _webEnrolmentSettingLastSyncAt < syncStatus.WebEnrolmentSettingLastSyncAt.Value) {
                        _needDownloadEnrolmentSettingData = true;
                        _enrolmentSettingLastSyncAt = _webEnrolmentSettingLastSyncAt;
                        _webEnrolmentSettingLastSyncAt = syncStatus.WebEnrolmentSettingLastSyncAt.Value;
                    }
                    // Same app-side rule as the other entities: the older remembered app time
                    // becomes the since-point when web did not trigger or the server's app time is
                    // earlier than its web time.
                    if (syncStatus.AppEnrolmentSettingLastSyncAt != null && (_appEnrolmentSettingLastSyncAt == null || _appEnrolmentSettingLastSyncAt < syncStatus.AppEnrolmentSettingLastSyncAt.Value)) {
                        if ((syncStatus.AppEnrolmentSettingLastSyncAt < syncStatus.WebEnrolmentSettingLastSyncAt) || _needDownloadEnrolmentSettingData == false) {
                            _enrolmentSettingLastSyncAt = _appEnrolmentSettingLastSyncAt;
                        }
                        _needDownloadEnrolmentSettingData = true;
                        _appEnrolmentSettingLastSyncAt = syncStatus.AppEnrolmentSettingLastSyncAt.Value;
                    }
                }
                // Deleted objects have only a web timestamp on the server side.
                if (syncStatus.WebDeletedObjectsLastSyncAt != null && (_webDeletedObjectsLastSyncAt == null || _webDeletedObjectsLastSyncAt < syncStatus.WebDeletedObjectsLastSyncAt.Value)) {
                    _needDownloadDeletedObjectsData = true;
                    _deletedObjectsLastSyncAt = _webDeletedObjectsLastSyncAt;
                    // The remembered app time is set to the same server value as the web time, so
                    // both stay equal for this entity.
                    _appDeletedObjectsLastSyncAt = _webDeletedObjectsLastSyncAt = syncStatus.WebDeletedObjectsLastSyncAt.Value;
                }
                // Server page sizes override the defaults only when positive; zero or a negative
                // value keeps the default set at the top of the method.
                if (syncStatus.StudentPaginationSize != null && syncStatus.StudentPaginationSize > 0) {
                    Session.LiveSyncStudentPaginationSize = syncStatus.StudentPaginationSize.Value;
                }
                if (syncStatus.GradePaginationSize != null && syncStatus.GradePaginationSize > 0) {
                    Session.LiveSyncGradePaginationSize = syncStatus.GradePaginationSize.Value;
                }
                if (syncStatus.StudentCoursePaginationSize != null && syncStatus.StudentCoursePaginationSize > 0) {
                    Session.LiveSyncStudentCoursePaginationSize = syncStatus.StudentCoursePaginationSize.Value;
                }
                if (syncStatus.StudentClassPaginationSize != null && syncStatus.StudentClassPaginationSize > 0) {
                    Session.LiveSyncStudentClassPaginationSize = syncStatus.StudentClassPaginationSize.Value;
                }
                if (syncStatus.DocumentPaginationSize != null && syncStatus.DocumentPaginationSize > 0) {
                    Session.LiveSyncDocumentPaginationSize = syncStatus.DocumentPaginationSize.Value;
                }
                if (syncStatus.TelephonePaginationSize != null && syncStatus.TelephonePaginationSize > 0) {
                    Session.LiveSyncTelephonePaginationSize = syncStatus.TelephonePaginationSize.Value;
                }
                // One server value sets the page size for both application forms and enrolment
                // settings.
                if (syncStatus.ApplicationFormPaginationSize != null && syncStatus.ApplicationFormPaginationSize > 0) {
                    Session.LiveSyncEnrolmentSettingPaginationSize = Session.LiveSyncApplicationFormPaginationSize = syncStatus.ApplicationFormPaginationSize.Value;
                }
                if (syncStatus.DeletedObjectsPaginationSize != null && syncStatus.DeletedObjectsPaginationSize > 0) {
                    Session.LiveSyncDeletedObjectsPaginationSize = syncStatus.DeletedObjectsPaginationSize.Value;
                }
                // The polling interval follows the same rule: a non-positive or missing value
                // keeps the default of 30.
                if (syncStatus.PollingInterval != null && syncStatus.PollingInterval > 0) {
                    Session.LiveSyncPollingInterval = syncStatus.PollingInterval.Value;
                }
                if (syncStatus.AdmissionOfferPaginationSize != null && syncStatus.AdmissionOfferPaginationSize > 0) {
                    Session.LiveSyncAdmissionOfferPaginationSize = syncStatus.AdmissionOfferPaginationSize.Value;
                }
                // The server clock, when sent, replaces the local time set at the start.
                if (syncStatus.ServerTime != null) {
                    Session.ServerTime = syncStatus.ServerTime;
                }
            }
            catch (Exception e) {
                // Any exception, including a fault from the blocking call above, ends up here.
                // Fields already updated before the throw keep their new values.
                ErrorMessage = "Cannot check sync status data";
                Log.Event(ErrorMessage, e);
                return false;
            }
            // Reached only after the whole reply has been applied.
            return true;
        }

        /// <summary>
        /// Upserts the "Last Downloaded Cold Data At" app setting with the current time. It returns
        /// silently, saving nothing, when the context reports an error.
        /// </summary>
        private void SaveServerLastDownloadColdData() {
            using (var db = new DbContext()) {
                if (db.HasError) {
                    return;
                }
                // The whole settings table is loaded into memory and the key is matched there;
                // only the first match is updated if duplicates exist.
                var setting = db.Set<AppSetting>().ToList().FirstOrDefault(s => s.Key == "Last Downloaded Cold Data At");
                if (setting == null) {
                    // First run: the key is absent, so a new row is created with the current time.
                    setting = new AppSetting {
                        Key = "Last Downloaded Cold Data At",
                        Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'"),
                    };
                    db.Set<AppSetting>().Add(setting);
                }
                else {
                    // The value is local time written with a literal 'Z' suffix; no conversion to
                    // UTC is done.
                    setting.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                }
                // One save covers both the insert and the update case.
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Marks every stored student as needing its derived data recalculated. It does nothing if
        /// the context reports an error.
        /// </summary>
        private void MarkStudentNeedRecalculateData() {
            using (var db = new DbContext()) {
                if (db.HasError) {
                    return;
                }
                // Every student row is loaded at once and the flag is set in memory.
                var students = db.Set<Student>().ToList();
                foreach (var student in students) {
                    student.NeedRecalculateData = true;
                }
                // With no students there are no changes, and the save has nothing to write.
                db.SaveChanges();
            }
        }
    }
}
