/*
 * Shows and edits one single-line text property in the enrolment process dialog. For a "Student"
 * model with one of four name codes, the constructor loads the name from the dialog view model's
 * Student and shows the action buttons. SetValueData then writes the decoded text back to that
 * Student, stores the YAML form in Value, and chooses between an editable text box and a URL link.
 * Editing starts from the edit control or from ClearValues, which set IsEditing and register this
 * control as the dialog's ActivePropertyControl. Tab, Return or focus loss calls ConfirmValue,
 * which ends editing, clears the active control, serializes the text to YAML and calls
 * SetValueData again.
 */
using Common.Extensions;
using Common;
using Common.Helpers;
using YamlDotNet.Serialization;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Views.Dialogs;
using Humanizer;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using static Common.Shared.SharedConstants;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for SingleLineTextPropertyControl.xaml
    /// </summary>
    public partial class SingleLineTextPropertyControl : PropertyControl
    {
        /// <summary>
        /// True from the start of an edit until ConfirmValue runs. It picks the border colour,
        /// keeps the highlight on when the mouse leaves, and decides whether losing focus confirms
        /// the value.
        /// </summary>
        public bool IsEditing;

        /// <summary>
        /// Gives access to the view model whose Student and BeforeSaveStudent hold the name values
        /// this control reads and writes.
        /// </summary>
        private readonly EnrolmentProcessDialog _enrolmentProcessDialog;
        /// <summary>
        /// Only the value "Student" turns on the syncing of name fields.
        /// </summary>
        private readonly string _propertyModel;

        public SingleLineTextPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();

            Initialize(propertyComponent);

            _propertyModel = propertyComponent.SectionProperty.Model;

            // The action panel starts hidden, and only the four name codes below show it.
            SpnActions.Visibility = false.ToVisibility();

            _enrolmentProcessDialog = App.MainWindow.EnrolmentProcessDialog;

            ColumnSize = 1;

            GrdContainer.Background = currentPropertyIndex % 2 == 0 ? COLOR_SEPARATOR_BACKGROUND : COLOR_WHITE;

            CdPropertyTitle.Width = new System.Windows.GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;
            
            // For these four codes the name on the view model's Student overwrites ValueData, so
            // the box shows the Student object's current name, not the stored property text.
            if (_propertyModel == "Student")
            {
                if (StudentProperty?.Code == "first_name")
                {
                    StudentProperty.ValueData = _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.LegalForename;

                    SpnActions.Show();
                }

                if (StudentProperty?.Code == "last_name")
                {
                    StudentProperty.ValueData = _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.LegalSurname;

                    SpnActions.Show();
                }

                if (StudentProperty?.Code == "preferred_forename")
                {
                    StudentProperty.ValueData = _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.PreferredForename;

                    SpnActions.Show();
                }

                if (StudentProperty?.Code == "preferred_surname")
                {
                    StudentProperty.ValueData = _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.PreferredSurname;

                    SpnActions.Show();
                }
            }

            // An empty name falls through to the property's default value here; for a legal name
            // SetValueData then shows the saved name instead.
            var yamlValue = StudentProperty?.ValueData != null && StudentProperty.ValueData.IsNotNullOrWhiteSpace() ? StudentProperty.ValueData : propertyComponent.Property?.DefaultValue ?? string.Empty;
            // The stored text is YAML, so a quoted scalar such as "\"Ann\"" decodes to Ann.
            var studentProperty = new DeserializerBuilder().Build().Deserialize<string>(yamlValue);

            // The decoded text is used for display and for the Student; the raw YAML is what goes
            // into Value.
            SetValueData(studentProperty, yamlValue);
        }

        public void SetValueData(string valueData, string yamlValue)
        {
            // Without a StudentProperty only the display is updated; no model field or Value is
            // written.
            if (StudentProperty != null)
            {
                if (_propertyModel == "Student")
                {
                    // Codes other than the four names leave the Student untouched and go straight
                    // on to store Value.
                    switch (StudentProperty.Code)
                    {
                        // A blank legal name is never written to the student; the box reverts to
                        // the name from before saving and the method returns without updating Value
                        // or the link state. A preferred name may be blank.
                        case "first_name" when valueData.IsNullOrWhiteSpace():
                            TxbxValue.Text = _enrolmentProcessDialog.EnrolmentProcessViewModel.BeforeSaveStudent.LegalForename;
                            return;
                        case "first_name":
                            // The legal name is trimmed before it is stored, so " Ann " is saved
                            // as "Ann".
                            _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.LegalForename = valueData.Trim();
                            break;
                        case "last_name" when valueData.IsNullOrWhiteSpace():
                            TxbxValue.Text = _enrolmentProcessDialog.EnrolmentProcessViewModel.BeforeSaveStudent.LegalSurname;
                            return;
                        case "last_name":
                            _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.LegalSurname = valueData.Trim();
                            break;
                        case "preferred_forename":
                            // Null-conditional Trim keeps a null preferred name null instead of
                            // throwing.
                            _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.PreferredForename = valueData?.Trim();
                            break;
                        case "preferred_surname":
                            _enrolmentProcessDialog.EnrolmentProcessViewModel.Student.PreferredSurname = valueData?.Trim();
                            break;
                    }
                }
                
                // Value holds the YAML-encoded form, the same format the constructor decodes.
                StudentProperty.Value = yamlValue;
            }

            // A URL hides both the text box and the edit control, so only the link stays visible
            // and clicking it opens the full URL kept in Tag.
            if (valueData.IsValidUrl())
            {
                TxbxValue.Hide(false);
                TxbxUrl.Tag = valueData;
                TxbxUrl.Text = valueData.ToUrlFileName();
                TxbxUrl.Show();
                CtcEditValues.Hide(false);
            }
            else
            {
                TxbxValue.Show();
                // The text box's content is replaced only in the non-URL branch.
                TxbxValue.Text = valueData;
                TxbxUrl.Hide(false);
            }
        }

        public async void ConfirmValue()
        {
            // IsEditing is cleared first, so the LostFocus raised by the focus clearing below
            // returns early and does not call ConfirmValue again.
            IsEditing = false;

            CtcEditValues.Show();
            CtcClearValues.Hide(false);

            _enrolmentProcessDialog.ActivePropertyControl = null;

            await ThreadHelpers.Sleep(100.Milliseconds());

            TxbxValue.IsReadOnly = true;
            // The right padding is the action panel's width plus 4, so typed text stops before the
            // buttons: a 60-wide panel gives padding (8, 8, 64, 8).
            TxbxValue.Padding = new System.Windows.Thickness(8, 8, SpnActions.ActualWidth + 4, 8);

            // Logical focus moves to the control itself and keyboard focus is dropped, so the
            // caret leaves the text box.
            System.Windows.Input.FocusManager.SetFocusedElement(this, this);
            System.Windows.Input.Keyboard.ClearFocus();

            BdrHighlight.Hide();
            BdrHighlight.BorderBrush = COLOR_BLOCK_BORDER;

            // Serializing the text keeps Value in the YAML format the constructor reads back.
            var yamlValue = new SerializerBuilder().Build().Serialize(TxbxValue.Text);

            SetValueData(TxbxValue.Text, yamlValue);
        }

        public async void ClearValues()
        {
            // Legal names are refused with an error message in the dialog's snackbar, and editing
            // state is left unchanged.
            if (StudentProperty.Code == "first_name" || StudentProperty.Code == "last_name")
            {
                _enrolmentProcessDialog.SnbEnrolmentProcess.ShowMessage(TxblTitle.Text + " cannot be blank!", MessageType.Error);
                return;
            }

            IsEditing = true;

            await ThreadHelpers.Sleep(100.Milliseconds());

            CtcClearValues.Show();
            CtcEditValues.Hide(false);
            
            // Registering the control as active marks it as the one being edited, which
            // ConfirmValue undoes.
            _enrolmentProcessDialog.ActivePropertyControl = this;

            // Empty text clears the preferred name and the box.
            SetValueData(string.Empty, string.Empty);

            // The box is focused before becoming editable so the caret lands at the end of its
            // text.
            TxbxValue.Focus();
            TxbxValue.IsReadOnly = false;
            TxbxValue.CaretIndex = TxbxValue.Text.Length;
            TxbxValue.Padding = new System.Windows.Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void SingleLineTextPropertyControl_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            BdrHighlight.Show();
            // The accent colour marks a control that is being edited; otherwise the normal block
            // border is used.
            BdrHighlight.BorderBrush = !IsEditing ? COLOR_BLOCK_BORDER : COLOR_ACCENT;
        }

        private void SingleLineTextPropertyControl_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While editing, the highlight stays on after the mouse leaves.
            if (!IsEditing)
                BdrHighlight.Hide();
        }

        private void SingleLineTextPropertyControl_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The padding is recalculated once layout has given SpnActions a real ActualWidth.
            TxbxValue.Padding = new System.Windows.Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void SingleLineTextPropertyControl_OnGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            TxbxValue.Padding = new System.Windows.Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        private void SingleLineTextPropertyControl_OnLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Focus loss outside an edit, including the one ConfirmValue causes itself, is
            // ignored.
            if (!IsEditing)
                return;

            ConfirmValue();
        }

        private async void CtcEditValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl EditValues is OnPreviewMouseLeftButtonDown.");

            await ThreadHelpers.Sleep(100.Milliseconds());

            _enrolmentProcessDialog.ActivePropertyControl = this;
            IsEditing = true;

            // The edit control is swapped for the clear control for as long as the edit lasts.
            CtcEditValues.Hide(false);
            CtcClearValues.Show();

            BdrHighlight.BorderBrush = COLOR_ACCENT;
            BdrHighlight.Show();

            // Only a plain-text value becomes editable; for a URL only the highlight and the
            // control swap happen.
            if (TxbxValue.IsVisible)
            {
                await ThreadHelpers.Sleep(100.Milliseconds());

                TxbxValue.IsReadOnly = false;
                TxbxValue.Focus();
                TxbxValue.CaretIndex = TxbxValue.Text.Length;
                TxbxValue.Padding = new System.Windows.Thickness(8, 8, SpnActions.ActualWidth + 4, 8);

                // IsUpdated is set when editing starts, whether or not the text is then changed.
                if (StudentProperty != null)
                    StudentProperty.IsUpdated = true;
            }
        }

        private void CtcClearValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("ContentControl ClearValues is OnPreviewMouseLeftButtonDown.");

            ClearValues();
        }

        private void TxbxValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab and Return both confirm. Marking the key handled stops the box from receiving it
            // and stops Tab from moving focus.
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                ConfirmValue();

                e.Handled = true;
            }
        }

        private void TxblUrl_OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Log.Event("TextBlock Value is OnPreviewMouseLeftButtonDown.");

            try
            {
                // Nothing happens when the sender is not a TextBox or its Tag holds no URL text;
                // any error while opening is logged, not rethrown.
                if (!(sender is TextBox textBlock) || textBlock.Tag == null || textBlock.Tag.ToString().IsNullOrWhiteSpace())
                    return;
                
                Process.Start(new ProcessStartInfo(textBlock.Tag.ToString()) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open url", ex, LogLevel.Error);
            }
        }
    }
}
