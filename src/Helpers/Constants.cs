/*
 * Collects the application's fixed values in one place: on-screen text, WPF pack URIs for bundled
 * images, server endpoint paths and page sizes, status, type and property codes, grid column keys,
 * settings keys and a few layout sizes. Every member is a const except the role list, which is a
 * static readonly array, so nothing here changes at run time and no call order is involved. A
 * const is copied into each compiled caller, so an edit takes effect only in code rebuilt against
 * this class. Several constants in different groups hold the same text, and a string comparison
 * cannot tell them apart.
 */
using System.Windows;
using System.Windows.Media;

namespace AdmissionsPlus.Helpers;

/// <summary>
/// Holds no instance state and no methods; callers read members through the type name, for example
/// Constants.CONTENT_NEXT.
/// </summary>
public class Constants
{
    #region GENERAL

    public const string APP_FULL_NAME = "Pelvania Enrolment App";
    public const string APP_SHORT_NAME = "Enrolment App";
    public const string UPDATER_FULL_NAME = "Pelvania Enrolment Updater";
    /// <summary>
    /// Contains only lower-case letters and hyphens, which URI scheme syntax allows, so it can be
    /// registered and used as a scheme name as it stands.
    /// </summary>
    public const string APP_URI_SCHEME = "pelvania-enrolment-app";
    public const string CATEGORY_LOG = "Log";
    /// <summary>
    /// In .NET custom format syntax, HH is the 24-hour hour, fff is milliseconds and the quoted 'Z'
    /// is copied as a literal letter, so 13:05:09.042 renders as "13:05:09.042Z". The pattern only
    /// appends that letter and does not convert the value's time zone.
    /// </summary>
    public const string LOCAL_DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff'Z'";

    #endregion

    #region RESOURCES

    public const int APP_MINIMUM_AVAILABLE_RAM = 512;
    /// <summary>
    /// The "application:,,," authority is WPF's pack URI form for resources built into the
    /// application assembly, with the commas standing in for the escaped slashes.
    /// </summary>
    public const string RESOURCE_BASE = "pack://application:,,,/";
    /// <summary>
    /// RESOURCE_ASSETS, RESOURCE_IMAGES and RESOURCE_LOGOS each write out the full prefix instead
    /// of concatenating RESOURCE_BASE, so a change to the base must be repeated in all three.
    /// </summary>
    public const string RESOURCE_ASSETS = "pack://application:,,,/Assets/";
    public const string RESOURCE_IMAGES = "pack://application:,,,/Assets/Images/";
    public const string RESOURCE_LOGOS = "pack://application:,,,/Assets/Logos/";
    public const string RESOURCE_IMAGE_TRANSPARENT = RESOURCE_IMAGES + "Transparent.png";
    public const string RESOURCE_IMAGE_DEFAULT_USER = RESOURCE_IMAGES + "DefaultUser.png";
    public const string RESOURCE_IMAGE_DEFAULT_SCHOOL = RESOURCE_IMAGES + "DefaultSchool.png";
    /// <summary>
    /// These folder prefixes end in '/', so file names are appended to them directly with no
    /// separator of their own.
    /// </summary>
    public const string RESOURCE_FEEDBACK = RESOURCE_IMAGES + "Feedback/";
    public const string RESOURCE_NO_DATA = RESOURCE_IMAGES + "NoData/";
    public const string RESOURCE_TEAM = RESOURCE_IMAGES + "Team/";
    public const string RESOURCE_APP_FEATURES = RESOURCE_IMAGES + "AppFeatures/";
    public const string RESOURCE_IMAGE_SHARE = RESOURCE_IMAGES + "Share.png";
    public const string RESOURCE_IMAGE_SUPPORT = RESOURCE_IMAGES + "Support.png";
    public const string RESOURCE_IMAGE_CELEBRATION = RESOURCE_IMAGES + "Celebration.png";
    public const string RESOURCE_IMAGE_SYSTEM_ERROR = RESOURCE_IMAGES + "SystemError.png";
    public const string RESOURCE_IMAGE_IDEA = RESOURCE_IMAGES + "Idea.png";
    /// <summary>
    /// The sub-folder is written into the file part, so both export images sit under
    /// Assets/Images/ExportType.
    /// </summary>
    public const string RESOURCE_IMAGE_EXPORT_TYPE_STUDENT = RESOURCE_IMAGES + "ExportType/EnrolledStudent.png";
    public const string RESOURCE_IMAGE_EXPORT_TYPE_APPLICATION = RESOURCE_IMAGES + "ExportType/ExistingApplication.png";

    public const string RESOURCE_IMAGE_DETRACTOR = RESOURCE_FEEDBACK + "Detractor.png";
    public const string RESOURCE_IMAGE_PASSIVE = RESOURCE_FEEDBACK + "Passive.png";
    public const string RESOURCE_IMAGE_PROMOTER = RESOURCE_FEEDBACK + "Promoter.png";

    /// <summary>
    /// Each no-data image resolves under Assets/Images/NoData, for example
    /// ".../Assets/Images/NoData/NoStudentData.png".
    /// </summary>
    public const string RESOURCE_IMAGE_NO_STUDENT_DATA = RESOURCE_NO_DATA + "NoStudentData.png";
    public const string RESOURCE_IMAGE_NO_APPLICATION_DATA = RESOURCE_NO_DATA + "NoApplicationData.png";
    public const string RESOURCE_IMAGE_NO_CONTACT_DATA = RESOURCE_NO_DATA + "NoContactData.png";
    public const string RESOURCE_IMAGE_NO_ADDRESS_DATA = RESOURCE_NO_DATA + "NoAddressData.png";
    public const string RESOURCE_IMAGE_NO_CLASS_DATA = RESOURCE_NO_DATA + "NoClassData.png";
    public const string RESOURCE_IMAGE_NO_REGISTRATION_GROUP_DATA = RESOURCE_NO_DATA + "NoRegistrationGroupData.png";

    /// <summary>
    /// Built on RESOURCE_LOGOS rather than RESOURCE_IMAGES, so it resolves to
    /// ".../Assets/Logos/Logo-Small.png", while the team image below sits under Assets/Images/Team.
    /// </summary>
    public const string RESOURCE_IMAGE_LOGO_SMALL = RESOURCE_LOGOS + "Logo-Small.png";
    public const string RESOURCE_IMAGE_TEAM_ADMISSIONS_PLUS = RESOURCE_TEAM + "AdmissionsPlus.png";

    #endregion

