/*
 * Creates the enrolment dialog's controls in code and connects their events to named handlers.
 * Every control is a field with its own initializer, so each one exists before the constructor
 * body runs. The constructor then calls InitializeComponent, which subscribes the window's
 * lifecycle events and each control's events. Several handlers are shared: two radio buttons, two
 * save buttons and two scroll viewers each feed one method, as do eight course filter boxes and
 * their eight clear borders, so those methods can tell their sources apart only by sender.
 * Subscriptions bind to the instances created at construction, so replacing a field later would
 * leave its handlers on the old object.
 */
using Admissions_Plus_MV.AGBDynamicFormTemplate;
using Admissions_Plus_MV.AGBFees;
using Admissions_Plus_MV.AGBFees.Item_Fees;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Admissions_Plus_MV.AGBEnrolment;
using Admissions_Plus_MV.AGBFees.Item_Learning_Hours;
using Admissions_Plus_MV.AGBImages;
using Admissions_Plus_MV.AGBLive;
using Admissions_Plus_MV.AGBMaintenance;
using Admissions_Plus_MV.AGBMaintenance.GridManagement;
using Admissions_Plus_MV.AGBMaintenance.Item_Course_Type;
using Admissions_Plus_MV.AGBMaintenance.Item_Form_Group;
using Admissions_Plus_MV.AGBMaintenance.Item_Subject;
using Admissions_Plus_MV.AGBMaintenance.Item_Time_Table;
using Admissions_Plus_MV.AGBPublicVariables;
using Admissions_Plus_MV.AGBRichTextBox;
using Admissions_Plus_MV.AGBStudent;
using Admissions_Plus_MV.AGBTelerikComboBox;
using Admissions_Plus_MV.AGBUploadStudentResult;
using Admissions_Plus_MV.API.JsonClasses;
using AdmissionsPlus.Views.Controls;
using Common.Controls;
using MaterialDesignThemes.Wpf;
using Telerik.Windows.Controls;
using Path = System.IO.Path;

