/*
 * Edits one date property of an enrolment form through a read-only text box and a popup calendar.
 * The constructor picks the starting value (the student's stored birthday, the property's YAML
 * value, or its default), and SetValueData parses it, selects it in the calendar and writes it
 * back as a YAML string in dd-MM-yyyy form. Opening the popup sets _isProcessing and makes this
 * the dialog's active property control. Closing it clears both and then runs ConfirmValues, which
 * brings back the edit button. While the flag is set, LostFocus and ConfirmValues do nothing, so
 * focus moving into the popup does not end the edit.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.App;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Humanizer;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    public partial class DatePickerPropertyControl
    {
        #region Private members

        /// <summary>
        /// True from the popup's Opened event until its Closed event. While it is true, focus loss
        /// is ignored, the highlight border uses the accent colour, and the next ConfirmValues call
        /// only resets the flag.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// Model name of the section property, read once in the constructor. Together with the
        /// property code "birthday" it decides whether the date is also mirrored into the student
        /// model.
        /// </summary>
        private readonly string _propertyModel;

        #endregion

        #region Public methods

        /// <summary>
        /// Accepts a date in either dd-MM-yyyy or yyyy-MM-dd form, selects it in the calendar and
        /// stores it on StudentProperty. It is called by the constructor, by ClearValues with an
        /// empty string, and by the calendar's SelectionChanged handler.
        /// </summary>
        public void SetValueData(string valueData)
        {
            try
            {
                // Blank input only clears the calendar selection. StudentProperty.Value is left as
                // it was.
                if (valueData.IsNullOrWhiteSpace())
                {
                    CldDatePicker.SelectedDate = null;

                    return;
                }

                string[] formats = new string[] { "dd-MM-yyyy", "yyyy-MM-dd" };

                // Parsing uses the invariant culture with exact formats, so "2010-03-05" and
                // "05-03-2010" both give 5 March 2010. Any other text is ignored without an error
                // and leaves both the calendar and the stored value unchanged.
                if (!DateTime.TryParseExact(valueData, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime birthday))
                {
                    return;
                }

                // SelectionChanged calls back into this method. Assigning only when the date
                // differs keeps that round trip from repeating.
                if (CldDatePicker.SelectedDate != birthday)
                {
                    CldDatePicker.SelectedDate = birthday;
                }

                // Update Student registration form data
                if (StudentProperty != null)
                {
                    // The stored value is always re-serialized in dd-MM-yyyy form, whichever input
                    // format was used, so "2010-03-05" is stored as the YAML for "05-03-2010".
                    string yamlValue = new YamlDotNet.Serialization.SerializerBuilder()
                                                   .Build()
                                                   .Serialize(birthday.ToString("dd-MM-yyyy"));

                    // Student Birthday property model is stored
                    // in a separate data field of StudentModel
                    if ((StudentProperty.Code == "birthday") && (_propertyModel == "Student"))
                    {
                        App.MainWindow.EnrolmentProcessDialog.EnrolmentProcessViewModel.Student.Birthday = birthday;
                    }

                    StudentProperty.Value = yamlValue;
                }
            }
            catch (Exception exception)
            {
                // Any failure while parsing or storing clears the calendar selection. It is logged
                // rather than thrown to the caller.
                CldDatePicker.SelectedDate = null;

                Log.Event("Cannot parse date data", exception);
            }
        }

        /// <summary>
        /// Ends an edit by bringing back the edit button and making the text read-only. It is
        /// reached from LostFocus and from the popup's Closed handler.
        /// </summary>
        private async void ConfirmValues()
        {
            // We don't want to confirm values here because we are processing opening popup.
            if (_isProcessing)
            {
                // The flag is consumed here, so only the first call made during popup processing
                // is skipped.
                _isProcessing = false;

                return;
            }

            CtcEditValues.Show();
            CtcClearValues.Hide();

            // The layout change is delayed by 100 ms so the button visibility swap is applied
            // first and SpnActions.ActualWidth is current.
            await ThreadHelpers.Sleep(100.Milliseconds());

            TxbxValue.IsReadOnly = true;
            // The right padding keeps the text clear of the action buttons. For example, a
            // 40-pixel-wide action panel gives 44 pixels of padding.
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        /// <summary>
        /// Empties the value and reopens the calendar so a new date can be chosen. It is called by
        /// the clear button and when the calendar selection becomes null.
        /// </summary>
        private async void ClearValues()
        {
            await ThreadHelpers.Sleep(100.Milliseconds());

            CtcClearValues.Show();
            CtcEditValues.Hide();

            // Passing an empty string clears only the calendar selection. The stored YAML value is
            // not changed here.
            SetValueData(string.Empty);
            PuDatePicker.IsOpen = true;

            TxbxValue.IsReadOnly = true;
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        /// <summary>
        /// Builds a frozen drop shadow for the popup border. The direction in degrees is chosen by
        /// the placement callback so the shadow falls away from the text box.
        /// </summary>
        private void SetPopupShadowDirection(double direction)
        {
            DropShadowEffect shadow = new DropShadowEffect
            {
                BlurRadius = 16,
                Opacity = 0.24,
                ShadowDepth = 8,
                Direction = direction,
                RenderingBias = RenderingBias.Performance,
                Color = Colors.Black
            };

            // Make this expensive effect freeze1 so that it can be shared across multiple elements and even across
            // threads. This helps chrome performance and memory.
            shadow.Freeze();

            ((Border)PuDatePicker.Child).Effect = shadow;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The index only controls row striping: even rows get the separator background and odd
        /// rows get white.
        /// </summary>
        public DatePickerPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
        {
            InitializeComponent();
            Initialize(propertyComponent);

            // Read before SetValueData runs at the end of the constructor, because that method
            // checks this field.
            _propertyModel = propertyComponent.SectionProperty.Model;

            SpnActions.Visibility = false.ToVisibility();

            ColumnSize = 1;
            GrdContainer.Background = currentPropertyIndex % 2 == 0 ? SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE;
            CdPropertyTitle.Width = new GridLength(Constants.SIZE_PROPERTY_TITLE_WIDTH);
            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;

            // For a student birthday, the student model's Birthday overrides the property's own
            // stored value. It is written as dd-MM-yyyy and the action buttons are shown.
            if ((StudentProperty?.Code == "birthday") && (_propertyModel == "Student"))
            {
                if (App.MainWindow.EnrolmentProcessDialog.EnrolmentProcessViewModel.Student.Birthday.HasValue)
                {
                    StudentProperty.ValueData = App.MainWindow.EnrolmentProcessDialog.EnrolmentProcessViewModel.Student.Birthday.Value.ToString("dd-MM-yyyy");
                    SpnActions.Show();
                }
            }

            // Uses the property's stored value when it is not blank, then falls back to the
            // property default, then to an empty string.
            string yamlValue = (StudentProperty?.ValueData != null && !StudentProperty.ValueData.IsNullOrWhiteSpace()) ? (StudentProperty.ValueData) : (propertyComponent.Property?.DefaultValue ?? string.Empty);
            // The chosen value is read as a YAML string scalar before being parsed as a date.
            string valueData = new YamlDotNet.Serialization.DeserializerBuilder().Build().Deserialize<string>(yamlValue);

            SetValueData(valueData);

            // Registered after the initial value is set. It is only used when the popup uses
            // custom placement.
            PuDatePicker.CustomPopupPlacementCallback += PuDatePicker_CustomPopupPlacementCallback;
        }

        #endregion

        #region Events

        /// <summary>
        ///     Mouse Enter action event of UserControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">MouseEventArgs object</param>
        private void DatePickerPropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            BdrHighlight.Show();
            // The accent border marks that the calendar popup is currently open for this control.
            BdrHighlight.BorderBrush = !_isProcessing ? SharedConstants.COLOR_BLOCK_BORDER : SharedConstants.COLOR_ACCENT;
        }

        /// <summary>
        ///     Mouse Leave action event of UserControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">MouseEventArgs object</param>
        private void DatePickerPropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isProcessing)
            {
                BdrHighlight.Hide();
            }
        }

        /// <summary>
        ///     Loaded event of UserControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">RoutedEventArgs object</param>
        private void DatePickerPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        /// <summary>
        ///     Got Focus event of UserControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">RoutedEventArgs object</param>
        private void DatePickerPropertyControl_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);
        }

        /// <summary>
        /// A focus change caused by opening the popup must not confirm the value.
        /// </summary>
        private void DatePickerPropertyControl_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // NOTE: We need to check if this control isn't processing open popup.
            // To fix issue ERN-5.
            if (_isProcessing)
            {
                return;
            }

            ConfirmValues();
        }

        /// <summary>
        ///     PreviewMouseLeftButtonDown event of ContentControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">MouseButtonEventArgs object</param>
        private async void CtcEditValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hit testing is turned off for the whole delayed sequence so repeated clicks cannot
            // start it twice. It is turned back on at the end.
            CtcEditValues.IsHitTestVisible = false;

            Log.Event("Border Edit is OnPreviewMouseLeftButtonDown.");
            await ThreadHelpers.Sleep(100.Milliseconds());

            CtcEditValues.Hide();
            CtcClearValues.Show();

            await ThreadHelpers.Sleep(100.Milliseconds());
            // The popup opens only after the button swap and a second 100 ms delay.
            PuDatePicker.IsOpen = true;

            TxbxValue.CaretIndex = TxbxValue.Text.Length;
            TxbxValue.Padding = new Thickness(8, 8, SpnActions.ActualWidth + 4, 8);

            CtcEditValues.IsHitTestVisible = true;
        }

        /// <summary>
        ///     PreviewMouseLeftButtonDown event of ContentControl.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">MouseButtonEventArgs object</param>
        private void CtcClearValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border Cancel is OnPreviewMouseLeftButtonDown.");

            ClearValues();
        }

        /// <summary>
        /// A new date updates the text and the stored value, then closes the popup. Closing raises
        /// the Closed event, which confirms the edit. A null selection clears the text and reopens
        /// the calendar through ClearValues.
        /// </summary>
        private void CldDatePicker_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // NOTE: We need to check if Date Picker was changed.
            if (CldDatePicker.SelectedDate != null)
            {
                if (StudentProperty != null)
                {
                    StudentProperty.IsUpdated = true;
                }

                // The text box always shows dd-MM-yyyy, which is one of the two formats
                // SetValueData accepts.
                TxbxValue.Text = ((DateTime)CldDatePicker.SelectedDate).ToString("dd-MM-yyyy");
                SetValueData(TxbxValue.Text);

                PuDatePicker.IsOpen = false;
            }
            else
            {
                TxbxValue.Text = string.Empty;
                ClearValues();
            }
        }

        private void PuDatePicker_OnOpened(object sender, EventArgs e)
        {
            BdrHighlight.BorderBrush = SharedConstants.COLOR_ACCENT;
            BdrHighlight.Show();

            CldDatePicker.DisplayMode = Telerik.Windows.Controls.Calendar.DisplayMode.MonthView;
            // The calendar opens in month view on the selected date, or on today when nothing is
            // selected.
            CldDatePicker.DisplayDate = CldDatePicker.SelectedDate?.Date ?? DateTime.Today;

            // The dialog records which control owns the open popup. The Closed handler sets it
            // back to null.
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;
            App.MainWindow.EnrolmentProcessDialog.IsPopUpOpening = true;
            _isProcessing = true;
        }

        /// <summary>
        /// Resets the shared dialog state and the highlight border, then confirms the value.
        /// </summary>
        private void PuDatePicker_OnClosed(object sender, EventArgs e)
        {
            App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = null;
            App.MainWindow.EnrolmentProcessDialog.IsPopUpOpening = false;

            BdrHighlight.Hide();
            BdrHighlight.BorderBrush = SharedConstants.COLOR_BLOCK_BORDER;
            // The flag must be cleared before ConfirmValues, or that call would only reset the
            // flag and return.
            _isProcessing = false;

            ConfirmValues();
        }

        /// <summary>
        /// Returns a single placement: below the target when the screen has room, otherwise above
        /// it.
        /// </summary>
        private CustomPopupPlacement[] PuDatePicker_CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            // Below the target: offset by the target height plus a 2-pixel gap.
            CustomPopupPlacement place1 = new CustomPopupPlacement(new Point(0, (targetSize.Height) + 2), PopupPrimaryAxis.Horizontal);
            // Above the target: moved up by the popup height plus 8 pixels.
            CustomPopupPlacement place2 = new CustomPopupPlacement(new Point(0, ((popupSize.Height) + 8) * (-1)), PopupPrimaryAxis.Horizontal);

            // Free space is the work-area height minus the screen Y of the text box's bottom edge.
            // For example, a work area of 1040 with the box top at 700 and a height of 36 leaves
            // 304, so a 320-pixel popup is placed above.
            CustomPopupPlacement[] ttplaces = (SystemParameters.WorkArea.Height - (TxbxValue.PointToScreen(new Point(0, 0)).Y + targetSize.Height)) >= popupSize.Height ?
                new CustomPopupPlacement[] { place1 } :
                new CustomPopupPlacement[] { place2 };

            // The shadow direction follows the side the popup was placed on: 320 degrees below the
            // target, 30 degrees above it.
            if (ttplaces[0] == place1)
            {
                SetPopupShadowDirection(320);
            }
            else
            {
                SetPopupShadowDirection(30);
            }

            return ttplaces;
        }

        #endregion
    }
}