    #region MESSAGES
    /// <summary>
    /// Messages are complete sentences shown as they are. Any change to their wording is a change
    /// to what the user sees.
    /// </summary>
    public const string MESSAGE_SIGN_IN_CHECK_PROXY_SETTINGS = "Cannot connect to A+ server, please check your Proxy settings";
    public const string MESSAGE_SELECT_STUDENTS = "Please select at least one Student in order to continue to next step";
    public const string MESSAGE_IMPORT_APPLICATIONS_SELECT_FORMS = "Please select an Application form before importing applications";
    public const string MESSAGE_REFRESH_SUCCESSFULLY = "Refresh successfully";
    public const string MESSAGE_REFRESH_FAILED = "Refresh failed";
    public const string MESSAGE_REFRESHING_DATA = "Refreshing data";
    public const string MESSAGE_NO_ACTIVE_APPLICATION_FORMS = "We cannot find any active application forms";
    public const string MESSAGE_LOADING_APPLICATION_FORM_DATA = "Loading application form data";
    /// <summary>
    /// The embedded "\r\n" is a Windows line break, so the text displays as two lines, with "Please
    /// try again!" on the second.
    /// </summary>
    public const string MESSAGE_ADMISSIONS_PLUS_UNEXPECTED_ERROR = "Cannot validate student data on A+ server.\r\nPlease try again!";
    public const string MESSAGE_INVALID_APPLICATION_FORM_ID = "The application form you chose has an invalid ID.\r\nPlease contact the support team and try again!";
    public const string MESSAGE_HOW_TO_ACTIVATE_APPLICATION_FORM = "Please click here to see how to activate your application form.";
    /// <summary>
    /// A single long line with no embedded breaks, so any wrapping depends on the control that
    /// shows it.
    /// </summary>
    public const string MESSAGE_NO_APPLICANT_DATA = "You do not currently have any applicants to import for this form. Please either import them from your SIMS database to A+ or alternatively select another active form.";

    #endregion


    #region API

    /// <summary>
    /// The live host is this subdomain plus one of the suffixes below, e.g. "demo" +
    /// ".pelvania-enrolment.example/" gives "demo.pelvania-enrolment.example/".
    /// </summary>
    public const string API_LIVE_SYNC_BASE_DOMAIN = "demo";
    /// <summary>
    /// Both suffixes end in '/' and the endpoint paths below have no leading slash, so joining
    /// subdomain, suffix and path by plain concatenation gives exactly one separator between host
    /// and path.
    /// </summary>
    public const string API_LIVE_SYNC_URL_SUFFIX = ".pelvania-enrolment.example/";
    /// <summary>
    /// Differs from the live suffix only in the domain part, so the same subdomain pairs with
    /// either one.
    /// </summary>
    public const string API_TEST_LIVE_SYNC_URL_SUFFIX = ".pelvania-test.example/";

    /// <summary>
    /// Endpoint values are relative paths. Some carry two segments, such as
    /// "school_systems/sync_aplus_data", and the rest are a single resource name.
    /// </summary>
    public const string API_LIVE_SYNC_NEW_SCHOOL = "school_systems/sync_aplus_data";
    public const string API_LIVE_SYNC_SUBMIT_STUDENT_DETAIL = "students/submit_student_courses";
    /// <summary>
    /// CREATE_NEW_STUDENT and STUDENTS both hold "students", so the two names differ only in intent
    /// and point at the same path.
    /// </summary>
    public const string API_LIVE_SYNC_CREATE_NEW_STUDENT = "students";
    public const string API_LIVE_SYNC_CHECK_STATUS = "school_systems/last_updated_time";
    public const string API_LIVE_SYNC_LOGIN = "staffs/login";
    public const string API_LIVE_SYNC_STUDENTS = "students";
    public const string API_LIVE_SYNC_GUARDIANS = "guardians";
    /// <summary>
    /// The path is "exam_results" even though the constant says grade results; the matching
    /// deleted-object type below is "ExamResult".
    /// </summary>
    public const string API_LIVE_SYNC_GRADE_RESULTS = "exam_results";
    public const string API_LIVE_SYNC_STUDENT_COURSES = "student_course_registers";
    public const string API_LIVE_SYNC_STUDENT_CLASSES = "student_clazz_registers";
    public const string API_LIVE_SYNC_DOCUMENTS = "documents";
    public const string API_LIVE_SYNC_TELEPHONES = "telephones";
    public const string API_LIVE_SYNC_APPLICATION_FORMS = "application_forms";
    public const string API_LIVE_SYNC_STAFFS = "staffs";
    public const string API_LIVE_SYNC_GENERAL_REQUIREMENTS = "general_requirements";
    public const string API_LIVE_SYNC_ADMISSION_GROUPS = "admission_groups";
    public const string API_LIVE_SYNC_ADMISSION_GROUP_NOTES = "admission_group_notes";
    public const string API_LIVE_SYNC_SCHOOL_HISTORIES = "school_histories";
    public const string API_LIVE_SYNC_ADMISSION_OFFERS = "offers";    
    public const string API_LIVE_SYNC_STUDENT_DETAILS = "admission_students";
    public const string API_LIVE_SYNC_COURSE_SPECIFIC_REQUIREMENTS = "course_requirement_links";
    public const string API_LIVE_SYNC_STUDENT_REFERENCE_RECORDS = "reference_records";
    public const string API_LIVE_SYNC_STUDENT_REFERENCES = "references";
    public const string API_LIVE_SYNC_QUALIFICATIONS = "qualifications";
    public const string API_LIVE_SYNC_DEPENDENT_COURSES = "dependent_courses";
    public const string API_LIVE_SYNC_SPECIFIC_REQUIREMENTS = "specific_requirements";
    public const string API_LIVE_SYNC_SPECIFIC_REQUIREMENT_GROUPS = "specific_requirement_groups";
    public const string API_LIVE_SYNC_CONVERSION_GRADES = "conversion_grades";    
    public const string API_LIVE_SYNC_FORM_GROUPS = "form_groups";
    public const string API_LIVE_SYNC_BLOCKS = "blocks";
    public const string API_LIVE_SYNC_CLASS_BLOCKS = "clazzs_blocks_registers";
    public const string API_LIVE_SYNC_STEPS = "application_steps";
    /// <summary>
    /// SECTIONS, SECTIONS_PROPERTIES and STUDENT_PROPERTIES map to custom_forms, custom_fields and
    /// custom_attributes, so when tracing server calls, search by these values rather than by the
    /// constant names.
    /// </summary>
    public const string API_LIVE_SYNC_SECTIONS = "custom_forms";
    public const string API_LIVE_SYNC_PROPERTIES = "properties";
    public const string API_LIVE_SYNC_SECTIONS_PROPERTIES = "custom_fields";
    public const string API_LIVE_SYNC_STUDENT_PROPERTIES = "custom_attributes";
    public const string API_LIVE_SYNC_STUDENT_PROPERTY_FILES = "custom_attribute_files";
    public const string API_LIVE_SYNC_PROPERTY_OPTIONS = "options";    
    public const string API_LIVE_SYNC_COURSES = "courses";
    public const string API_LIVE_SYNC_CLASSES = "clazzs";
    public const string API_LIVE_SYNC_DELETED_OBJECTS = "deleted_objects";
    public const string API_LIVE_SYNC_ENROLMENT_SETTINGS = "enrolment_settings";
    public const string API_LIVE_SYNC_STUDENT_STATUS = "ready_to_sync_students";
    public const string API_LIVE_SYNC_SIBLINGS = "admission_siblings";
    /// <summary>
    /// Unlike its neighbours, this name has no SYNC part. Its path "database_status" is appended to
    /// the host like every other endpoint.
    /// </summary>
    public const string API_LIVE_ADMISSIONS_PLUS_SERVER_STATUS = "database_status";
    public const string API_LIVE_SYNC_SUPPORT_TICKET = "support_tickets";
    public const string API_LIVE_SYNC_APP_VERSIONS = "app_versions";

