/*
 * Reads the stored sync timestamps from the AppSetting table into this view model's fields and
 * into Session, so later sync steps know where to resume. One pass loads every setting row, picks
 * out each key by its exact text, and parses each value with one fixed format. For nine web-side
 * entity kinds, a value that is missing or won't parse marks that kind as an initial sync. The
 * timestamp is then seeded from the newest UpdatedAt in the matching local table and written back
 * to the setting when the row exists. App-side, deleted-object and server-reset keys are only
 * parsed, never seeded.
 */
using System;
using System.Linq;
using System.Windows;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using Common.Extensions;
using Common.ViewModels;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Fills the _web…LastSyncAt, _app…LastSyncAt and _isInitial…Sync fields plus two Session
        /// values. It never clears anything: when a key is missing or its text fails to parse, the
        /// field keeps whatever it held before the call. A second call after a successful one
        /// therefore leaves earlier values in place. The _isInitial…Sync flags are only ever set to
        /// true here, never back to false.
        /// </summary>
        private void ReloadAppSettings()
        {
            // The using block disposes the context on every path out of the method, including the
            // early return on error.
            using (var dbContext = new DbContext(null))
            {
                // On a failed context no setting is read, so every timestamp field, flag and
                // Session value stays as it was before the call.
                if (dbContext.HasError)
                {
                    // The only signal of failure is this message; the method has no return value
                    // to check.
                    ErrorMessage = dbContext.ErrorMessage;
                    return;
                }

                // Loading the whole table once lets all 22 key lookups below run over a single
                // in-memory list.
                var appSettings = dbContext.Set<AppSetting>().ToList();
                // Keys are compared with string ==, which is ordinal, so case and spacing must
                // match exactly. If two rows share a key, the first in list order wins, and a
                // missing key gives null.
                var appStudentLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "App Student Last Sync At");
                var appGradeLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "App Grade Last Sync At");
                var appStudentCourseLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "App Student Course Last Sync At");
                var appStudentClassLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "App Student Class Last Sync At");
                var appDocumentLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "App Document Last Sync At");
                var appTelephoneLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "App Telephone Last Sync At");
                var appEnrolmentSettingLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "App Enrolment Setting Last Sync At");
                var appDeletedObjectsLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "App Deleted Objects Last Sync At");
                var appApplicationFormLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "App Application Form Last Sync At");
                var appAdmissionOfferLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "App Admission Offer Last Sync At");
                var webStudentLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Web Student Last Sync At");
                var webGradeLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Web Grade Last Sync At");
                var webStudentCourseLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Web Student Course Last Sync At");
                var webStudentClassLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Web Student Class Last Sync At");
                var webDocumentLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Web Document Last Sync At");
                var webTelephoneLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Web Telephone Last Sync At");
                var webEnrolmentSettingLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Web Enrolment Setting Last Sync At");
                var webDeletedObjectsLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Web Deleted Objects Last Sync At");
                var webApplicationFormLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Web Application Form Last Sync At");
                var webAdmissionOfferLastSyncAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Web Admission Offer Last Sync At");
                // The two server keys feed Session rather than a field of this class.
                var serverLastResetAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Server Last Reset At");
                var serverLastResetSettingsAtAppSetting = appSettings.FirstOrDefault(s => s.Key == "Server Last Reset Settings At");

                // The ?. turns a missing setting row into a null string, which the parse guards
                // below handle the same way as blank or malformed text.
                var appStudentLastSyncAtStr = appStudentLastSyncAtAppSetting?.Value;
                var appGradeLastSyncAtStr = appGradeLastSyncAtAppSetting?.Value;
                var appStudentCourseLastSyncAtStr = appStudentCourseLastSyncAtAppSetting?.Value;
                var appStudentClassLastSyncAtStr = appStudentClassLastSyncAtAppSetting?.Value;
                var appDocumentLastSyncAtStr = appDocumentLastSyncAtAppSetting?.Value;
                var appTelephoneLastSyncAtStr = appTelephoneLastSyncAtAppSetting?.Value;
                var appEnrolmentSettingLastSyncAtStr = appEnrolmentSettingLastSyncAtAppSetting?.Value;
                var appDeletedObjectsLastSyncAtStr = appDeletedObjectsLastSyncAtAppSetting?.Value;
                var appApplicationFormLastSyncAtStr = appApplicationFormLastSyncAtAppSetting?.Value;
                var appAdmissionOfferLastSyncAtStr = appAdmissionOfferLastSyncAtAppSetting?.Value;
                var webStudentLastSyncAtStr = webStudentLastSyncAtAppSetting?.Value;
                var webGradeLastSyncAtStr = webGradeLastSyncAtAppSetting?.Value;
                var webStudentCourseLastSyncAtStr = webStudentCourseLastSyncAtAppSetting?.Value;
                var webStudentClassLastSyncAtStr = webStudentClassLastSyncAtAppSetting?.Value;
                var webDocumentLastSyncAtStr = webDocumentLastSyncAtAppSetting?.Value;
                var webTelephoneLastSyncAtStr = webTelephoneLastSyncAtAppSetting?.Value;
                var webEnrolmentSettingLastSyncAtStr = webEnrolmentSettingLastSyncAtAppSetting?.Value;
                var webDeletedObjectsLastSyncAtStr = webDeletedObjectsLastSyncAtAppSetting?.Value;
                var webApplicationFormLastSyncAtStr = webApplicationFormLastSyncAtAppSetting?.Value;
                var webAdmissionOfferLastSyncAtStr = webAdmissionOfferLastSyncAtAppSetting?.Value;
                var serverLastResetAtStr = serverLastResetAtAppSetting?.Value;
                var serverLastResetSettingsAtStr = serverLastResetSettingsAtAppSetting?.Value;

                // The format wants a time such as 14:07:09.123 followed by Z, with exactly three
                // fraction digits. Because 'Z' is quoted and DateTimeStyles.None is used, the Z is
                // matched only as a literal character. The result has Kind Unspecified and its
                // clock value is not shifted. Two fraction digits or a missing Z make the parse
                // fail, and the field is left untouched.
                if (webStudentLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(webStudentLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime value))
                {
                    // Once this is set, the seeding branch below is skipped and the flag for
                    // students is not raised.
                    _webStudentLastSyncAt = value;
                }

                // Reached both when the key is absent and when its text was blank or malformed,
                // provided no earlier call had already set the field.
                if (_webStudentLastSyncAt == null)
                {
                    // Tells the sync code that there was no usable stored resume point for
                    // students.
                    _isInitialStudentSync = true;

                    // Seeds the resume point from the newest UpdatedAt among local Student rows.
                    // This is a database query, not a lookup in the in-memory settings list. When
                    // it yields null, the next branch is skipped and the field stays null.
                    _webStudentLastSyncAt = dbContext.Set<Student>().Max(s => s.UpdatedAt);

                    // Both checks are needed: without a setting row there is nothing to write to,
                    // and a null Max has no Value to format. If the row is absent but Max gave a
                    // value, the field keeps that value without the UTC conversion below.
                    if (webStudentLastSyncAtAppSetting != null && _webStudentLastSyncAt != null)
                    {
                        // ToUniversalTime treats a Kind of Unspecified or Local as local time and
                        // shifts it by the machine's UTC offset; a value of Kind Utc comes back
                        // unchanged. At UTC+2, for example, 10:00:00.000 becomes 08:00:00.000.
                        _webStudentLastSyncAt = _webStudentLastSyncAt.Value.ToUniversalTime();
                        // Writes the converted time in the same format the parse above accepts, so
                        // the next call reads it back instead of seeding again. 08:00:00.000 is
                        // written with three fraction digits and a trailing Z. This assigns Value
                        // on the loaded entity only; the method issues no save of its own.
                        webStudentLastSyncAtAppSetting.Value = _webStudentLastSyncAt.Value.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                }

                // Grades repeat the student steps. Each out variable needs its own name because a
                // variable declared in an if condition stays in scope for the rest of the
                // enclosing using block, so reusing value would not compile.
                if (webGradeLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(webGradeLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime assessmentValue))
                {
                    _webGradeLastSyncAt = assessmentValue;
                }

                // Grade seeding reads GradeResult rows, the table whose UpdatedAt backs the grade
                // timestamp.
                if (_webGradeLastSyncAt == null)
                {
                    _isInitialGradeSync = true;

                    _webGradeLastSyncAt = dbContext.Set<GradeResult>().Max(s => s.UpdatedAt);

                    if (webGradeLastSyncAtAppSetting != null && _webGradeLastSyncAt != null)
                    {
                        // As with students, the conversion and write-back only happen when the
                        // setting row exists and GradeResult had a value.
                        _webGradeLastSyncAt = _webGradeLastSyncAt.Value.ToUniversalTime();
                        webGradeLastSyncAtAppSetting.Value = _webGradeLastSyncAt.Value.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                }

                // Student courses follow the same parse-or-seed steps, with StudentCourse as the
                // table for Max.
                if (webStudentCourseLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(webStudentCourseLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime studentCourseValue))
                {
                    _webStudentCourseLastSyncAt = studentCourseValue;
                }

                if (_webStudentCourseLastSyncAt == null)
                {
                    _isInitialStudentCourseSync = true;

                    _webStudentCourseLastSyncAt = dbContext.Set<StudentCourse>().Max(s => s.UpdatedAt);

                    if (webStudentCourseLastSyncAtAppSetting != null && _webStudentCourseLastSyncAt != null)
                    {
                        _webStudentCourseLastSyncAt = _webStudentCourseLastSyncAt.Value.ToUniversalTime();
                        webStudentCourseLastSyncAtAppSetting.Value = _webStudentCourseLastSyncAt.Value.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                }

                // Student classes follow the same steps, with StudentClass as the table for Max.
                if (webStudentClassLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(webStudentClassLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime studentClassValue))
                {
                    _webStudentClassLastSyncAt = studentClassValue;
                }

                if (_webStudentClassLastSyncAt == null)
                {
                    _isInitialStudentClassSync = true;

                    _webStudentClassLastSyncAt = dbContext.Set<StudentClass>().Max(s => s.UpdatedAt);

                    if (webStudentClassLastSyncAtAppSetting != null && _webStudentClassLastSyncAt != null)
                    {
                        _webStudentClassLastSyncAt = _webStudentClassLastSyncAt.Value.ToUniversalTime();
                        webStudentClassLastSyncAtAppSetting.Value = _webStudentClassLastSyncAt.Value.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                }

                // Documents follow the same steps, with Document.UpdatedAt as the seed source.
                if (webDocumentLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(webDocumentLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime documentValue))
                {
                    _webDocumentLastSyncAt = documentValue;
                }

                if (_webDocumentLastSyncAt == null)
                {
                    _isInitialDocumentSync = true;

                    _webDocumentLastSyncAt = dbContext.Set<Document>().Max(d => d.UpdatedAt);

                    if (webDocumentLastSyncAtAppSetting != null && _webDocumentLastSyncAt != null)
                    {
                        _webDocumentLastSyncAt = _webDocumentLastSyncAt.Value.ToUniversalTime();
                        webDocumentLastSyncAtAppSetting.Value = _webDocumentLastSyncAt.Value.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                }

                // Telephones follow the same steps, with Telephone.UpdatedAt as the seed source.
                if (webTelephoneLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(webTelephoneLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime telephoneValue))
                {
                    _webTelephoneLastSyncAt = telephoneValue;
                }

                if (_webTelephoneLastSyncAt == null)
                {
                    _isInitialTelephoneSync = true;

                    _webTelephoneLastSyncAt = dbContext.Set<Telephone>().Max(d => d.UpdatedAt);

                    if (webTelephoneLastSyncAtAppSetting != null && _webTelephoneLastSyncAt != null)
                    {
                        _webTelephoneLastSyncAt = _webTelephoneLastSyncAt.Value.ToUniversalTime();
                        webTelephoneLastSyncAtAppSetting.Value = _webTelephoneLastSyncAt.Value.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                }

                // Admission offers, application forms and enrolment settings come next, in that
                // order. Each block reads and writes only its own field, flag and setting, so
                // their order does not change the result.
                if (webAdmissionOfferLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(webAdmissionOfferLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime admissionOfferValue))
                {
                    _webAdmissionOfferLastSyncAt = admissionOfferValue;
                }

                if (_webAdmissionOfferLastSyncAt == null)
                {
                    _isInitialAdmissionOfferSync = true;

                    // Seeds from AdmissionOffer rows; a null result leaves the field null and the
                    // setting text as loaded.
                    _webAdmissionOfferLastSyncAt = dbContext.Set<AdmissionOffer>().Max(d => d.UpdatedAt);

                    if (webAdmissionOfferLastSyncAtAppSetting != null && _webAdmissionOfferLastSyncAt != null)
                    {
                        _webAdmissionOfferLastSyncAt = _webAdmissionOfferLastSyncAt.Value.ToUniversalTime();
                        webAdmissionOfferLastSyncAtAppSetting.Value = _webAdmissionOfferLastSyncAt.Value.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                }

                if (webApplicationFormLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(webApplicationFormLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime applicationFormValue))
                {
                    _webApplicationFormLastSyncAt = applicationFormValue;
                }

                if (_webApplicationFormLastSyncAt == null)
                {
                    _isInitialApplicationFormSync = true;

                    // Seeds from ApplicationForm rows under the same null rule.
                    _webApplicationFormLastSyncAt = dbContext.Set<ApplicationForm>().Max(d => d.UpdatedAt);

                    if (webApplicationFormLastSyncAtAppSetting != null && _webApplicationFormLastSyncAt != null)
                    {
                        _webApplicationFormLastSyncAt = _webApplicationFormLastSyncAt.Value.ToUniversalTime();
                        webApplicationFormLastSyncAtAppSetting.Value = _webApplicationFormLastSyncAt.Value.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                }

                if (webEnrolmentSettingLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(webEnrolmentSettingLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime enrolmentSettingValue))
                {
                    _webEnrolmentSettingLastSyncAt = enrolmentSettingValue;
                }

                if (_webEnrolmentSettingLastSyncAt == null)
                {
                    _isInitialEnrolmentSettingSync = true;

                    // Seeds from EnrolmentSetting rows, the last of the nine kinds that get a
                    // database fallback.
                    _webEnrolmentSettingLastSyncAt = dbContext.Set<EnrolmentSetting>().Max(d => d.UpdatedAt);

                    if (webEnrolmentSettingLastSyncAtAppSetting != null && _webEnrolmentSettingLastSyncAt != null)
                    {
                        _webEnrolmentSettingLastSyncAt = _webEnrolmentSettingLastSyncAt.Value.ToUniversalTime();
                        webEnrolmentSettingLastSyncAtAppSetting.Value = _webEnrolmentSettingLastSyncAt.Value.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                }

                // Deleted objects are only parsed. Unlike the nine kinds above, a missing or bad
                // value gets no seed from the database and raises no initial flag, so the field
                // can stay null.
                if (webDeletedObjectsLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(webDeletedObjectsLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime deletedObjectsValue))
                {
                    _webDeletedObjectsLastSyncAt = deletedObjectsValue;
                }

                // The app-side timestamps are parsed the same way but have no fallback: none of
                // them raises an _isInitial flag, queries a table or writes back to its setting.
                if (appStudentLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(appStudentLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime appStudentValue))
                {
                    _appStudentLastSyncAt = appStudentValue;
                }

                if (appGradeLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(appGradeLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime appGradeValue))
                {
                    _appGradeLastSyncAt = appGradeValue;
                }

                if (appStudentCourseLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(appStudentCourseLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime appStudentCourseValue))
                {
                    _appStudentCourseLastSyncAt = appStudentCourseValue;
                }

                if (appStudentClassLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(appStudentClassLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime appStudentClassValue))
                {
                    _appStudentClassLastSyncAt = appStudentClassValue;
                }

                if (appDocumentLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(appDocumentLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime appDocumentValue))
                {
                    _appDocumentLastSyncAt = appDocumentValue;
                }

                if (appTelephoneLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(appTelephoneLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime appTelephoneValue))
                {
                    _appTelephoneLastSyncAt = appTelephoneValue;
                }

                // The app-side order differs from the web-side order, but each block touches only
                // its own field, so that has no effect.
                if (appAdmissionOfferLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(appAdmissionOfferLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime appAdmissionOfferValue))
                {
                    _appAdmissionOfferLastSyncAt = appAdmissionOfferValue;
                }

                if (appApplicationFormLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(appApplicationFormLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime appApplicationFormValue))
                {
                    _appApplicationFormLastSyncAt = appApplicationFormValue;
                }

                if (appEnrolmentSettingLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(appEnrolmentSettingLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime appEnrolmentSettingValue))
                {
                    _appEnrolmentSettingLastSyncAt = appEnrolmentSettingValue;
                }

                // Like the web deleted-objects value, this one is parsed only and keeps its
                // earlier value on failure.
                if (appDeletedObjectsLastSyncAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(appDeletedObjectsLastSyncAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime appDeletedObjectsValue))
                {
                    _appDeletedObjectsLastSyncAt = appDeletedObjectsValue;
                }

                // Session values are replaced only on a successful parse; otherwise Session keeps
                // what it held.
                if (serverLastResetAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(serverLastResetAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime serverLastResetValue))
                {
                    // Assigned as parsed, with Kind Unspecified; no UTC conversion is applied to
                    // either server value.
                    Session.ServerLastResetAt = serverLastResetValue;
                }

                // This is the last read; after it the context is disposed, and the setting
                // entities modified above are left as they are.
                if (serverLastResetSettingsAtStr.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(serverLastResetSettingsAtStr, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime serverLastResetSettingsValue))
                {
                    Session.ServerLastResetSettingsAt = serverLastResetSettingsValue;
                }
            }
        }
    }
}
