/*
 * Collects a new student's details in a WPF dialog, validates them and saves them through
 * AddNewStudentViewModel. On load it builds the view model on a background thread, binds it as
 * DataContext, seeds a default Student linked to the current application form, and hosts a
 * grade-results control for that Student. Both save buttons run the same validate, copy and save
 * sequence through SaveStudentData and differ only in the NeedOpenEnrollmentProcess flag they set.
 * On success the dialog records a true result and closes, and the caller then reads GetResult,
 * GetStudent and the flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Threading.Tasks;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Helpers;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using MaterialDesignThemes.Wpf;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Humanizer;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class AddNewStudentDialog
    {
        /// <summary>
        /// Assigned inside LoadData's background task, so it stays null until loading has reached
        /// that point.
        /// </summary>
        public AddNewStudentViewModel AddNewStudentViewModel;
        /// <summary>
        /// Set by whichever save button was clicked, even when saving fails: true for
        /// save-and-enroll, false for save-only.
        /// </summary>
        public bool NeedOpenEnrollmentProcess;

        /// <summary>
        /// Set to true only after a successful save; a null result means the dialog closed without
        /// saving.
        /// </summary>
        private bool? _dialogResult;

        public AddNewStudentDialog()
        {
            InitializeComponent();

            Log.Event("Initialized");
        }

        private void AddNewStudentDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Event("Loaded");

            LoadData();
        }

        private void AddNewStudentDialog_OnUnloaded(object sender, RoutedEventArgs e)
        {
            SnackbarHelpers.Untrack(SnbAddNewStudent);

            Log.Event("Unloaded");
        }

        private async void LoadData()
        {
            Log.Event("Loading data");

            // The view model is built on the thread pool; the await resumes on the UI thread, so
            // DataContext and the controls below are set there.
            await Task.Run(() => { return AddNewStudentViewModel = new AddNewStudentViewModel(); });

            DataContext = AddNewStudentViewModel;

            // Must run after the view model exists and before the grade control is created,
            // because that control receives the Student instance directly.
            CreateDefaultStudent();

            TxtApplicationForm.Text = Session.CurrentApplicationForm?.Name ?? string.Empty;

            GrdGradeResultContainer.Children.Add(new Views.Controls.PropertyControls.GradeResultPropertyControl(AddNewStudentViewModel.Student));

            // Keeps the loading overlay visible for one more second after setup before hiding it.
            await 1.Seconds().Sleep();

            OvcLoading.HideLoading();

            GrdOverlay.Hide();
        }

        private void CreateDefaultStudent()
        {
            // Without a current application form no default Student is created, and Student keeps
            // whatever the view model constructor gave it.
            if (Session.CurrentApplicationForm == null)
                return;

            AddNewStudentViewModel.Student = new Student
            {
                AdmissionsPlusId = null,
                ApplicationStatus = "Incomplete",
                EnrollmentStatus = "Pending",
                OfferStatus = App.MainWindow.EnableOfferContract ? "No Offer" : "Pending",
                AdmissionsPlusApplicationFormId = Session.CurrentApplicationForm?.AdmissionsPlusId,
                GradeResults = new ObservableCollection<GradeResult>()
            };
        }

        /// <summary>
        /// Checks fields in a fixed order and stops at the first failure, focusing that field where
        /// possible and showing a snackbar message. Email is optional and only checked when it is
        /// not blank.
        /// </summary>
        private bool ValidateForm()
        {
            if (TxtLegalForename.Text.IsNullOrWhiteSpace())
            {
                TxtLegalForename.Focus();
                SnbAddNewStudent.ShowMessage("Legal Forename is required", SharedEnums.MessageType.Warning);
                return false;
            }

            if (TxtLegalSurname.Text.IsNullOrWhiteSpace())
            {
                TxtLegalSurname.Focus();
                SnbAddNewStudent.ShowMessage("Legal Surname is required", SharedEnums.MessageType.Warning);
                return false;
            }

            if (TxtDateOfBirth.SelectedDate == null)
            {
                TxtDateOfBirth.Focus();
                TxtDateOfBirth.IsDropDownOpen = true;
                SnbAddNewStudent.ShowMessage("Date of birth is required", SharedEnums.MessageType.Warning);
                return false;
            }

            // Compares the GetDay values of both dates, so a birth date of today is rejected as
            // well as any later one. This matches the picker range set in TxtDateOfBirth_OnLoaded,
            // which ends yesterday.
            if (TxtDateOfBirth.SelectedDate.Value.GetDay() >= DateTime.Now.GetDay())
            {
                TxtDateOfBirth.Focus();
                TxtDateOfBirth.IsDropDownOpen = true;
                SnbAddNewStudent.ShowMessage($"Date of birth must be on or before {DateTime.Now.GetDay():dd/MM/yyyy}", SharedEnums.MessageType.Warning);
                return false;
            }

            if (CboGender.SelectedIndex < 0)
            {
                CboGender.IsDropDownOpen = true;
                SnbAddNewStudent.ShowMessage("Gender is required", SharedEnums.MessageType.Warning);
                return false;
            }

            if (TxtEmail.Text.IsNotNullOrWhiteSpace() && !TxtEmail.Text.IsValidEmailAddress())
            {
                TxtEmail.Focus();
                SnbAddNewStudent.ShowMessage("The email is invalid format", SharedEnums.MessageType.Confirm);
                return false;
            }

            if (AddNewStudentViewModel.Student.GradeResults.IsEmpty())
            {
                SnbAddNewStudent.ShowMessage("Grade data is required", SharedEnums.MessageType.Warning);
                return false;
            }

            if (!ValidateGradeResults())
                return false;

            return true;
        }

        /// <summary>
        /// Any grade row with one invalid flag fails the whole form with a single generic message.
        /// </summary>
        private bool ValidateGradeResults()
        {
            foreach (var item in AddNewStudentViewModel.Student.GradeResults)
            {
                if (!item.IsTypeValid || !item.IsTitleValid || !item.IsGradeValid || !item.IsStatusValid || !item.IsQualificationLevelValid || !item.IsReceivedDateValid)
                {
                    SnbAddNewStudent.ShowMessage("Please fill in all required fields.", SharedEnums.MessageType.Warning);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false when validation fails or when the view model reports an ErrorMessage.
        /// Otherwise it copies trimmed input onto the Student first, storing blank optional fields
        /// as null.
        /// </summary>
        private async Task<bool> SaveStudentData()
        {
            if (!ValidateForm())
                return false;

            AddNewStudentViewModel.Student.LegalForename = TxtLegalForename.Text.Trim();
            AddNewStudentViewModel.Student.LegalSurname = TxtLegalSurname.Text.Trim();
            AddNewStudentViewModel.Student.PreferredForename = TxtPreferredForename.Text.IsNullOrWhiteSpace() ? null : TxtPreferredForename.Text.Trim();
            AddNewStudentViewModel.Student.PreferredSurname = TxtPreferredSurname.Text.IsNullOrWhiteSpace() ? null : TxtPreferredSurname.Text.Trim();
            AddNewStudentViewModel.Student.Email = TxtEmail.Text.IsNullOrWhiteSpace() ? null : TxtEmail.Text.Trim();
            AddNewStudentViewModel.Student.Birthday = TxtDateOfBirth.SelectedDate;
            // Index 0 maps to Male and every other selected index maps to Female; a negative index
            // has already been rejected by ValidateForm.
            AddNewStudentViewModel.Student.Gender = CboGender.SelectedIndex == 0 ? "Male".Titleize() : "Female".Titleize();
            AddNewStudentViewModel.Student.CurrentSchoolName = TxtCurrentSchool.Text.IsNullOrWhiteSpace() ? null : TxtCurrentSchool.Text.Trim();

            OvcLoading.ShowLoading();

            await TimeSpan.Zero.Sleep();

            await Task.Run(() => AddNewStudentViewModel.UpdateStudentProperties());
            // A non-empty ErrorMessage here stops the sequence before the LiveSync and Save calls
            // run.
            if (AddNewStudentViewModel.ErrorMessage.IsNotNullOrEmpty())
            {
                SnbAddNewStudent.ShowMessage(AddNewStudentViewModel.ErrorMessage, SharedEnums.MessageType.Warning);

                OvcLoading.HideLoading();

                return false;
            }

            // This call's outcome is not checked on its own; the next check is the ErrorMessage
            // test after Save.
            await Task.Run(() => { AddNewStudentViewModel.SaveNewStudentToLiveSync(); });

            await Task.Run(() => { AddNewStudentViewModel.Save(); });
            if (AddNewStudentViewModel.ErrorMessage.IsNotNullOrEmpty())
            {
                SnbAddNewStudent.ShowMessage(AddNewStudentViewModel.ErrorMessage, SharedEnums.MessageType.Warning);

                OvcLoading.HideLoading();

                return false;
            }

            await TimeSpan.Zero.Sleep();

            return true;
        }

        public bool? GetResult()
        {
            return _dialogResult;
        }

        public Student GetStudent()
        {
            return AddNewStudentViewModel.Student;
        }

        /// <summary>
        /// Hides the overlay on every path, because SaveStudentData leaves it showing on success
        /// and on the early validation failure.
        /// </summary>
        private async void BtnSaveOnly_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button SaveOnly is OnClick");

            var result = await SaveStudentData();
            NeedOpenEnrollmentProcess = false;

            OvcLoading.HideLoading();

            if (!result)
                return;

            _dialogResult = true;
            Close();
        }

        /// <summary>
        /// Same sequence as save-only, but sets NeedOpenEnrollmentProcess to true for the caller.
        /// </summary>
        private async void BtnSaveAndEnroll_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button SaveAndEnroll is OnClick");

            var result = await SaveStudentData();
            NeedOpenEnrollmentProcess = true;

            OvcLoading.HideLoading();

            if (!result)
                return;

            _dialogResult = true;
            Close();
        }

        private void TxtDateOfBirth_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The selectable range is only set once the picker's watermark text box child can be
            // found.
            if (TxtDateOfBirth.FindChildByType<RadWatermarkTextBox>() is null)
                return;

            // Limits picking to 1 January 1900 through yesterday. For example, if today is the
            // 10th, the 9th is the last date that can be picked.
            TxtDateOfBirth.SelectableDateStart = new DateTime(1900, 1, 1);
            TxtDateOfBirth.SelectableDateEnd = DateTime.Now.AddDays(-1);
        }

        private void TxtDateOfBirth_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Emphasises the date-of-birth title while the picker has focus; OnLostFocus restores
            // the regular weight.
            TxblDateOfBirthTitle.FontWeight = FontWeights.SemiBold;
        }

        private void TxtDateOfBirth_OnLostFocus(object sender, RoutedEventArgs e)
        {
            TxblDateOfBirthTitle.FontWeight = FontWeights.Regular;
        }
    }
}