    /// <summary>
    /// The general page size is 1000. The entity-specific sizes below override it, and only
    /// students (500) and guardians (2000) differ from it.
    /// </summary>
    public const int API_LIVE_SYNC_DEFAULT_PER_PAGE = 1000;
    /// <summary>
    /// When students are fetched page by page at this size, 1,200 records take three requests: 500,
    /// 500 and 200.
    /// </summary>
    public const int API_LIVE_SYNC_DEFAULT_STUDENT_PER_PAGE = 500;
    public const int API_LIVE_SYNC_DEFAULT_GUARDIAN_PER_PAGE = 2000;
    public const int API_LIVE_SYNC_DEFAULT_GRADE_PER_PAGE = 1000;
    public const int API_LIVE_SYNC_DEFAULT_STUDENT_COURSE_PER_PAGE = 1000;
    public const int API_LIVE_SYNC_DEFAULT_STUDENT_CLASS_PER_PAGE = 1000;
    public const int API_LIVE_SYNC_DEFAULT_DOCUMENT_PER_PAGE = 1000;
    public const int API_LIVE_SYNC_DEFAULT_TELEPHONE_PER_PAGE = 1000;
    public const int API_LIVE_SYNC_DEFAULT_ADMISSION_OFFER_PER_PAGE = 1000;
    public const int API_LIVE_SYNC_DEFAULT_APPLICATION_FORM_PER_PAGE = 1000;
    public const int API_LIVE_SYNC_DEFAULT_STAFF_PER_PAGE = 1000;
    public const int API_LIVE_SYNC_DEFAULT_ENROLMENT_SETTING_PER_PAGE = 1000;
    public const int API_LIVE_SYNC_DEFAULT_DELETED_OBJECTS_PER_PAGE = 1000;
    public const int API_LIVE_SYNC_DEFAULT_POLLING_INTERVAL = 30;
    /// <summary>
    /// Error codes are strings with an "e" prefix, so they are compared as text and cannot be
    /// parsed as numbers; this login code sits apart from the e100 and e101 sync codes further
    /// down.
    /// </summary>
    public const string ERROR_CODE_LOGIN_INVALID_CREDENTIALS = "e401";

    #endregion

    #region BUTTON CONTENT

    /// <summary>
    /// Search prompts are in sentence case, while the CONTENT_ button captions that follow are all
    /// upper case.
    /// </summary>
    public const string SEARCH_STUDENTS = "Search students";
    public const string SEARCH_GRADES = "Search grades";
    /// <summary>
    /// Button captions are written in upper case in the strings themselves, so they appear that way
    /// however the control styles text.
    /// </summary>
    public const string CONTENT_BACK = "BACK";
    public const string CONTENT_NEXT = "NEXT";
    public const string CONTENT_REFRESH = "REFRESH";
    public const string CONTENT_IMPORT = "IMPORT";
    public const string CONTENT_RESET = "RESET";
    public const string CONTENT_EXPORT = "EXPORT";
    public const string CONTENT_CLOSE = "CLOSE";
    public const string CONTENT_CLOSE_APP = "CLOSE PELVANIA ENROLMENT APP";
    public const string CONTENT_ERROR = "ERROR";
    public const string CONTENT_SAVE = "SAVE";
    public const string CONTENT_CONNECT = "CONNECT";
    public const string CONTENT_UPLOAD_NOW = "UPLOAD NOW";
    public const string CONTENT_PROCEED_TO_RESET = "PROCEED TO RESET";
    public const string CONTENT_PROCEED_TO_DOWNLOAD = "PROCEED TO DOWNLOAD";
    /// <summary>
    /// The double spaces around the ampersand are part of the caption, as they are in
    /// CONTENT_VIEW_LOG.
    /// </summary>
    public const string CONTENT_CONNECT_AND_DOWNLOAD = "CONNECT  &  DOWNLOAD";
    public const string CONTENT_APPLY = "APPLY";
    public const string CONTENT_OPEN_LOG_FOLDER = "OPEN LOG FOLDER";
    public const string CONTENT_EXPORT_TO_EXCEL_FILE = "EXPORT TO EXCEL FILE";
    public const string CONTENT_ADD_A_NEW_SCHOOL = "ADD A NEW SCHOOL";
    public const string CONTENT_ADD_A_NEW_GRADE = "ADD A NEW GRADE";
    public const string CONTENT_ADD_A_NEW_TELEPHONE = "ADD A NEW TELEPHONE";
    public const string CONTENT_UPDATE = "UPDATE";
    public const string CONTENT_UPLOAD = "UPLOAD";
    public const string CONTENT_DELETE = "DELETE";
    public const string CONTENT_CANCEL = "CANCEL";
    public const string CONTENT_SAVE_ONLY = "SAVE ONLY";
    public const string CONTENT_CLICK_HERE_TO_CONTINUE = "CLICK HERE TO CONTINUE";
    public const string CONTENT_IGNORE_THIS_VERSION_AND_CONTINUE = "IGNORE THIS VERSION AND CONTINUE";
    public const string CONTENT_CONFIRM = "CONFIRM";
    public const string CONTENT_ENROL = "ENROL";
    public const string CONTENT_SIGN_IN = "SIGN IN";
    public const string CONTENT_GO_TO_COURSE_SELECTION = "GO TO THE COURSE SELECTION";
    public const string CONTENT_BACK_TO_STUDENT_PROFILE = "BACK TO THE STUDENT PROFILE";
    public const string CONTENT_AUTO_ALLOCATE_CLASSES = "AUTO ALLOCATE CLASSES";
    public const string CONTENT_UN_ENROL = "UN-ENROL";
    public const string CONTENT_ADD_GRADE = "ADD NEW GRADE";
    public const string CONTENT_ADD_TELEPHONE = "ADD NEW TELEPHONE";
    public const string CONTENT_CONFIRM_AND_NEXT = "CONFIRM AND NEXT";
    public const string CONTENT_TRY_AGAIN = "TRY AGAIN";
    public const string CONTENT_RETRY = "RETRY";
    public const string CONTENT_SUBMIT = "SUBMIT";
    public const string CONTENT_SKIP_AND_DO_NOT_SHOW_THIS_AGAIN = "SKIP & DO NOT SHOW THIS AGAIN";
    public const string CONTENT_VIEW_LOG = "VIEW LOG ON A+  &  SEND WELCOME EMAILS";
    public const string CONTENT_RESET_FILTERS = "RESET FILTERS";
    public const string CONTENT_ASK_SUPPORT_ABOUT_THIS = "ASK SUPPORT ABOUT THIS";
    public const string CONTENT_RAISE_A_SUPPORT_TICKET = "RAISE A SUPPORT TICKET";
    public const string CONTENT_UNLINK_ALL = "UNLINK ALL";
    public const string CONTENT_DOWNLOAD = "DOWNLOAD NEW VERSION HERE";
    public const string CONTENT_CONTINUE = "CONTINUE";
    public const string CONTENT_IGNORE_AND_CONTINUE = "IGNORE AND CONTINUE";
    public const string CONTENT_SKIP_AND_CONTINUE = "SKIP AND CONTINUE";
    public const string CONTENT_RESET_CONNECTION_SETTINGS = "RESET CONNECTION SETTINGS";
    /// <summary>
    /// Lacks the CONTENT_ prefix its neighbours use, but holds a caption of the same upper-case
    /// kind.
    /// </summary>
    public const string SEND_THE_DATA_ONLY_TO_STUDENTS_WITH_VALID_INFORMATION = "SEND THE DATA ONLY TO STUDENTS WITH VALID INFORMATION";