namespace AdmissionsPlus.Views.Dialogs {
    public partial class EnrolmentProcessDialog : BaseDialog {
        /// <summary>
        /// Like every element below, this field is created by its initializer, so it is non-null as
        /// soon as the object exists and InitializeComponent can subscribe to any of them without a
        /// null check.
        /// </summary>
        internal Grid GrdMainContainer = new Grid();
        internal StackPanel SpnEnrolmentHeaders = new StackPanel();
        /// <summary>
        /// Both radio buttons raise Checked into the same RbtnEnrolment_OnChecked, which learns the
        /// chosen view only through its sender argument; Unchecked is not subscribed, so leaving a
        /// view raises nothing here.
        /// </summary>
        internal RadioButton RbtnStudentProfile = new RadioButton();
        internal RadioButton RbtnCourseSelection = new RadioButton();
        internal Grid GrdStudentProfile = new Grid();
        internal ListBox LsbSteps = new ListBox();
        internal ProgressStepControl PscStudentProfile = new ProgressStepControl();
        internal TextBlock TxblStepName = new TextBlock();
        internal RadComboBox CboSections = new RadComboBox();
        /// <summary>
        /// Shares ScrollViewer_OnPreviewMouseWheel with SvCourseSelection; because
        /// PreviewMouseWheel tunnels from the outer element inward, that handler runs before this
        /// scroll viewer or any child inside it handles the wheel.
        /// </summary>
        internal ScrollViewer ScvStepDetails = new ScrollViewer();
        internal StackPanel SpnStepDetails = new StackPanel();
        internal RadButton BtnGoToCourseSelection = new RadButton();
        /// <summary>
        /// Private, and it shares BtnSave_OnClick with BtnSaveCourseSelection, so one save method
        /// serves both steps and can tell them apart only by sender or by the dialog's current
        /// state.
        /// </summary>
        private RadButton BtnSaveStudentProfile = new RadButton();
        internal Border BdrStepDetailsOverlay = new Border();
        internal Grid GrdCourseSelection = new Grid();
        internal RowDefinition RdGradeDataContainer = new RowDefinition();
        internal RadComboBox CboFormGroup = new RadComboBox();
        internal Border BdrClearFormGroup = new Border();
        internal Border BdrFormGroupIcon = new Border();
        internal Border BdrGradeDataContainer = new Border();
        internal TextBlock TxblGradesTitle = new TextBlock();
        internal ListBox LsbGradeResults = new ListBox();
        internal Border BdrExpandRequirements = new Border();
        internal Border BdrExpandGrades = new Border();
        internal Border BdrRequirementContainer = new Border();
        internal Grid GrdIsFormGroupRequired = new Grid();
        internal PackIcon IcoIsFormGroupRequired = new PackIcon();
        internal Grid GrdMinimumLearningHours = new Grid();
        internal PackIcon IcoMinimumLearningHours = new PackIcon();
        internal TextBlock TxblMinimumLearningHours = new TextBlock();
        internal Grid GrdMaximumLearningHours = new Grid();
        internal PackIcon IcoMaximumLearningHours = new PackIcon();
        internal TextBlock TxblMaximumLearningHours = new TextBlock();
        internal Grid GrdMinimumRequiredCourses = new Grid();
        internal PackIcon IcoMinimumRequiredCourses = new PackIcon();
        internal TextBlock TxblMinimumRequiredCourses = new TextBlock();
        internal Grid GrdMaximumRequiredCourses = new Grid();
        internal PackIcon IcoMaximumRequiredCourses = new PackIcon();
        internal TextBlock TxblMaximumRequiredCourses = new TextBlock();
        internal Grid GrdIsAllCompulsorySelected = new Grid();
        internal PackIcon IcoIsAllCompulsorySelected = new PackIcon();
        internal ListBox LsbCompulsoryCourses = new ListBox();
        internal Grid GrdIsAllSelectedCoursesAssigned = new Grid();
        internal PackIcon IcoIsAllSelectedCoursesAssigned = new PackIcon();
        internal ListBox LsbSelectedCourses = new ListBox();
        internal Grid GrdHasCompletedMinimumSelectionCourses = new Grid();
        internal PackIcon IcoHasCompletedMinimumSelectionCourses = new PackIcon();
        internal TextBlock TxblHasCompletedMinimumSelectionCourses = new TextBlock();
        internal ListBox LsbMinimumSelectionCourses = new ListBox();
        internal ScrollViewer SvCourseSelection = new ScrollViewer();
        internal RadExpander ExpCourses = new RadExpander();
        internal ColumnDefinition CdApplicationFormCourses = new ColumnDefinition();
        internal ColumnDefinition CdEnrolmentFormCourses = new ColumnDefinition();
        internal ColumnDefinition CdReserveCourses = new ColumnDefinition();
        internal ColumnDefinition CdOfferListCourses = new ColumnDefinition();
        internal ColumnDefinition CdConfirmCourses = new ColumnDefinition();
        internal Border BdrApplicationFormCoursesHeader = new Border();
        internal Border BdrApplicationFormCoursesFilter = new Border();
        /// <summary>
        /// First of eight filter boxes (application form, enrolment form, reserve, offer list,
        /// confirm, all offer list, eligible, waiting list), all feeding
        /// TxtCoursesFilter_OnTextChanged, each with a clear border feeding
        /// BdrClearFilter_OnPreviewMouseLeftButtonDown. TextChanged is raised for code assignments
        /// to Text as well as typing, so if the clear handler empties Text, the filter handler runs
        /// again as a result.
        /// </summary>
        internal TextBox TxtApplicationFormCoursesFilter = new TextBox();
        internal Border BdrApplicationFormCoursesClearFilter = new Border();
        internal ListBox LsbApplicationFormCourses = new ListBox();
        internal Border BdrApplicationFormCoursesNotFound = new Border();
        internal Border BdrEnrolmentFormCoursesHeader = new Border();
        internal Border BdrEnrolmentFormCoursesFilter = new Border();
        internal TextBox TxtEnrolmentFormCoursesFilter = new TextBox();
        internal Border BdrEnrolmentFormCoursesClearFilter = new Border();
        internal ListBox LsbEnrolmentFormCourses = new ListBox();
        internal Border BdrEnrolmentFormCoursesNotFound = new Border();
        /// <summary>
        /// Typed Grid despite its prefix, as are the offer list, confirm, all offer list, eligible
        /// and waiting list containers; an explicit cast of any of them to Border would throw
        /// InvalidCastException.
        /// </summary>
        internal Grid BdrReserveCoursesContainer = new Grid();
        internal Border BdrReserveCoursesHeader = new Border();
        internal Border BdrReserveCoursesFilter = new Border();
        internal TextBox TxtReserveCoursesFilter = new TextBox();
        internal Border BdrReserveCoursesClearFilter = new Border();
        internal ListBox LsbReserveCourses = new ListBox();
        internal Border BdrReserveCoursesNotFound = new Border();
        internal Grid BdrOfferListCoursesContainer = new Grid();
        internal Border BdrOfferListCoursesHeader = new Border();
        internal Border BdrOpenAllOfferListCourses = new Border();
        internal Border BdrOfferListCoursesFilter = new Border();
        internal TextBox TxtOfferListCoursesFilter = new TextBox();
        internal Border BdrOfferListCoursesClearFilter = new Border();
        internal ListBox LsbOfferListCourses = new ListBox();
        /// <summary>
        /// TextBlock has no Click event, so this one and the waiting list and eligible TextBlocks
        /// react to clicks through PreviewMouseLeftButtonDown instead.
        /// </summary>
        internal TextBlock TxtOpenOfferListCourses = new TextBlock();
        internal Border BdrOfferListCoursesNotFound = new Border();
        internal Grid BdrConfirmCoursesContainer = new Grid();
        internal Border BdrConfirmCoursesHeader = new Border();
        internal Border BdrConfirmCoursesFilter = new Border();
        internal TextBox TxtConfirmCoursesFilter = new TextBox();
        internal Border BdrConfirmCoursesClearFilter = new Border();
        internal ListBox LsbConfirmCourses = new ListBox();
        internal TextBlock TxtOpenWaitingListCourses = new TextBlock();
        internal TextBlock TxtOpenEligibleCourses = new TextBlock();
        internal Border BdrConfirmCoursesNotFound = new Border();
        /// <summary>
        /// Subscribed to Collapsed, Expanded and PreviewMouseLeftButtonDown; the preview handler
        /// runs during the press, before the bubbling mouse-down event that controls usually act
        /// on.
        /// </summary>
        internal RadExpander ExpTimetable = new RadExpander();
        internal RadButton BtnUnEnrol = new RadButton();
        internal RadButton BtnAutoAllocateClasses = new RadButton();
        internal Border BdrBlockHeaders = new Border();
        internal ColumnDefinition CdCourseHeader = new ColumnDefinition();
        internal TextBlock TxblTotalLearningHours = new TextBlock();
        internal ListBox LsbBlockHeaders = new ListBox();
        internal ListBox LsbCourses = new ListBox();
        internal Border BdrTimetableNoData = new Border();
        /// <summary>
        /// ValueChanged passes the old and new positions as doubles, and RangeBase coerces Value to
        /// stay between Minimum and Maximum, so the handler never sees a position outside that
        /// range.
        /// </summary>
        internal ScrollBar SbTimetableHorizontal = new ScrollBar();
        internal Border BdrCourseSelectionOverlay = new Border();
        internal RadButton BtnBackToStudentProfile = new RadButton();
        private RadButton BtnSaveCourseSelection = new RadButton();
        internal RadButton BtnEnroll = new RadButton();
        internal Border BdrStudentInfo = new Border();
        /// <summary>
        /// Private, like the two context menu items below it; the name reacts to a preview press,
        /// and each menu item has its own Click handler.
        /// </summary>
        private TextBlock TxblStudentName = new TextBlock();
        private MenuItem CmniViewStudentOnAdmissionsPlus = new MenuItem();
        private MenuItem CmniEditStudentNames = new MenuItem();
        internal Border BdrViewTelephones = new Border();
        internal Border BdrStudentColor = new Border();
        internal Border BdrRedFlag = new Border();
        internal PackIcon IcoRedFlag = new PackIcon();
        /// <summary>
        /// A Run rather than a TextBlock, so it sits inline within a text container and setting its
        /// Text changes only that segment; TxblAveragePointScore is the same.
        /// </summary>
        internal System.Windows.Documents.Run TxblTotalPointScore = new System.Windows.Documents.Run();
        internal System.Windows.Documents.Run TxblAveragePointScore = new System.Windows.Documents.Run();
        internal Border BdrGeneralNotes = new Border();
        internal Border BdrInterviewNotes = new Border();
        internal Border BdrApplicationStatus = new Border();
        internal TextBlock TxblApplicationStatusHeader = new TextBlock();
        internal TextBlock TxblApplicationStatus = new TextBlock();
        internal Border BdrEnrolmentStatus = new Border();
        internal TextBlock TxblEnrolmentStatusTitle = new TextBlock();
        internal TextBlock TxblEnrolmentStatus = new TextBlock();
        internal Grid GrdTelephonesOverlay = new Grid();
        internal Grid GrdTelephonesContainer = new Grid();
        internal Border BdrCloseTelephonesOverlay = new Border();
        internal Border BdrTelephonesHeader = new Border();
        internal ListBox LsbTelephones = new ListBox();
        internal Border BdrBottomSeparator = new Border();
        internal Button BtnAddNewTelephone = new Button();
        internal Grid GrdGeneralNotesOverlay = new Grid();
        internal Border BdrGeneralNotesOverlay = new Border();
        internal Grid GrdGeneralNotesContainer = new Grid();
        internal Border BdrCloseGeneralNotesOverlay = new Border();
        internal TextBox TxtGeneralNotes = new TextBox();
        internal RadButton BtnSaveGeneralNotesOverlay = new RadButton();
        internal Grid GrdApplicationActionsOverlay = new Grid();
        /// <summary>
        /// MouseEnter and MouseLeave are direct events raised for this grid itself, not bubbled up
        /// from its children, and moving the pointer between its own children raises neither; the
        /// enrolment actions container uses the same pair.
        /// </summary>
        internal Grid GrdApplicationActionsContainer = new Grid();
        internal RadButton BtnIncompleteApplication = new RadButton();
        internal RadButton BtnCompletedApplication = new RadButton();
        internal Grid GrdEnrolmentActionsOverlay = new Grid();
        internal Grid GrdEnrolmentActionsContainer = new Grid();
        internal RadButton BtnDetailsToBeChecked = new RadButton();
        internal RadButton BtnReadyToEnrol = new RadButton();
        internal RadButton BtnEnrolmentWaiting = new RadButton();
        internal RadButton BtnDeclineEnrolment = new RadButton();
        internal Border BdrEnrolmentWarning = new Border();
        /// <summary>
        /// If the close border and filter sit inside this grid, the grid's preview handler runs
        /// first for each press on them, because Preview events tunnel from the outer element
        /// inward; marking the event handled there would stop the inner handlers. The eligible and
        /// waiting list overlay grids are wired the same way.
        /// </summary>
        internal Grid GrdOfferListCoursesOverlay = new Grid();
        internal Grid GrdOfferListCoursesContainer = new Grid();
        internal Grid BdrAllOfferListCoursesContainer = new Grid();
        internal Border BdrCloseAllOfferListCourses = new Border();
        internal Border BdrAllOfferListCoursesHeader = new Border();
        internal Border BdrAllOfferListCoursesFilter = new Border();
        internal TextBox TxtAllOfferListCoursesFilter = new TextBox();
        internal Border BdrAllOfferListCoursesClearFilter = new Border();
        internal ListBox LsbAllOfferListCourses = new ListBox();
        internal Border BdrAllOfferListCoursesNotFound = new Border();
        internal Grid GrdEligibleCoursesOverlay = new Grid();
        internal Grid GrdEligibleCoursesContainer = new Grid();
        internal Grid BdrEligibleCoursesContainer = new Grid();
        internal Border BdrCloseEligibleCoursesOverlay = new Border();
        internal Border BdrEligibleCoursesHeader = new Border();
        internal Border BdrEligibleCoursesFilter = new Border();
        internal TextBox TxtEligibleCoursesFilter = new TextBox();
        internal Border BdrEligibleCoursesClearFilter = new Border();
        internal ListBox LsbEligibleCourses = new ListBox();
        internal Border BdrEligibleCoursesNotFound = new Border();
        internal Grid GrdWaitingListCoursesOverlay = new Grid();
        internal Grid GrdWaitingListCoursesContainer = new Grid();
        internal Grid BdrWaitingListCoursesContainer = new Grid();
        /// <summary>
        /// Only Checked and Unchecked are subscribed; a ToggleButton whose IsThreeState stays false
        /// never raises Indeterminate, so these two cover every change of state.
        /// </summary>
        internal ToggleButton TglUnlockWaitingList = new ToggleButton();
        internal Border BdrCloseWaitingListCoursesOverlay = new Border();
        internal Grid GrdWaitingListCoursesWrapper = new Grid();
        internal Border BdrWaitingListCoursesHeader = new Border();
        internal Border BdrWaitingListCoursesFilter = new Border();
        internal TextBox TxtWaitingListCoursesFilter = new TextBox();
        internal Border BdrWaitingListCoursesClearFilter = new Border();
        internal ListBox LsbWaitingListCourses = new ListBox();
        internal Border BdrWaitingListCoursesNotFound = new Border();
        internal Grid GrdUnlockWaitingListCoursesOverlay = new Grid();
        /// <summary>
        /// This border, GrdErrorOverlay, OvcLoading and SnbEnrolmentProcess receive no event
        /// subscriptions in InitializeComponent.
        /// </summary>
        internal Border BdrMainOverlay = new Border();
        internal Grid GrdErrorOverlay = new Grid();
        internal RadButton BtnClose = new RadButton();
        internal OverlayControl OvcLoading = new OverlayControl();
        internal Snackbar SnbEnrolmentProcess = new Snackbar();

