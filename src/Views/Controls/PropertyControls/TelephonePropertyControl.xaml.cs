/*
 * Shows and edits a student's telephones for one section. On Loaded it builds a TelephoneViewModel
 * on a worker thread and binds it as DataContext. It then watches the collection to pad the header
 * when the list scrolls. Add, delete and type changes go through the view model, then ask the main
 * window's enrolment dialog, if present, to recalculate its display telephone. The combo box
 * handlers also tell that dialog when a drop-down opens or closes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Views.Dialogs;
using Common;
using Common.Extensions;
using Common.Helpers;
using Humanizer;
using Telerik.Windows.Controls;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for TelephonePropertyControl.xaml
    /// </summary>
    public partial class TelephonePropertyControl : PropertyControl
    {
        /// <summary>
        /// Null until LoadData's background task finishes; the click and selection handlers call
        /// into it directly.
        /// </summary>
        public TelephoneViewModel TelephoneViewModel;
        private readonly Student _student;
        private readonly Section _section;
        /// <summary>
        /// Read from App.MainWindow at construction and may be null, which is why each use is
        /// guarded.
        /// </summary>
        private readonly EnrolmentProcessDialog _enrolmentProcessDialog;

        /// <summary>
        /// Leaves _student and _section null and disables the add button up front; the other
        /// constructor does not touch the button.
        /// </summary>
        public TelephonePropertyControl()
        {
            InitializeComponent();
            ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;
            BtnAddNewTelephone.Disable();
            _enrolmentProcessDialog = App.MainWindow.EnrolmentProcessDialog;
        }

        public TelephonePropertyControl(Student student, Section section)
        {
            InitializeComponent();
            ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;
            _student = student;
            _section = section;
            _enrolmentProcessDialog = App.MainWindow.EnrolmentProcessDialog;
        }

        private async void LoadData()
        {
            // Construction runs on the thread pool; after the await, the DataContext assignment
            // and button updates continue on the caller's UI context.
            await Task.Run(() => TelephoneViewModel = new TelephoneViewModel(_student, _section));
            DataContext = TelephoneViewModel;
            // The add button is enabled only when at least one telephone exists and every one
            // allows editing; otherwise its state is left unchanged.
            if (TelephoneViewModel.Telephones.IsNotEmpty())
            {
                if (TelephoneViewModel.Telephones.All(gr => gr.IsEditingEnabled))
                {
                    BtnAddNewTelephone.Enable();
                }
            }
            // Subscribed after the initial load, so the view model's own population does not
            // trigger the padding handler; each Loaded event builds a fresh view model and
            // subscribes again.
            TelephoneViewModel.Telephones.CollectionChanged += LsbTelephones_OnCollectionChanged;
        }

        private void UpdateTelephoneData()
        {
            _enrolmentProcessDialog?.EnrolmentProcessViewModel.CalculateDisplayTelephone();
        }

        #region Events

        private void TelephonePropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void BtnAddNewTelephone_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button AddNewTelephone is OnClick");
            // The new row is brought into view, then the enrolment dialog's scroller is moved down
            // by about one row.
            var telephone = TelephoneViewModel.AddNewTelephone();
            (LsbTelephones.ItemContainerGenerator.ContainerFromItem(telephone) as FrameworkElement)?.BringIntoView();

            if (_enrolmentProcessDialog != null)
            {
                // The first row's rendered height serves as the row height; with no container or a
                // zero height the constant is used, so an offset of 200 and a 40-high row scrolls
                // to 240.
                var tpExampleHeight = (LsbTelephones.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement)?.ActualHeight ?? 0;
                var scrollTo = _enrolmentProcessDialog.ScvStepDetails.VerticalOffset + (tpExampleHeight > 0 ? tpExampleHeight : Helpers.Constants.SIZE_TELEPHONE_ROW_HEIGHT);
                _enrolmentProcessDialog.ScvStepDetails.ScrollToVerticalOffset(scrollTo);
            }

            UpdateTelephoneData();
        }

        private void ComboBox_OnDropDownClosed(object sender, EventArgs e)
        {
            if (_enrolmentProcessDialog == null)
            {
                return;
            }
            // Clears the dialog's pop-up flag that the opened handler sets.
            _enrolmentProcessDialog.IsPopUpOpening = false;
        }

        private void ComboBox_OnDropDownOpened(object sender, EventArgs e)
        {
            if (_enrolmentProcessDialog == null)
            {
                return;
            }
            _enrolmentProcessDialog.IsPopUpOpening = true;
        }

        private async void ComboBox_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the drop-down after a 100 ms delay on a single press; does nothing if it is
            // already open or the sender is not a RadComboBox.
            if (sender is not RadComboBox comboBox || comboBox.IsDropDownOpen) return;
            await ThreadHelpers.Sleep(100.Milliseconds());
            comboBox.IsDropDownOpen = true;
        }

        private void CboTypes_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not RadComboBox comboBox) return;
            if (comboBox.DataContext is not Telephone telephone) return;
            // A selected value that is not a string sets Type to null before validation.
            var selectedTelephoneType = comboBox.SelectedValue as string;
            telephone.Type = selectedTelephoneType;
            TelephoneViewModel.ValidateTelephone(telephone);
            UpdateTelephoneData();
        }

        private async void LsbTelephones_OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Waits 100 ms so the list has laid out its rows before scroll-bar visibility is
                // read.
                await ThreadHelpers.Sleep(100.Milliseconds());
                var scrollViewer = LsbTelephones?.FindChildByType<ScrollViewer>();
                var hasVerticalScrollBar = scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility.ToBoolean();
                // The header gets a right padding of 17 while a vertical scroll bar is shown,
                // otherwise none.
                BdrTelephoneHeader.Padding = new Thickness(0, 0, hasVerticalScrollBar ? 17 : 0, 0);
            }
            catch (Exception ex)
            {
                Log.Event("Cannot update UI after telephone data changed", ex);
            }
        }

        private void BdrDeleteTelephone_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border DeleteTelephone is OnPreviewMouseLeftButtonDown");
            if (sender is not Border border) return;
            if (border.DataContext is not Telephone telephone) return;
            var confirmDialog = new ConfirmDialog("Do you want to delete this telephone?");
            confirmDialog.ShowModal();
            // Removal happens only when the dialog result converts to true; any other result
            // leaves the list unchanged.
            if (!confirmDialog.GetResult().ToBoolean()) return;
            TelephoneViewModel.RemoveTelephone(telephone);
            UpdateTelephoneData();
        }

        #endregion

    }
}