    #endregion

    #region COLUMNS

    /// <summary>
    /// Column keys are identifier-like words with no spaces, so one value can serve as both a key
    /// and a display name.
    /// </summary>
    public const string COLUMN_IS_SELECTED = "IsSelected";
    public const string COLUMN_PHOTO = "Photo";
    public const string COLUMN_LEGAL_FORENAME = "LegalForename";
    public const string COLUMN_LEGAL_SURNAME = "LegalSurname";
    public const string COLUMN_FORENAME = "Forename";
    public const string COLUMN_SURNAME = "Surname";
    public const string COLUMN_CHOSEN_NAME = "ChosenName";
    public const string COLUMN_MIDDLE_NAME = "MiddleName";
    public const string COLUMN_FULL_NAME = "FullName";
    public const string COLUMN_BIRTHDAY = "Birthday";
    public const string COLUMN_IMPORTED_ON = "ImportedOn";
    public const string COLUMN_GENDER = "Gender";
    public const string COLUMN_POST_CODE = "Postcode";
    public const string COLUMN_UNIQUE_PUPIL_NUMBER = "UniquePupilNumber";
    public const string COLUMN_APPLICATION_REFERENCE_NUMBER = "ApplicationReferenceNumber";
    public const string COLUMN_EMAIL = "Email";
    public const string COLUMN_TELEPHONE = "Telephone";
    public const string COLUMN_ADMISSIONS_STATUS = "AdmissionsStatus";
    public const string COLUMN_APPLICATION_STATUS = "ApplicationStatus";
    public const string COLUMN_STUDENT_STATUS = "StudentStatus";
    /// <summary>
    /// The only column key with a space and a '+', so it cannot double as an identifier the way the
    /// other keys can.
    /// </summary>
    public const string COLUMN_GROUPS = "A+ Groups";
    public const string COLUMN_HOUSE = "House";
    public const string COLUMN_TYPE = "Type";
    public const string COLUMN_IS_RESOLVED = "IsResolved";
    /// <summary>
    /// Holds "Status", the same text as COLUMN_GROUP_STATUS, and COLUMN_STUDENT_STATUS equals
    /// COLUMN_GROUP_STUDENT_STATUS, so a lookup by value cannot tell a column from a column group.
    /// </summary>
    public const string COLUMN_STATUS = "Status";
    public const string COLUMN_OFFER_STATUS = "OfferStatus";
    public const string COLUMN_UPDATED_BY = "UpdatedBy";
    public const string COLUMN_UPDATED_AT = "UpdatedAt";
    public const string COLUMN_ENROLLMENT_STATUS = "EnrollmentStatus";
    public const string COLUMN_CURRENT_SCHOOL = "CurrentSchool";
    public const string COLUMN_ROLE = "Role";
    public const string COLUMN_INTERNAL = "Internal";
    public const string COLUMN_IS_RED_FLAG = "IsRedFlag";
    public const string COLUMN_NEED_RECALCULATE_DATA = "NeedRecalculateData";
    public const string COLUMN_COLOR_CODING = "ColorCoding";
    public const string COLUMN_COLOR = "Color";
    public const string COLUMN_AVERAGE_POINT_SCORE = "AveragePointScore";
    public const string COLUMN_TOTAL_POINT_SCORE = "TotalPointScore";
    public const string COLUMN_CONFIRMED_SECTIONS = "ConfirmedSections";
    public const string COLUMN_SUBMITTED_AT = "SubmittedAt";
    public const string COLUMN_TITLE = "Title";
    public const string COLUMN_GRADE = "Grade";
    public const string COLUMN_QUALIFICATION_LEVEL = "QualificationLevel";
    public const string COLUMN_RECEIVED_DATE = "ReceivedDate";
    public const string COLUMN_RECEIVED_DATE_DATA = "ReceivedDateData";
    public const string COLUMN_GRADE_BY_REFEREE = "GradeByReferee";

    

    #endregion

    #region COLUMN GROUPS

    /// <summary>
    /// Column group keys. COLUMN_INDEX at the end of this group holds a column key, not a group
    /// key.
    /// </summary>
    public const string COLUMN_GROUP_ACTIONS = "Actions";
    public const string COLUMN_GROUP_STATUS = "Status";
    public const string COLUMN_GROUP_STUDENT_STATUS = "StudentStatus";
    public const string COLUMN_GROUP_UPLOAD_STATUS = "UploadStatus";
    public const string COLUMN_GROUP_OTHERS = "Others";
    public const string COLUMN_GROUP_VIEW_PROFILE = "ViewProfile";
    public const string COLUMN_INDEX = "Index";

    #endregion

    #region MENU NAMES

    /// <summary>
    /// Menu names are single capitalised words, matched by exact text.
    /// </summary>
    public const string MENU_WELCOME = "Welcome";
    public const string MENU_DASHBOARD = "Dashboard";
    public const string MENU_ENROLMENT = "Enrolment";
    public const string MENU_SETTINGS = "Settings";

    #endregion

    #region MODEL NAMES

    /// <summary>
    /// These values are the same text as SECTION_MODEL_USER through SECTION_MODEL_REFERENCE_RECORD
    /// further down, so changing one set without the other makes equal strings diverge.
    /// </summary>
    public const string MODEL_TYPE_USER = "User";
    public const string MODEL_TYPE_STUDENT = "Student";
    public const string MODEL_TYPE_GUARDIAN = "Guardian";
    public const string MODEL_TYPE_OTHER_GUARDIAN = "OtherGuardian";
    public const string MODEL_TYPE_CONTACT = "Contact";
    public const string MODEL_TYPE_REFERENCE = "Reference";
    public const string MODEL_TYPE_REFERENCE_RECORD = "ReferenceRecord";

    #endregion

    #region PROPERTY TYPES

