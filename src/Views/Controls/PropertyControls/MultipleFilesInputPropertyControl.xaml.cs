/*
 * Lists every file attached to a property as a clickable name. Each PropertyFile of the component
 * is projected into a FileInput holding its URL and a short display name, and the result is bound
 * to an items control. Clicking an item's text opens that item's URL through the shell. Row
 * shading and the title follow the same rules as the other property rows.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using Common;
using Common.Extensions;
using Common.Shared;

namespace AdmissionsPlus.Views.Controls.PropertyControls;
///// <summary>
///// Interaction logic for MultipleFilesInputPropertyControl.xaml
///// </summary>
public partial class MultipleFilesInputPropertyControl : PropertyControl
{
    public MultipleFilesInputPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
    {
        this.InitializeComponent();
        this.Initialize(propertyComponent);
        this.ColumnSize = 1;

        this.GrdContainer.Background = (currentPropertyIndex % 2 == 0 ? SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE);
        this.CdPropertyTitle.Width = new System.Windows.GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
        this.TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;

        // Select is lazy, so the FileInput objects are built when the ItemsControl enumerates the
        // sequence, not here.
        var fileInputs = propertyComponent.PropertyFiles.Select(f => new FileInput()
        {
            Url = f.Url,
            Name = f.Url.ToUrlFileName()
        });

        this.IcUrls.ItemsSource = fileInputs;
    }

    private void TxblUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event($"TextBlock Value is OnPreviewMouseLeftButtonDown.");
        try
        {
            var textBlock = sender as TextBlock;
            // Relies on the clicked TextBlock's DataContext being a FileInput; any other
            // DataContext, or a URL that fails validation, ends the handler quietly.
            if (textBlock?.DataContext is not FileInput fileInput || !fileInput.Url.IsValidUrl())
            {
                return;
            }

            // The shell opens the URL with the system's default handler; errors fall to the catch
            // and are only logged.
            Process.Start(new ProcessStartInfo(fileInput.Url) { UseShellExecute = true });
        }
        catch (System.Exception exception)
        {
            Log.Event($"Cannot open url", exception);
        }
    }
}
