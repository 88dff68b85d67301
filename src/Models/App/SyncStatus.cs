using Newtonsoft.Json;
using System;

namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// Class SyncStatus.
    /// This model holds values to keep a record of the data synchronization status
    /// between logged-in school (Admissions Plus) and Enrolment App.
    /// </summary>
    public class SyncStatus : Common.Models.BaseModel
    {
        /// <summary>
        /// Gets or sets the application/app student last synchronize at.
        /// It is the date and time recording the last changes of the data in Enrolment App
        /// that have been synchronized to Admissions Plus.
        /// </summary>
        /// <value>
        /// The application/app student last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_app_student")]
        public DateTime? AppStudentLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the website student last synchronize at.
        /// It is the date and time recording the last changes of the data in Admissions Plus
        /// that have been synchronized to Enrolment App.
        /// </summary>
        /// <value>
        /// The website student last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_aplus_student")]
        public DateTime? WebStudentLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the student pagination size.
        /// It is the number of records per page that will be loaded/read per request.
        /// </summary>
        /// <value>
        /// The student pagination size.
        /// </value>
        [JsonProperty("polling_per_page_student")]
        public int? StudentPaginationSize { get; set; }

        /// <summary>
        /// Gets or sets the application/app grade last synchronize at.
        /// It is the date and time recording the last changes of the data in Enrolment App
        /// that have been synchronized to Admissions Plus.
        /// </summary>
        /// <value>
        /// The application/app grade last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_app_exam_result")]
        public DateTime? AppGradeLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the website grade last synchronize at.
        /// It is the date and time recording the last changes of the data in Admissions Plus
        /// that have been synchronized to Enrolment App.
        /// </summary>
        /// <value>
        /// The website grade last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_aplus_exam_results")]
        public DateTime? WebGradeLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the grade pagination size.
        /// It is the number of records per page that will be loaded/read per request.
        /// </summary>
        /// <value>
        /// The grade pagination size.
        /// </value>
        [JsonProperty("polling_per_page_exam_result")]
        public int? GradePaginationSize { get; set; }

        /// <summary>
        /// Gets or sets the application/app student course last synchronize at.
        /// It is the date and time recording the last changes of the data in Enrolment App
        /// that have been synchronized to Admissions Plus.
        /// </summary>
        /// <value>
        /// The application/app student course last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_app_courses")]
        public DateTime? AppStudentCourseLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the website student course last synchronize at.
        /// It is the date and time recording the last changes of the data in Admissions Plus
        /// that have been synchronized to Enrolment App.
        /// </summary>
        /// <value>
        /// The website student course last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_aplus_student_course_registers")]
        public DateTime? WebStudentCourseLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the student course pagination size.
        /// It is the number of records per page that will be loaded/read per request.
        /// </summary>
        /// <value>
        /// The student course pagination size.
        /// </value>
        [JsonProperty("polling_per_page_courses")]
        public int? StudentCoursePaginationSize { get; set; }

        /// <summary>
        /// Gets or sets the application/app student class last synchronize at.
        /// It is the date and time recording the last changes of the data in Enrolment App
        /// that have been synchronized to Admissions Plus.
        /// </summary>
        /// <value>
        /// The application/app student class last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_app_classes")]
        public DateTime? AppStudentClassLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the website student class last synchronize at.
        /// It is the date and time recording the last changes of the data in Admissions Plus
        /// that have been synchronized to Enrolment App.
        /// </summary>
        /// <value>
        /// The website student class last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_aplus_student_clazz_registers")]
        public DateTime? WebStudentClassLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the student class pagination size.
        /// It is the number of records per page that will be loaded/read per request.
        /// </summary>
        /// <value>
        /// The student class pagination size.
        /// </value>
        [JsonProperty("polling_per_page_classes")]
        public int? StudentClassPaginationSize { get; set; }

        /// <summary>
        /// Gets or sets the application/app document last synchronize at.
        /// It is the date and time recording the last changes of the file in Enrolment App
        /// that have been synchronized to Admissions Plus.
        /// </summary>
        /// <value>
        /// The application/app document last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_app_document")]
        public DateTime? AppDocumentLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the website document last synchronize at.
        /// It is the date and time recording the last changes of the file in Admissions Plus
        /// that have been synchronized to Enrolment App.
        /// </summary>
        /// <value>
        /// The website document last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_aplus_document")]
        public DateTime? WebDocumentLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the document pagination size.
        /// It is the number of records per page that will be loaded/read per request.
        /// </summary>
        /// <value>
        /// The document pagination size.
        /// </value>
        [JsonProperty("polling_per_page_documents")]
        public int? DocumentPaginationSize { get; set; }

        /// <summary>
        /// Gets or sets the application/app telephone last synchronize at.
        /// It is the date and time recording the last changes of the data in Enrolment App
        /// that have been synchronized to Admissions Plus.
        /// </summary>
        /// <value>
        /// The application/app telephone last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_app_telephone")]
        public DateTime? AppTelephoneLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the application/app admission offer last synchronize at.
        /// It is the date and time recording the last changes of the data in Enrolment App
        /// that have been synchronized to Admissions Plus.
        /// </summary>
        /// <value>
        /// The application/app admission offer last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_app_offer")]
        public DateTime? AppAdmissionOfferLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the website telephone last synchronize at.
        /// It is the date and time recording the last changes of the data in Admissions Plus
        /// that have been synchronized to Enrolment App.
        /// </summary>
        /// <value>
        /// The website telephone last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_aplus_telephone")]
        public DateTime? WebTelephoneLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the website admission offer last synchronize at.
        /// It is the date and time recording the last changes of the data in Admissions Plus
        /// that have been synchronized to Enrolment App.
        /// </summary>
        /// <value>
        /// The website admission offer last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_aplus_offer")]
        public DateTime? WebAdmissionOfferLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the telephone pagination size.
        /// It is the number of records per page that will be loaded/read per request.
        /// </summary>
        /// <value>
        /// The telephone pagination size.
        /// </value>
        [JsonProperty("polling_per_page_telephones")]
        public int? TelephonePaginationSize { get; set; }

        /// <summary>
        /// Gets or sets the admission offer pagination size.
        /// It is the number of records per page that will be loaded/read per request.
        /// </summary>
        /// <value>
        /// The admission offer pagination size.
        /// </value>
        [JsonProperty("polling_per_page_offers")]
        public int? AdmissionOfferPaginationSize { get; set; }
        
        /// <summary>
        /// Gets or sets the application form last synchronize at.
        /// It is the date and time recording the last changes of the data in Enrolment App
        /// that have been synchronized to Admissions Plus.
        /// </summary>
        /// <value>
        /// The application form last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_app_application_form")]
        public DateTime? AppEnrolmentSettingLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the website application form last synchronize at.
        /// It is the date and time recording the last changes of the data in Admissions Plus
        /// that have been synchronized to Enrolment App.
        /// </summary>
        /// <value>
        /// The website application form last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_aplus_application_form")]
        public DateTime? WebEnrolmentSettingLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the application form pagination size.
        /// It is the number of records per page that will be loaded/read per request.
        /// </summary>
        /// <value>
        /// The application form pagination size.
        /// </value>
        [JsonProperty("polling_per_page_application_forms")]
        public int? ApplicationFormPaginationSize { get; set; }

        /// <summary>
        /// Gets or sets the application/app deleted objects last synchronize at.
        /// It is the date and time recording the last changes of the data in Enrolment App
        /// that have been synchronized to Admissions Plus.
        /// </summary>
        /// <value>
        /// The application/app deleted objects last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_app_deleted_objects")]
        public DateTime? AppDeletedObjectsLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the website deleted objects last synchronize at.
        /// It is the date and time recording the last changes of the data in Admissions Plus
        /// that have been synchronized to Enrolment App.
        /// </summary>
        /// <value>
        /// The website deleted objects last synchronize at.
        /// </value>
        [JsonProperty("last_updated_from_aplus_deleted_objects")]
        public DateTime? WebDeletedObjectsLastSyncAt { get; set; }

        /// <summary>
        /// Gets or sets the deleted objects pagination size.
        /// It is the number of records per page that will be loaded/read per request.
        /// </summary>
        /// <value>
        /// The deleted objects pagination size.
        /// </value>
        [JsonProperty("polling_per_page_deleted_objects")]
        public int? DeletedObjectsPaginationSize { get; set; }

        /// <summary>
        /// Gets or sets the loading waiting seconds.
        /// It is the number of seconds that Enrolment App must wait before sending
        /// next request to Admissions Plus server. Sending requests per seconds
        /// may cause high consumption of the Admissions Plus server performances.
        /// </summary>
        /// <value>
        /// The loading waiting seconds.
        /// </value>
        [JsonProperty("polling_time_interval")]
        public int? PollingInterval { get; set; }

        /// <summary>
        /// Gets or sets the pagination size.
        /// It is the number of records per page that will be loaded/read per request.
        /// </summary>
        /// <value>
        /// The pagination size.
        /// </value>
        [JsonProperty("polling_per_page")]
        public int? PaginationSize { get; set; }

        /// <summary>
        /// Gets or sets the server time.
        /// It is the date and time at the SERVER in which the API request is executed.
        /// </summary>
        /// <value>
        /// The server time.
        /// </value>
        [JsonProperty("server_time")]
        public DateTime? ServerTime { get; set; }

        /// <summary>
        /// Gets or sets the server last reset at.
        /// It is the date and time of the SERVER when the last reset initialize is performed.
        /// </summary>
        /// <value>
        /// The server last reset at.
        /// </value>
        [JsonProperty("last_reset_at")]
        public DateTime? ServerLastResetAt { get; set; }

        /// <summary>
        /// Gets or sets the server last reset settings at.
        /// It is the date and time of the SERVER when the last reset initialize settings is performed.
        /// </summary>
        /// <value>
        /// The server last reset settings at.
        /// </value>
        [JsonProperty("last_reset_settings_at")]
        public DateTime? ServerLastResetSettingsAt { get; set; }
    }
}