    /// <summary>
    /// Property type codes are lower-case, underscore-joined words, apart from "textarea", which
    /// has no separator.
    /// </summary>
    public const string PROPERTY_TYPE_TEXT = "text";
    public const string PROPERTY_TYPE_TEXT_AREA = "textarea";
    public const string PROPERTY_TYPE_DATE = "date";
    public const string PROPERTY_TYPE_FILE_INPUT = "file_input";
    public const string PROPERTY_TYPE_MULTIPLE_FILES_INPUT = "multiple_files_input";
    public const string PROPERTY_TYPE_NUMBER = "number";
    public const string PROPERTY_TYPE_CURRENCY = "currency";
    public const string PROPERTY_TYPE_PERCENT = "percent";
    public const string PROPERTY_TYPE_BOOLEAN = "boolean";
    public const string PROPERTY_TYPE_ONE_CHOICE = "one_choice";
    public const string PROPERTY_TYPE_TICK_BOX = "tick_box";
    public const string PROPERTY_TYPE_MULTIPLE_CHOICES = "multiple_choices";
    public const string PROPERTY_TYPE_SINGLE_CHOICE_CHECKBOXES = "single_choice_checkboxes";
    public const string PROPERTY_TYPE_MULTIPLE_CHOICES_CHECKBOXES = "multiple_choices_checkboxes";
    public const string PROPERTY_TYPE_MULTIPLE_CHOICES_BOOLEAN = "multiple_choices_boolean";
    /// <summary>
    /// The last three of these codes repeat the values of SECTION_TYPE_PROOF_OF_GRADES,
    /// SECTION_TYPE_STATE_EXAM_RESULTS and SECTION_TYPE_UPLOADED_DOCUMENTS.
    /// </summary>
    public const string PROPERTY_TYPE_PROOF_OF_GRADES = "proof_of_grades";
    public const string PROPERTY_TYPE_STATE_EXAM_RESULTS = "state_exam_results";
    public const string PROPERTY_TYPE_UPLOADED_DOCUMENTS = "uploaded_documents";
    public const string PROPERTY_TYPE_GRADE_RESULTS = "grade_results";
    public const string PROPERTY_TYPE_SIGNATURE = "signature";

    #endregion

    #region LOG ACTIVITIES

    /// <summary>
    /// Log activity words are capitalised display terms. STUDENT and CONTACT repeat values held
    /// elsewhere, such as MODEL_TYPE_STUDENT and MODEL_TYPE_CONTACT.
    /// </summary>
    public const string IMPORT = "Import";
    public const string EXPORT = "Export";
    public const string STUDENTS = "Students";
    public const string APPLICATIONS = "Applications";
    public const string TRANSITION_DATA = "Transition data";
    public const string APPLICANTS = "Applicants";
    public const string PARENTS = "Parents";
    public const string CONTACT = "Contact";
    public const string STAFF = "Staff";
    public const string STUDENT = "Student";
    public const string CLASSES = "Classes";
    public const string SUCCESS = "Success";
    public const string FAILED = "Failed";
    public const string APPLICATION = "Application";

    #endregion

    #region EXPORT DATA TYPES

    /// <summary>
    /// The export type codes are lower case, unlike the capitalised "Student" and "Application" log
    /// words above.
    /// </summary>
    public const string EXPORT_STUDENT = "student";
    public const string EXPORT_APPLICATION = "application";

    #endregion

    #region DELETED OBJECT TYPES

    /// <summary>
    /// Deleted-object type names are PascalCase and do not always follow the constant name: GRADE
    /// is "ExamResult", and the class register is "StudentClazzRegister", with the same spelling as
    /// the "clazzs" endpoint paths.
    /// </summary>
    public const string DELETED_OBJECT_TYPE_STUDENT = "Student";
    public const string DELETED_OBJECT_TYPE_GRADE = "ExamResult";
    public const string DELETED_OBJECT_TYPE_STUDENT_COURSE = "StudentCourseRegister";
    public const string DELETED_OBJECT_TYPE_STUDENT_CLASS = "StudentClazzRegister";
    public const string DELETED_OBJECT_TYPE_DOCUMENT = "Document";
    public const string DELETED_OBJECT_TYPE_TELEPHONE = "Telephone";
    public const string DELETED_OBJECT_TYPE_STAFF = "Staff";

    #endregion

    #region SIZES

    /// <summary>
    /// Layout sizes are doubles. Both row heights are 60, and SIZE_PROPERTY_TITLE_WIDTH is 320.
    /// </summary>
    public const double SIZE_PROPERTY_TITLE_WIDTH = 320;
    public const double SIZE_GRADE_RESULT_ROW_HEIGHT = 60;
    public const double SIZE_TELEPHONE_ROW_HEIGHT = 60;

    #endregion

    #region ENROLMENT STATUS

    /// <summary>
    /// Enrolment statuses are title-case phrases with spaces. ENROLMENT_STATUS_PENDING and
    /// OFFER_STATUS_PENDING share the text "Pending".
    /// </summary>
    public const string ENROLMENT_STATUS_NONE = "None";
    public const string ENROLMENT_STATUS_ALL = "All";
    public const string ENROLMENT_STATUS_PENDING = "Pending";
    public const string ENROLMENT_STATUS_DETAILS_TO_BE_CHECKED = "Details To Be Checked";
    public const string ENROLMENT_STATUS_READY_TO_ENROL = "Ready To Enrol";
    public const string ENROLMENT_STATUS_ENROLLED = "Enrolled";
    public const string ENROLMENT_STATUS_ENROLMENT_WAITING = "Enrolment Waiting List";
    public const string ENROLMENT_STATUS_ENROLMENT_DECLINED = "Enrolment Declined";

    #endregion

    #region APPLICATION STATUS

    /// <summary>
    /// Application statuses are capitalised phrases. "Completed" and "Incomplete" also appear as
    /// REFERENCE_STATUS values with the same text.
    /// </summary>
    public const string APPLICATION_STATUS_COMPLETED = "Completed";
    public const string APPLICATION_STATUS_INCOMPLETE = "Incomplete";
    public const string APPLICATION_STATUS_AWAITING_REFERENCE = "Awaiting Reference";
    public const string APPLICATION_STATUS_DECLINED = "Declined";
    public const string APPLICATION_STATUS_WITHDRAWN = "Withdrawn";
    public const string APPLICATION_STATUS_DEADLINE_MISSED = "Deadline Missed";
    public const string APPLICATION_STATUS_WAITING_LIST = "Waiting List";
    public const string APPLICATION_STATUS_ADMITTED = "Admitted";

    #endregion

    #region OFFER STATUS
    /// <summary>
    /// Only two offer statuses are defined, and "Pending" is the same text as
    /// ENROLMENT_STATUS_PENDING.
    /// </summary>
    public const string OFFER_STATUS_PENDING = "Pending";
    public const string OFFER_STATUS_NO_OFFER = "No Offer";

    #endregion

    #region STUDENT COURSE STATUS

    /// <summary>
    /// Student course statuses are all lower case, unlike the capitalised course types below, so a
    /// case-sensitive comparison of "waiting list" with "Waiting list" does not match.
    /// </summary>
    public const string STUDENT_COURSE_STATUS_NONE = "none";
    public const string STUDENT_COURSE_STATUS_INTERESTED = "interested";
    public const string STUDENT_COURSE_STATUS_ENROLABLE = "enrolable";
    public const string STUDENT_COURSE_STATUS_ENROLLED = "enrolled";
    public const string STUDENT_COURSE_STATUS_RESERVE = "reserve";
    /// <summary>
    /// The constant is named OFFER_LIST, but its value is just "offer".
    /// </summary>
    public const string STUDENT_COURSE_STATUS_OFFER_LIST = "offer";
    public const string STUDENT_COURSE_STATUS_SELECTED_TO_ENROL = "selected_to_enrol";
    /// <summary>
    /// Uses a space where the other statuses use underscores, so it must be matched exactly as
    /// written.
    /// </summary>
    public const string STUDENT_COURSE_STATUS_WAITING_LIST = "waiting list";
    public const string STUDENT_COURSE_STATUS_WAITING_TO_ENROL = "waiting_to_enrol";
    public const string STUDENT_COURSE_STATUS_DECLINED = "declined";

