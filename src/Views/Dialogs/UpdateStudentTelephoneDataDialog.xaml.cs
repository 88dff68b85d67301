/*
 * A dialog for adding a telephone to a student or editing an existing one, with input checks on
 * the number field. The constructor fills the controls from the given telephone, and whether that
 * value is null decides between add and update mode. Save validates the fields and records a
 * result of true. The caller then reads GetResult and calls GetTelephone, which builds a new
 * Telephone from the controls combined with the stored IDs.
 */
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Shared;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for UpdateStudentTelephoneDataDialog.xaml
    /// </summary>
    public partial class UpdateStudentTelephoneDataDialog : BaseDialog
    {
        private readonly Student _student;
        private readonly Telephone _telephone;
        private bool? _dialogResult;

        public bool? GetResult() => _dialogResult;

        /// <summary>
        /// Keeps the existing AppId and CreatedAt when editing, or creates a new GUID and timestamp
        /// when adding. SelectedIndex 0 maps to "Mobile"/"M" and any other index to "Home"/"H".
        /// Save blocks a negative index before returning true.
        /// </summary>
        public Telephone GetTelephone()
        {
            return new Telephone
            {
                AppId = _telephone == null ? Guid.NewGuid().ToString() : _telephone.AppId,
                AdmissionsPlusId = _telephone?.AdmissionsPlusId,
                AdmissionsPlusStudentId = _student?.AdmissionsPlusId,
                LiveSyncTelephoneId = _telephone?.LiveSyncTelephoneId,
                LiveSyncStudentId = _student?.LiveSyncStudentId,
                DisplayType = CboPhoneType.SelectedIndex == 0 ? "Mobile" : "Home",
                IsPrimary = ChkIsPrimary.IsChecked,
                IsMain = ChkIsMain.IsChecked,
                Type = CboPhoneType.SelectedIndex == 0 ? "M" : "H",
                Number = TxtPhoneNumber.Text.Trim(),
                CreatedAt = _telephone == null ? DateTime.Now : _telephone.CreatedAt,
                UpdatedAt = DateTime.Now
            };
        }

        public UpdateStudentTelephoneDataDialog(Student student, Telephone telephone = null)
        {
            InitializeComponent();

            _student = student;

            _telephone = telephone.Clone();

            Title = _telephone == null ? "Add a new telephone" : "Update existing telephone";
            BtnSave.Content = _telephone == null ? "ADD A NEW TELEPHONE" : "UPDATE";

            if (_telephone != null)
            {
                // Type is compared case-insensitively and trimmed against "M" and "H". Any other
                // value leaves the combo selection unchanged.
                switch (_telephone.Type.ToLowerTrim())
                {
                    case var _ when _telephone.Type.ToLowerTrim() == "M".ToLowerTrim():
                        CboPhoneType.SelectedIndex = 0;
                        break;
                    case var _ when _telephone.Type.ToLowerTrim() == "H".ToLowerTrim():
                        CboPhoneType.SelectedIndex = 1;
                        break;
                }

                TxtPhoneNumber.Text = _telephone.Number;

                ChkIsPrimary.IsChecked = _telephone.IsPrimary;
                ChkIsMain.IsChecked = _telephone.IsMain;
            }

            Log.Event("Initialized");
        }

        private void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Save is OnClick");

            // The checks run in order: type selected, number not blank, exactly 11 characters,
            // numeric. The first failure focuses the field and shows a warning without closing.
            if (CboPhoneType.SelectedIndex < 0)
            {
                CboPhoneType.IsDropDownOpen = true;
                SnbUpdateTelephone.ShowMessage("Phone type is required", SharedEnums.MessageType.Warning);
                return;
            }

            if (TxtPhoneNumber.Text.IsNullOrWhiteSpace())
            {
                TxtPhoneNumber.Focus();
                SnbUpdateTelephone.ShowMessage("Phone number is required", SharedEnums.MessageType.Warning);
                return;
            }

            // Length is checked on the raw text, while GetTelephone trims. For example, 11
            // characters that include a space pass this check and then reach the numeric check.
            if (TxtPhoneNumber.Text.Length != 11)
            {
                TxtPhoneNumber.Focus();
                SnbUpdateTelephone.ShowMessage($"Invalid phone number format (should be 11 characters)", SharedEnums.MessageType.Warning);
                return;
            }

            if (!TxtPhoneNumber.Text.IsTextNumeric())
            {
                TxtPhoneNumber.Focus();
                SnbUpdateTelephone.ShowMessage($"Invalid phone number format", SharedEnums.MessageType.Warning);
                return;
            }

            _dialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Rejects each typed fragment that is not numeric, so keyboard entry cannot add other
        /// characters.
        /// </summary>
        private void TxtPhoneNumber_PreviewTextInput(object sender, TextCompositionEventArgs e) => e.Handled = !e.Text.IsTextNumeric();

        private void TxtPhoneNumber_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste is allowed only when it contains string data that is numeric. Anything else,
            // including non-text data, is cancelled.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                if (!text.IsTextNumeric())
                    e.CancelCommand();
            }
            else e.CancelCommand();
        }
    }
}
