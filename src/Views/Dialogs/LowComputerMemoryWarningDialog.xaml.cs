/*
 * Warns that free memory is below the app's minimum and offers retry, ignore or raise-a-ticket.
 * The constructor shows both figures. A retry measures again and either refreshes the current
 * figure and stays open, or reports success and closes after three seconds. Each button path that
 * closes the dialog sets the result to true, and callers read it through GetResult.
 */
using System.Windows;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using static Common.Shared.SharedEnums;
using Humanizer;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class LowComputerMemoryWarningDialog : BaseDialog
    {
        private bool? _dialogResult;

        /// <summary>
        /// Stays null if the window is closed without using one of the buttons.
        /// </summary>
        public bool? GetResult()
        {
            return _dialogResult;
        }

        public LowComputerMemoryWarningDialog()
        {
            InitializeComponent();

            Common.Log.Event("Initialized");

            var availableRam = App.AvailableRam();

            TxblMinimumRam.Text = $"{Helpers.Constants.APP_MINIMUM_AVAILABLE_RAM} MB";
            TxblCurrentAvailableRam.Text = $"{availableRam} MB"; 
            
        }

        private async void BtnTryAgain_OnClick(object sender, RoutedEventArgs e)
        {
            Common.Log.Event("Button TryAgain is OnClick");

            OvcLoading.ShowLoading();
            await ThreadHelpers.Sleep(); // Force update UI after ShowLoading

            var availableRam = App.AvailableRam();
            // The comparison is strict, so free RAM exactly equal to the minimum counts as enough.
            if (availableRam < Helpers.Constants.APP_MINIMUM_AVAILABLE_RAM)
            {
                TxblCurrentAvailableRam.Text = $"{availableRam} MB"; 
                
                SnbLowComputerMemory.ShowMessage("Please follow the above instruction and try again.");
                await ThreadHelpers.Sleep();

                OvcLoading.HideLoading();
                return;
            }

            TxblMinimumRam.Text = $"{Helpers.Constants.APP_MINIMUM_AVAILABLE_RAM} MB";
            SnbLowComputerMemory.ShowMessage("There is enough RAM (computer memory) for the A+ SIMS App to work properly.", MessageType.Success);
            // The pause keeps the success message on screen before the dialog closes.
            await ThreadHelpers.Sleep(3.Seconds());
            
            _dialogResult = true;
            Close();
            
        }

        private async void BtnIgnore_OnClick(object sender, RoutedEventArgs e)
        {
            Common.Log.Event("Button Ignore is OnClick");

            OvcLoading.ShowLoading();
            await ThreadHelpers.Sleep(); // Force update UI after ShowLoading
            
            // Ignoring also reports true, so a caller cannot tell it apart from a successful
            // retry.
            _dialogResult = true;
            Close();
        }

        private void BtnRaiseTicket_OnClick(object sender, RoutedEventArgs e)
        {
            
            Common.Log.Event("Button RaiseTicket is OnClick");

            var raiseTicketDialog = new RaiseTicketDialog(FeedbackType.Issue);
            raiseTicketDialog.ShowModal();
            
            // Only a sent ticket closes this dialog; cancelling the ticket leaves the warning open
            // for another choice.
            if (raiseTicketDialog.IsSent())
            {
                _dialogResult = true;
                Close();
            }
        }
    }
}