    #endregion

    #region LIVE SYNC ERROR CODES

    /// <summary>
    /// Sync error codes are strings in the same "e" plus digits form as the login code, and are
    /// compared as text.
    /// </summary>
    public const string LIVE_SYNC_ERROR_STUDENT_UPDATED_BY_OTHER_TEACHER = "e100";
    public const string LIVE_SYNC_ERROR_CLASS_IS_FULL = "e101";

    #endregion

    #region COURSE TYPES

    /// <summary>
    /// Course types are capitalised phrases, and several share words with the lower-case student
    /// course statuses without sharing their text.
    /// </summary>
    public const string COURSE_TYPE_APPLICATION_FORM = "Application form";
    public const string COURSE_TYPE_ENROLMENT_FORM = "Enrolment form";
    public const string COURSE_TYPE_RESERVE = "Reserve";
    public const string COURSE_TYPE_OFFER_LIST = "Offer list";    
    /// <summary>
    /// Concatenated at compile time, this yields "All Offer list", which keeps the lower-case
    /// "list" from COURSE_TYPE_OFFER_LIST.
    /// </summary>
    public const string COURSE_TYPE_ALL_OFFER_LIST = "All " + COURSE_TYPE_OFFER_LIST;    
    public const string COURSE_TYPE_CONFIRM = "Confirm";    
    public const string COURSE_TYPE_ELIGIBLE = "Eligible";
    public const string COURSE_TYPE_WAITING_LIST = "Waiting list";

    #endregion

    #region FILTER STATUS

    /// <summary>
    /// The four colour names line up in order with the STUDENT_COLOR_CODE values in the next
    /// region: White, Green, Amber, Red.
    /// </summary>
    public const string STUDENT_COLOR_WHITE = "White";
    public const string STUDENT_COLOR_GREEN = "Green";
    public const string STUDENT_COLOR_AMBER = "Amber";
    public const string STUDENT_COLOR_RED = "Red";
    
    #endregion

    #region STUDENT COLOR CODE

    /// <summary>
    /// The six-digit white code has no alpha part, so WPF treats it as fully opaque.
    /// </summary>
    public const string STUDENT_COLOR_CODE_WHITE = "#FFFFFF";
    /// <summary>
    /// WPF reads an eight-digit hex colour as alpha first, then red, green and blue. The leading
    /// byte of each of these three codes is below FF, so the green, amber and red tints draw partly
    /// transparent over what lies behind them.
    /// </summary>
    public const string STUDENT_COLOR_CODE_GREEN = "#5e93c47d";
    public const string STUDENT_COLOR_CODE_AMBER = "#5effd966";
    public const string STUDENT_COLOR_CODE_RED = "#5bff0000";

    #endregion

    #region WIZARD STEP CODE

    /// <summary>
    /// Step codes are single lower-case words, and the basic details step uses the short "basic".
    /// </summary>
    public const string STEP_CODE_EDUCATION = "education";
    public const string STEP_CODE_BASIC_DETAILS = "basic";
    public const string STEP_CODE_GUARDIANS = "guardians";
    public const string STEP_CODE_SUPPORT = "support";
    public const string STEP_CODE_AGREEMENT = "agreement";


    #endregion

    #region SECTION MODEL TYPES

    /// <summary>
    /// The first five values match the MODEL_TYPE_ constants, and Sibling, SchoolHistory and School
    /// exist only in this set.
    /// </summary>
    public const string SECTION_MODEL_USER = "User";
    public const string SECTION_MODEL_STUDENT = "Student";
    public const string SECTION_MODEL_GUARDIAN = "Guardian";
    public const string SECTION_MODEL_OTHER_GUARDIAN = "OtherGuardian";
    public const string SECTION_MODEL_SIBLING = "Sibling";
    public const string SECTION_MODEL_SCHOOL_HISTORY = "SchoolHistory";
    public const string SECTION_MODEL_SCHOOL = "School";
    public const string SECTION_MODEL_REFERENCE = "Reference";
    public const string SECTION_MODEL_REFERENCE_RECORD = "ReferenceRecord";

    #endregion

    #region SECTION NAME

    /// <summary>
    /// Section names are display titles matched as whole text. SECTION_NAME_PHONES and
    /// SECTION_NAME_CONTACT_TELEPHONES both hold "Phones", so the two cannot be told apart by
    /// value.
    /// </summary>
    public const string SECTION_NAME_BASIC_DETAILS = "Basic Details";
    public const string SECTION_NAME_ADDRESSES = "Addresses";
    public const string SECTION_NAME_TELEPHONES_AND_EMAILS = "Telephones and Email Addresses";
    public const string SECTION_NAME_PHONES = "Phones";
    public const string SECTION_NAME_ETHNICITY = "Ethnicity";
    public const string SECTION_NAME_UPLOADED_DOCUMENTS = "Uploaded Documents";
    public const string SECTION_NAME_SCHOOL_HISTORY = "School History";
    public const string SECTION_NAME_REFERENCE = "Reference";
    public const string SECTION_NAME_REFERENCE_RECORD = "Reference Record";
    public const string SECTION_NAME_REFERENCE_INFO = "Reference Info";
    public const string SECTION_NAME_REFERENCE_EMAIL = "Reference Email";
    public const string SECTION_NAME_REFEREE_INFO = "Referee Info";
    public const string SECTION_NAME_FIRST_MEDIA_REFERENCE_DETAILS = "First Media Reference Details";
    public const string SECTION_NAME_CONTACT_DETAILS = "Parent/Carer contact details";
    public const string SECTION_NAME_ADDITIONAL_CONTACT_DETAILS = "Additional Contact Basic Details";
    public const string SECTION_NAME_CONTACT_ADDRESS = "Parent/Carer address";
    public const string SECTION_NAME_ADDITIONAL_CONTACT_ADDRESS = "Additional Contact Address";
    public const string SECTION_NAME_CONTACT_TELEPHONES = "Phones";
    public const string SECTION_NAME_CURRENT_SIBLINGS = "Current Siblings";
    public const string SECTION_NAME_FORMER_SIBLINGS = "Former Siblings";

    #endregion

    #region DOCUMENT TYPES

    /// <summary>
    /// Each enrolment form type is the matching application form type with an "enrolment_" prefix,
    /// so "exam" pairs with "enrolment_exam".
    /// </summary>
    public const string DOCUMENT_TYPE_APPLICATION_FORM_EXAMS = "exam";
    public const string DOCUMENT_TYPE_APPLICATION_FORM_OTHERS = "others";
    public const string DOCUMENT_TYPE_ENROLMENT_FORM_EXAMS = "enrolment_exam";
    public const string DOCUMENT_TYPE_ENROLMENT_FORM_OTHERS = "enrolment_others";

    #endregion
        
    #region SECTION TYPES

