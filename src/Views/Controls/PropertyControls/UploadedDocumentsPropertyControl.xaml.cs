/*
 * Shows a student's uploaded documents in four lists, chosen by each document's Type, and opens a
 * document's address when its link text is clicked. The constructor binds filtered queries to the
 * four ItemsControls and sets their title column widths. The click handler reads the Document from
 * the clicked TextBlock's DataContext and starts it through the shell, but only if its address is
 * an absolute http or https URI.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Section = AdmissionsPlus.Models.Databases.Section;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for UploadedDocumentsPropertyControl.xaml
    /// </summary>
    public partial class UploadedDocumentsPropertyControl : PropertyControl
    {
        public UploadedDocumentsPropertyControl(Student student, Section section)
        {
            InitializeComponent();
            ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;

            // Where is lazy, so each list is filtered when its ItemsControl enumerates it. Type
            // must equal the string exactly, and documents of any other type appear in no list.
            IcApplicationFormExamDocuments.ItemsSource = student.Documents.Where(d => d.Type == "exam");

            IcApplicationFormOtherDocumentsExams.ItemsSource = student.Documents.Where(d => d.Type == "others");

            IcEnrolmentFormExamDocuments.ItemsSource = student.Documents.Where(d => d.Type == "enrolment_exam");

            IcEnrolmentFormOtherDocumentsExams.ItemsSource = student.Documents.Where(d => d.Type == "enrolment_others");

            CdApplicationFormExamDocumentsTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);

            CdApplicationFormOtherDocumentsTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);

            CdEnrolmentFormExamDocumentsTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);

            CdEnrolmentFormOtherDocumentsTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
        }

        private void TxblUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock Value is OnPreviewMouseLeftButtonDown.", @"D:\SourceCode\Pelvania\AdmissionsPlusApp\AdmissionsPlus\Pelvania Enrolment App\Views\Controls\PropertyControls\UploadedDocumentsPropertyControl.xaml.cs");

            try
            {
                // Clicks on anything other than a TextBlock bound to a Document with a non-blank
                // Url do nothing.
                if (!(sender is TextBlock textBlock) || !(textBlock.DataContext is Document document) || document.Url.IsNullOrWhiteSpace())
                {
                    return;
                }

                if (!Uri.TryCreate(document.Url.Trim(), UriKind.Absolute, out Uri documentUri)
                    || (documentUri.Scheme != Uri.UriSchemeHttp && documentUri.Scheme != Uri.UriSchemeHttps))
                {
                    Log.Event("Document url is not a web address", @"D:\SourceCode\Pelvania\AdmissionsPlusApp\AdmissionsPlus\Pelvania Enrolment App\Views\Controls\PropertyControls\UploadedDocumentsPropertyControl.xaml.cs");

                    return;
                }

                // UseShellExecute hands the address to the system's default handler. Without it,
                // Process.Start would treat the URL as a program path.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(documentUri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Any failure to start the handler is logged at Error level and not rethrown, so
                // it never escapes the mouse handler.
                Log.Event("Cannot open url", ex, Common.Shared.SharedEnums.LogLevel.Error, @"D:\SourceCode\Pelvania\AdmissionsPlusApp\AdmissionsPlus\Pelvania Enrolment App\Views\Controls\PropertyControls\UploadedDocumentsPropertyControl.xaml.cs");
            }
        }
    }
}
