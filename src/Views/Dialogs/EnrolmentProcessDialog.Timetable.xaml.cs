using System.Windows;

namespace AdmissionsPlus.Views.Dialogs
{
	public partial class EnrolmentProcessDialog
	{
		/// <summary>
		/// The block widths come from the width of the block headers, which is 0 while course selection is collapsed
		/// as the data loads, so they are worked out again whenever the headers are laid out at a new width.
		/// </summary>
		private void BdrBlockHeaders_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.WidthChanged && EnrolmentProcessViewModel?.Student != null)
			{
				UpdateTimetableUI();
			}
		}
	}
}