    /// <summary>
    /// These are lower-case codes, and three of them repeat PROPERTY_TYPE values of the same text.
    /// </summary>
    public const string SECTION_TYPE_GRADES = "grades";
    public const string SECTION_TYPE_TELEPHONES = "telephones";
    public const string SECTION_TYPE_PROOF_OF_GRADES = "proof_of_grades";
    public const string SECTION_TYPE_STATE_EXAM_RESULTS = "state_exam_results";
    public const string SECTION_TYPE_UPLOADED_DOCUMENTS = "uploaded_documents";

    #endregion

    #region STUDENT PROPERTY CODES

    /// <summary>
    /// Property codes do not follow the constant names: the legal forename is "first_name" and the
    /// legal surname is "last_name".
    /// </summary>
    public const string PROPERTY_CODE_LEGAL_FORENAME = "first_name";
    public const string PROPERTY_CODE_LEGAL_SURNAME = "last_name";
    public const string PROPERTY_CODE_PREFERRED_FORENAME = "preferred_forename";
    public const string PROPERTY_CODE_PREFERRED_SURNAME = "preferred_surname";
    public const string PROPERTY_CODE_EMAIL = "email";
    public const string PROPERTY_CODE_GENDER = "gender";
    public const string PROPERTY_CODE_BIRTHDAY = "birthday";
    public const string PROPERTY_CODE_PHONE_TYPE = "phone_type";
    public const string PROPERTY_CODE_EXAM_DOCUMENTS = "copy_of_exam_results";
    public const string PROPERTY_CODE_OTHER_DOCUMENTS = "documentation_for_additional_support";
    public const string PROPERTY_CODE_AVATAR = "avatar";

    #endregion
   
    #region QUALIFICATION

    public const string QUALIFICATION_BLANK_ITEM = "";    
    /// <summary>
    /// Grade result types are PascalCase model names, and "User" also appears as MODEL_TYPE_USER
    /// and SECTION_MODEL_USER.
    /// </summary>
    public const string GRADE_RESULT_TYPE_USER = "User";
    public const string GRADE_RESULT_TYPE_SPECIFIC_REQUIREMENT_GROUP = "SpecificRequirementGroup";
    public const string GRADE_RESULT_TYPE_APPLICATION_FORM = "ApplicationForm";
    public const string QUALIFICATION_TYPE_GCSE = "GCSE";
    public const string QUALIFICATION_TYPE_OTHER = "Other";
    /// <summary>
    /// These subject titles contain parentheses, commas and an ampersand, so any match against them
    /// must reproduce every character.
    /// </summary>
    public const string QUALIFICATION_TITLE_ART_AND_DESIGN = "Art and Design (Fine Art, Photography, Graphics, Craft)";
    public const string QUALIFICATION_TITLE_RELIGIOUS_STUDIES = "Religious Studies (Philosophy & Ethics)";
    /// <summary>
    /// Qualification statuses are capitalised, while TEST_STATUS_PASSED is lower case.
    /// </summary>
    public const string QUALIFICATION_STATUS_PREDICTED = "Predicted";
    public const string QUALIFICATION_STATUS_ACHIEVED = "Achieved";
    public const string TEST_STATUS_PASSED = "passed";

    #endregion

    #region GENERAL REQUIREMENT
    /// <summary>
    /// The two requirement names are title-case phrases matched by exact text.
    /// </summary>
    public const string GENERAL_REQUIREMENT_ALL_GRADES = "All Grades";
    public const string GENERAL_REQUIREMENT_AVERAGE_OF_TOP_GRADES = "Average Of Top Grades";    
    
    #endregion

    #region APP SETTING CODES

    /// <summary>
    /// Settings keys are readable phrases with spaces. If values are saved under these keys,
    /// renaming one stops it matching what was saved under the old text.
    /// </summary>
    public const string APP_SETTING_KEY_SCHOOL_URL = "School URL";
    public const string APP_SETTING_KEY_PAGINATION_SIZE = "Pagination size";
    public const string APP_SETTING_KEY_RECEIVED_DATES = "Received Dates";
    public const string APP_SETTING_KEY_ENABLE_OFFER_CONTRACT = "Enable Offer Contract";
    public const string APP_SETTING_KEY_SCHOOL_NAME = "School Name";
    public const string APP_SETTING_KEY_SCHOOL_LOGO_URL = "School Logo URL";
    public const string APP_SETTING_KEY_APP_VERSION = "App Version";
    /// <summary>
    /// The "App … Last Sync At" keys pair one-to-one with the "Web … Last Sync At" keys below.
    /// There are ten of each, covering the same entities in the same order, from Student to Deleted
    /// Objects.
    /// </summary>
    public const string APP_SETTING_KEY_APP_STUDENT_LAST_SYNC_AT = "App Student Last Sync At";
    public const string APP_SETTING_KEY_APP_GRADE_LAST_SYNC_AT = "App Grade Last Sync At";
    public const string APP_SETTING_KEY_APP_STUDENT_COURSE_LAST_SYNC_AT = "App Student Course Last Sync At";
    public const string APP_SETTING_KEY_APP_STUDENT_CLASS_LAST_SYNC_AT = "App Student Class Last Sync At";
    public const string APP_SETTING_KEY_APP_DOCUMENT_LAST_SYNC_AT = "App Document Last Sync At";
    public const string APP_SETTING_KEY_APP_TELEPHONE_LAST_SYNC_AT = "App Telephone Last Sync At";
    public const string APP_SETTING_KEY_APP_ADMISSION_OFFER_LAST_SYNC_AT = "App Admission Offer Last Sync At";
    public const string APP_SETTING_KEY_APP_APPLICATION_FORM_LAST_SYNC_AT = "App Application Form Last Sync At";
    public const string APP_SETTING_KEY_APP_ENROLMENT_SETTING_LAST_SYNC_AT = "App Enrolment Setting Last Sync At";
    public const string APP_SETTING_KEY_APP_DELETED_OBJECTS_LAST_SYNC_AT = "App Deleted Objects Last Sync At";
    public const string APP_SETTING_KEY_WEB_STUDENT_LAST_SYNC_AT = "Web Student Last Sync At";
    public const string APP_SETTING_KEY_WEB_GRADE_LAST_SYNC_AT = "Web Grade Last Sync At";
    public const string APP_SETTING_KEY_WEB_STUDENT_COURSE_LAST_SYNC_AT = "Web Student Course Last Sync At";
    public const string APP_SETTING_KEY_WEB_STUDENT_CLASS_LAST_SYNC_AT = "Web Student Class Last Sync At";
    public const string APP_SETTING_KEY_WEB_DOCUMENT_LAST_SYNC_AT = "Web Document Last Sync At";
    public const string APP_SETTING_KEY_WEB_TELEPHONE_LAST_SYNC_AT = "Web Telephone Last Sync At";
    public const string APP_SETTING_KEY_WEB_ADMISSION_OFFER_LAST_SYNC_AT = "Web Admission Offer Last Sync At";
    public const string APP_SETTING_KEY_WEB_APPLICATION_FORM_LAST_SYNC_AT = "Web Application Form Last Sync At";
    public const string APP_SETTING_KEY_WEB_ENROLMENT_SETTING_LAST_SYNC_AT = "Web Enrolment Setting Last Sync At";
    public const string APP_SETTING_KEY_WEB_DELETED_OBJECTS_LAST_SYNC_AT = "Web Deleted Objects Last Sync At";
    /// <summary>
    /// Two separate reset markers, one for the server reset and one for the settings reset, plus a
    /// marker for the last cold data download.
    /// </summary>
    public const string APP_SETTING_KEY_SERVER_LAST_RESET_AT = "Server Last Reset At";
    public const string APP_SETTING_KEY_SERVER_LAST_RESET_SETTINGS_AT = "Server Last Reset Settings At";
    public const string APP_SETTING_KEY_LAST_DOWNLOADED_COLD_DATA_AT = "Last Downloaded Cold Data At";
    /// <summary>
    /// One duration key for each sync kind: initial, hot, warm and cold.
    /// </summary>
    public const string APP_SETTING_KEY_INITIAL_SYNC_DURATION_SECONDS = "Initial Sync Duration Seconds";
    public const string APP_SETTING_KEY_HOT_SYNC_DURATION_SECONDS = "Hot Sync Duration Seconds";
    public const string APP_SETTING_KEY_WARM_SYNC_DURATION_SECONDS = "Warm Sync Duration Seconds";
    public const string APP_SETTING_KEY_COLD_SYNC_DURATION_SECONDS = "Cold Sync Duration Seconds";

