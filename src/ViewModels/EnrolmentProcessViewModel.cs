/*
 * Holds the state of one student's enrolment run in a partial view model: the student, several
 * course lists kept as observable collections, and plain lists of sections, blocks, classes, steps
 * and form settings. The course lists and Student go through the base class's SetProperty, while
 * the other members are plain auto-properties or a field that just store what is assigned. No
 * member here computes or fills anything, so every value, including the nullable flags and limits,
 * stays null or zero until other code assigns it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Common.ViewModels;

using AdmissionsPlus.Processes;
using AdmissionsPlus.Models.Databases;

namespace AdmissionsPlus.ViewModels {
    public partial class EnrolmentProcessViewModel : BaseViewModel{
        /// <summary>
        /// Backing fields for the bindable properties below; each is written only through its
        /// property's setter, so changes made directly to a field bypass SetProperty.
        /// </summary>
        private Student _student;
        private ObservableCollection<Course> _enrolmentFormCourses;
        private ObservableCollection<Course> _applicationFormCourses;
        private ObservableCollection<Course> _reserveCourses;
        private ObservableCollection<Course> _allOfferListCourses;
        private ObservableCollection<Course> _eligibleCourses;
        private ObservableCollection<Course> _offerListCourses;
        private ObservableCollection<Course> _confirmCourses;
        private ObservableCollection<Course> _waitingListCourses;
        private ObservableCollection<Course> _compulsoryCourses;
        private ObservableCollection<Course> _minimumSelectionCourses;
        private ObservableCollection<Course> _selectedCourses;

        /// <summary>
        /// Public field rather than property, so assigning it never goes through SetProperty.
        /// </summary>
        public StudentProcess StudentProcess;
        
        /// <summary>
        /// The literal name handed to SetProperty must be kept in step with the property name if
        /// either is renamed.
        /// </summary>
        public Student Student {
            get => _student;
            set=> SetProperty(ref _student, value, "Student");
        }

        /// <summary>
        /// Stored separately from Student; setting Student does not change it, and it has no
        /// SetProperty call.
        /// </summary>
        public Student BeforeSaveStudent { get; set; }

        /// <summary>
        /// Each course list below swaps the whole collection through SetProperty; items added to or
        /// removed from an existing collection do not go through this setter at all.
        /// </summary>
        public ObservableCollection<Course> EnrolmentFormCourses {
            get => _enrolmentFormCourses;
            set => SetProperty(ref _enrolmentFormCourses, value, "EnrolmentFormCourses");
        }

        public ObservableCollection<Course> ApplicationFormCourses {
            get => _applicationFormCourses;
            set => SetProperty(ref _applicationFormCourses, value, "ApplicationFormCourses");
        }

        public ObservableCollection<Course> ReserveCourses {
            get => _reserveCourses;
            set => SetProperty(ref _reserveCourses, value, "ReserveCourses");
        }
        
        public ObservableCollection<Course> AllOfferListCourses {
            get => _allOfferListCourses;
            set => SetProperty(ref _allOfferListCourses, value, "AllOfferListCourses");
        }

        public ObservableCollection<Course> EligibleCourses {
            get => _eligibleCourses;
            set => SetProperty(ref _eligibleCourses, value, "EligibleCourses");
        }

        public ObservableCollection<Course> OfferListCourses {
            get => _offerListCourses;
            set => SetProperty(ref _offerListCourses, value, "OfferListCourses");
        }

        public ObservableCollection<Course> ConfirmCourses {
            get => _confirmCourses;
            set => SetProperty(ref _confirmCourses, value, "ConfirmCourses");
        }

        public ObservableCollection<Course> WaitingListCourses {
            get => _waitingListCourses;
            set => SetProperty(ref _waitingListCourses, value, "WaitingListCourses");
        }

        public ObservableCollection<Course> CompulsoryCourses {
            get => _compulsoryCourses;
            set => SetProperty(ref _compulsoryCourses, value, "CompulsoryCourses");
        }

        public ObservableCollection<Course> MinimumSelectionCourses {
            get => _minimumSelectionCourses;
            set => SetProperty(ref _minimumSelectionCourses, value, "MinimumSelectionCourses");
        }

        public ObservableCollection<Course> SelectedCourses {
            get => _selectedCourses;
            set => SetProperty(ref _selectedCourses, value, "SelectedCourses");
        }
        /// <summary>
        /// From here on, members are plain auto-properties, so replacing a list does not pass
        /// through SetProperty.
        /// </summary>
        public EnrolmentSetting EnrolmentSetting { get; set; }
        public List<Section> AllSections  { get; set; }
        public List<Section> Sections { get; set; }
        public List<Block> Blocks  { get; set; }
        public List<Course> AllCourses  { get; set; }
        public List<StudentCourse> StudentCourses  { get; set; }
        //all students
        public List<StudentClass> EnrolledStudentClassOfAllStudents  { get; set; }
        /// <summary>
        /// Holds only the current student's enrolled classes, while the list below covers every
        /// class of that student; both are set independently and nothing here keeps them
        /// consistent.
        /// </summary>
        public List<StudentClass> EnrolledStudentClassOfCurrentStudent { get; set; }
        public List<StudentClass> AllStudentClassOfCurrentStudent { get; set; }
        //Everyone but student
        public List<StudentClass> EnrolledStudentClassOfOtherStudents { get; set; }
        /// <summary>
        /// StudentClasses and PreviousStudentClasses are separate lists with no link enforced in
        /// this class.
        /// </summary>
        public List<StudentClass> StudentClasses { get; set; }
        public List<StudentClass> PreviousStudentClasses { get; set; }
        public List<ClassBlock> ClassBlocks  { get; set; }
        public List<Class> AllClasses  { get; set; }
        public List<Step> Steps  { get; set; }
        public List<Property> Properties  { get; set; }
        public List<SectionProperty> SectionProperties  { get; set; }
        public List<FormGroup> FormGroups  { get; set; }
        /// <summary>
        /// Nullable flags and limits keep null apart from false or zero, so a check such as ==
        /// false does not match an unassigned value.
        /// </summary>
        public bool? IsFormGroupRequired  { get; set; }
        public int? MinimumLearningHours { get; set; }
        public int? MaximumLearningHours { get; set; }
        /// <summary>
        /// Unlike its minimum and maximum neighbours this count is non-nullable, so it reads 0
        /// until assigned rather than null.
        /// </summary>
        public int RequiredNumberOfCourses { get; set; }
        public int? MinimumRequiredCourses { get; set; }
        public int? MaximumRequiredCourses { get; set; }
        public bool? IsAllCompulsorySelected { get; set; }
        public bool? IsAllSelectedCoursesAssigned { get; set; }
        public bool? HasCompletedMinimumSelectionCourses { get; set; }
        /// <summary>
        /// Defaults to false and is never set within this class.
        /// </summary>
        public bool TimetableUpdated { get; set; }
    }
}