        /// <summary>
        /// The field initializers run first, then the BaseDialog constructor, then this body, so
        /// every control exists before InitializeComponent subscribes to it.
        /// </summary>
        public EnrolmentProcessDialog() { InitializeComponent(); }

        /// <summary>
        /// Attaches every handler with +=, which does not check for an existing subscription, so a
        /// second call would make each event run its handler twice; it is private and the
        /// constructor calls it once. Subscriptions are grouped as window lifecycle, student
        /// profile, course selection with its filters, timetable, student header, telephone and
        /// notes overlays, status action panels, the three course overlays, and the close button.
        /// Closing is raised before Closed, and its CancelEventArgs lets the Closing handler keep
        /// the dialog open.
        /// </summary>
        private void InitializeComponent() {
            Closed += EnrolmentProcessDialog_OnClosed;
            Closing += EnrolmentProcessDialog_OnClosing;
            Deactivated += EnrolmentProcessDialog_OnDeactivated;
            Loaded += EnrolmentProcessDialog_OnLoaded;
            LocationChanged += EnrolmentProcessDialog_OnLocationChanged;
            PreviewMouseLeftButtonDown += EnrolmentProcessDialog_OnPreviewMouseLeftButtonDown;

            RbtnStudentProfile.Checked += RbtnEnrolment_OnChecked;
            RbtnCourseSelection.Checked += RbtnEnrolment_OnChecked;
            LsbSteps.SelectionChanged += LsbSteps_OnSelectionChanged;
            CboSections.SelectionChanged += CboSections_OnSelectionChanged;
            ScvStepDetails.PreviewMouseWheel += ScrollViewer_OnPreviewMouseWheel;
            BtnGoToCourseSelection.Click += BtnGoToCourseSelection_OnClick;
            BtnSaveStudentProfile.Click += BtnSave_OnClick;

            CboFormGroup.SelectionChanged += CboFormGroup_OnSelectionChanged;
            BdrClearFormGroup.PreviewMouseLeftButtonDown += BdrClearFormGroup_OnPreviewMouseLeftButtonDown;
            BdrFormGroupIcon.PreviewMouseLeftButtonDown += BdrFormGroupIcon_OnPreviewMouseLeftButtonDown;
            BdrExpandRequirements.PreviewMouseLeftButtonDown += BdrExpandRequirements_OnPreviewMouseLeftButtonDown;
            BdrExpandGrades.PreviewMouseLeftButtonDown += BdrExpandGrades_OnPreviewMouseLeftButtonDown;
            SvCourseSelection.PreviewMouseWheel += ScrollViewer_OnPreviewMouseWheel;
            ExpCourses.PreviewMouseLeftButtonDown += ExpCourses_OnPreviewMouseLeftButtonDown;

            TxtApplicationFormCoursesFilter.TextChanged += TxtCoursesFilter_OnTextChanged;
            BdrApplicationFormCoursesClearFilter.PreviewMouseLeftButtonDown += BdrClearFilter_OnPreviewMouseLeftButtonDown;
            TxtEnrolmentFormCoursesFilter.TextChanged += TxtCoursesFilter_OnTextChanged;
            BdrEnrolmentFormCoursesClearFilter.PreviewMouseLeftButtonDown += BdrClearFilter_OnPreviewMouseLeftButtonDown;
            TxtReserveCoursesFilter.TextChanged += TxtCoursesFilter_OnTextChanged;
            BdrReserveCoursesClearFilter.PreviewMouseLeftButtonDown += BdrClearFilter_OnPreviewMouseLeftButtonDown;
            BdrOpenAllOfferListCourses.PreviewMouseLeftButtonDown += BdrOpenAllOfferListCourses_OnPreviewMouseLeftButtonDown;
            TxtOfferListCoursesFilter.TextChanged += TxtCoursesFilter_OnTextChanged;
            BdrOfferListCoursesClearFilter.PreviewMouseLeftButtonDown += BdrClearFilter_OnPreviewMouseLeftButtonDown;
            TxtOpenOfferListCourses.PreviewMouseLeftButtonDown += TxtOpenOfferListCourses_OnPreviewMouseLeftButtonDown;
            TxtConfirmCoursesFilter.TextChanged += TxtCoursesFilter_OnTextChanged;
            BdrConfirmCoursesClearFilter.PreviewMouseLeftButtonDown += BdrClearFilter_OnPreviewMouseLeftButtonDown;
            TxtOpenWaitingListCourses.PreviewMouseLeftButtonDown += TxtOpenWaitingListCourses_OnPreviewMouseLeftButtonDown;
            TxtOpenEligibleCourses.PreviewMouseLeftButtonDown += TxtOpenEligibleCourses_OnPreviewMouseLeftButtonDown;

            ExpTimetable.Collapsed += ExpTimetable_OnCollapsed;
            ExpTimetable.Expanded += ExpTimetable_OnExpanded;
            ExpTimetable.PreviewMouseLeftButtonDown += ExpTimetable_OnPreviewMouseLeftButtonDown;
            BtnUnEnrol.Click += BtnUnEnrol_OnClick;
            BtnAutoAllocateClasses.Click += BtnAutoAllocateClasses_OnClick;
            LsbBlockHeaders.PreviewMouseWheel += LsbBlockHeaders_OnPreviewMouseWheel;
            LsbCourses.PreviewMouseWheel += LsbCourses_OnPreviewMouseWheel;
            SbTimetableHorizontal.ValueChanged += SbTimetableHorizontal_OnValueChanged;
            BtnBackToStudentProfile.Click += BtnBackToStudentProfile_OnClick;
            BtnSaveCourseSelection.Click += BtnSave_OnClick;
            BtnEnroll.Click += BtnEnroll_OnClick;

            TxblStudentName.PreviewMouseLeftButtonDown += TxblStudentName_OnPreviewMouseLeftButtonDown;
            CmniViewStudentOnAdmissionsPlus.Click += CmniViewStudentOnAdmissionsPlus_OnClick;
            CmniEditStudentNames.Click += CmniEditStudentNames_OnClick;
            BdrViewTelephones.PreviewMouseLeftButtonDown += BdrViewTelephones_OnPreviewMouseLeftButtonDown;
            BdrGeneralNotes.PreviewMouseLeftButtonDown += BdrGeneralNotes_OnPreviewMouseLeftButtonDown;
            BdrInterviewNotes.PreviewMouseLeftButtonDown += BdrInterviewNotes_OnPreviewMouseLeftButtonDown;
            BdrApplicationStatus.MouseLeave += BdrApplicationStatus_OnMouseLeave;
            BdrApplicationStatus.PreviewMouseLeftButtonDown += BdrApplicationStatus_OnPreviewMouseLeftButtonDown;
            BdrEnrolmentStatus.MouseLeave += BdrEnrolmentStatus_OnMouseLeave;
            BdrEnrolmentStatus.PreviewMouseLeftButtonDown += BdrEnrolmentStatus_OnPreviewMouseLeftButtonDown;

            BdrCloseTelephonesOverlay.PreviewMouseLeftButtonDown += BdrCloseTelephonesOverlay_OnPreviewMouseLeftButtonDown;
            BtnAddNewTelephone.Click += BtnAddNewTelephone_OnClick;
            BdrGeneralNotesOverlay.PreviewMouseLeftButtonDown += BdrGeneralNotesOverlay_OnPreviewMouseLeftButtonDown;
            BdrCloseGeneralNotesOverlay.PreviewMouseLeftButtonDown += BdrCloseGeneralNotesOverlay_OnPreviewMouseLeftButtonDown;
            BtnSaveGeneralNotesOverlay.Click += BtnSaveGeneralNotesOverlay_OnClick;

            GrdApplicationActionsContainer.MouseEnter += GrdApplicationActionsContainer_OnMouseEnter;
            GrdApplicationActionsContainer.MouseLeave += GrdApplicationActionsContainer_OnMouseLeave;
            BtnIncompleteApplication.Click += BtnIncompleteApplication_OnClick;
            BtnCompletedApplication.Click += BtnCompletedApplication_OnClick;
            GrdEnrolmentActionsContainer.MouseEnter += GrdEnrolmentActionsContainer_OnMouseEnter;
            GrdEnrolmentActionsContainer.MouseLeave += GrdEnrolmentActionsContainer_OnMouseLeave;
            BtnDetailsToBeChecked.Click += BtnDetailsToBeChecked_OnClick;
            BtnReadyToEnrol.Click += BtnReadyToEnrol_OnClick;
            BtnEnrolmentWaiting.Click += BtnEnrolmentWaiting_OnClick;
            BtnDeclineEnrolment.Click += BtnDeclineEnrolment_OnClick;

            GrdOfferListCoursesOverlay.PreviewMouseLeftButtonDown += GrdOfferListCoursesOverlay_OnPreviewMouseLeftButtonDown;
            BdrCloseAllOfferListCourses.PreviewMouseLeftButtonDown += BdrCloseAllOfferListCoursesOverlay_OnPreviewMouseLeftButtonDown;
            TxtAllOfferListCoursesFilter.TextChanged += TxtCoursesFilter_OnTextChanged;
            BdrAllOfferListCoursesClearFilter.PreviewMouseLeftButtonDown += BdrClearFilter_OnPreviewMouseLeftButtonDown;

            GrdEligibleCoursesOverlay.PreviewMouseLeftButtonDown += GrdEligibleCoursesOverlay_OnPreviewMouseLeftButtonDown;
            BdrCloseEligibleCoursesOverlay.PreviewMouseLeftButtonDown += BdrCloseEligibleCoursesOverlay_OnPreviewMouseLeftButtonDown;
            TxtEligibleCoursesFilter.TextChanged += TxtCoursesFilter_OnTextChanged;
            BdrEligibleCoursesClearFilter.PreviewMouseLeftButtonDown += BdrClearFilter_OnPreviewMouseLeftButtonDown;

            GrdWaitingListCoursesOverlay.PreviewMouseLeftButtonDown += GrdWaitingListCoursesOverlay_OnPreviewMouseLeftButtonDown;
            TglUnlockWaitingList.Checked += TglUnlockWaitingList_OnChecked;
            TglUnlockWaitingList.Unchecked += TglUnlockWaitingList_OnUnchecked;
            BdrCloseWaitingListCoursesOverlay.PreviewMouseLeftButtonDown += BdrCloseWaitingListCoursesOverlay_OnPreviewMouseLeftButtonDown;
            TxtWaitingListCoursesFilter.TextChanged += TxtCoursesFilter_OnTextChanged;
            BdrWaitingListCoursesClearFilter.PreviewMouseLeftButtonDown += BdrClearFilter_OnPreviewMouseLeftButtonDown;

            BtnClose.Click += BtnClose_OnClick;
        }
    }
}