    #endregion

    #region SUBJECT NAMES

    /// <summary>
    /// Subject names matched by their full text.
    /// </summary>
    public const string SHORT_COURSE = "Short Course";
    public const string COMBINED_SCIENCE = "Combined Science";
    
    #endregion

    #region EMBARGO

    /// <summary>
    /// The embargo staff type is held as a full phrase, "All staff users".
    /// </summary>
    public const string EMBARGO_ALL_STAFF_TYPE = "All staff users";    
    
    #endregion    

    #region STUDENT PROPERTY OPTIONS    

    /// <summary>
    /// "Yes" and "No" appear here, under REFERENCE_OPTION and under OPTION, with identical text, so
    /// they compare equal across groups.
    /// </summary>
    public const string STUDENT_PROPERTY_OPTION_YES = "Yes";
    public const string STUDENT_PROPERTY_OPTION_NO = "No";
    
    #endregion    

    #region REFERENCE OPTIONS    

    public const string REFERENCE_OPTION_YES = "Yes";
    public const string REFERENCE_OPTION_NO = "No";
    public const string REFERENCE_STATUS_COMPLETED = "Completed";
    public const string REFERENCE_STATUS_INCOMPLETE = "Incomplete";
    
    #endregion

    #region USE CASE

    /// <summary>
    /// As a const false, every check of this flag is fixed when the code is compiled, so turning
    /// property editing on means changing this value and rebuilding.
    /// </summary>
    public const bool IS_ENABLED_EDITING_PROPERTY = false;

    /// <summary>
    /// A property layout has at most three columns.
    /// </summary>
    public const int PROPERTY_MAX_COLUMN_SIZE = 3;

    #endregion

    #region SPACE

    /// <summary>
    /// The symbol margin is a double of 32.
    /// </summary>
    public const double PROPERTY_SYMBOL_MARGIN = 32;

    #endregion

    #region PROPERTY NAME

    /// <summary>
    /// These are control names for lookup by name. The WRAPPER constants hold values ending in
    /// "Container", so search for "Container" when matching them.
    /// </summary>
    public const string PROPERTY_CONTROL_POPUP = "PropertyControlPopup";
    public const string PROPERTY_CONTROL_POPUP_SCROLL_VIEWER = "PropertyControlPopupScrollViewer";
    public const string PROPERTY_CONTROL_MULTIPLE_CHOICES_WRAPPER = "PropertyControlMultipleChoicesContainer";
    public const string PROPERTY_CONTROL_TEXT_WRAPPER = "PropertyControlTextContainer";
    public const string PROPERTY_CONTROL_NUMERIC_WRAPPER = "PropertyControlNumericContainer";
    public const string PROPERTY_CONTROL_SINGLE_CHOICE_WRAPPER = "PropertyControlSingleChoiceContainer";
    public const string PROPERTY_CONTROL_DATE_PICKER_WRAPPER = "PropertyControlDatePickerContainer";

    #endregion

    #region TELEPHONE TYPE

    /// <summary>
    /// Each one-letter code pairs with the description two lines below it: "H" with "Home" and "M"
    /// with "Mobile".
    /// </summary>
    public const string TELEPHONE_TYPE_CODE_HOME = "H";
    public const string TELEPHONE_TYPE_CODE_MOBILE = "M";
    public const string TELEPHONE_TYPE_DESCRIPTION_HOME = "Home";
    public const string TELEPHONE_TYPE_DESCRIPTION_MOBILE = "Mobile";

    #endregion

    #region OPTIONS

    public const string OPTION_YES = "Yes";
    public const string OPTION_NO = "No";
    /// <summary>
    /// The true and false options are capitalised, "True" and "False", which is the text .NET
    /// produces from a bool's ToString.
    /// </summary>
    public const string OPTION_TRUE = "True";
    public const string OPTION_FALSE = "False";

    #endregion    

    #region GRID VIEW FOOTERS

    /// <summary>
    /// Both footer labels end with a space, so a value can be appended directly: "Total: " plus 42
    /// gives "Total: 42".
    /// </summary>
    public const string TOTAL_ITEMS = "Total: ";
    public const string PROGRESS = "Progress: ";

    #endregion

    #region MENU ITEM

    /// <summary>
    /// A single name, "MenuItem", matched by exact text.
    /// </summary>
    public const string MENU_ITEM = "MenuItem";
    #endregion


    #region COVER UP APIs

    /// <summary>
    /// A school URL value written as one lower-case word with no dots or slashes.
    /// </summary>
    public const string SCHOOL_URL_ENROLMENT_CLONE = "enrolmentclone";

    #endregion

    #region HUBSPOT CATEGORIES

    /// <summary>
    /// Category codes in upper snake case, unlike the readable labels used elsewhere.
    /// </summary>
    public const string HUBSPOT_CATEGORY_PRODUCT_ISSUE = "PRODUCT_ISSUE";
    public const string HUBSPOT_CATEGORY_FEATURE_REQUEST = "FEATURE_REQUEST";

    #endregion

    #region EMAIL ADDRESS

    public const string FAKE_EMAIL_DOMAIN = "@admp.example";

    #endregion

    /// <summary>
    /// An array cannot be const in C#, so this is static readonly. That fixes the reference only,
    /// and the three role names can still be reached and compared through it.
    /// </summary>
    public static readonly string[] AllowedEmbargoRoles = { "Super Admin", "MAT Admin", "MAT User" };

    /// <summary>
    /// The three popup names follow the same pattern: a course list name followed by
    /// "CoursesPopup".
    /// </summary>
    public const string OFFER_LIST_COURSES_POPUP = "OfferListCoursesPopup";
    public const string ELIGIBLE_COURSES_POPUP = "EligibleCoursesPopup";
    public const string WAITING_LIST_COURSES_POPUP = "WaitingListCoursesPopup";
    public const string VIEW_ON_PELVANIA = "View on Pelvaniaa";
}
