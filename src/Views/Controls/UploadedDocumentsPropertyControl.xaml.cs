/*
 * Lists a student's uploaded documents in four groups: application-form exam documents,
 * application-form other documents, enrolment-form exam documents and enrolment-form other
 * documents. Each group has its own items control and a title taken from the section's properties.
 * Both exam titles come from the copy_of_exam_results property, and both other-documents titles
 * come from documentation_for_additional_support. Clicking a document's text block opens its Url
 * when that is an absolute http or https address.
 */
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Common.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#nullable enable
namespace AdmissionsPlus.Views.Controls
{
    public partial class UploadedDocumentsPropertyControl : PropertyControl
    {
        /// <summary>
        /// Neither student nor section is checked for null, so both must be supplied along with
        /// their Properties and Documents collections.
        /// </summary>
        public UploadedDocumentsPropertyControl(Student student, Section section)
        {
            this.InitializeComponent();
            this.ColumnSize = 3;
            TextBlock titleApplicationForm = this.TxblApplicationFormExamDocumentsTitle;
            // Code matching here is exact and case-sensitive, unlike the ToLowerTrim matching in
            // the other property controls. When no property matches, the title text is set to
            // null.
            Property property1 = section.Properties.FirstOrDefault<Property>((Func<Property, bool>) (p => p.Code == "copy_of_exam_results"));
            string str1 = property1 != null ? property1.Name : (string) null;
            titleApplicationForm.Text = str1;
            TextBlock forApplicationFormDocumentsTitle = this.TxblApplicationFormOtherDocumentsTitle;
            Property property2 = section.Properties.FirstOrDefault<Property>((Func<Property, bool>) (p => p.Code == "documentation_for_additional_support"));
            string str2 = property2 != null ? property2.Name : (string) null;
            forApplicationFormDocumentsTitle.Text = str2;
            TextBlock titleEnrolmentForm = this.TxblEnrolmentFormExamDocumentsTitle;
            Property property3 = section.Properties.FirstOrDefault<Property>((Func<Property, bool>) (p => p.Code == "copy_of_exam_results"));
            string str3 = property3 != null ? property3.Name : (string) null;
            titleEnrolmentForm.Text = str3;
            TextBlock forEnrolmentFormDocumentsTitle = this.TxblEnrolmentFormOtherDocumentsTitle;
            Property property4 = section.Properties.FirstOrDefault<Property>((Func<Property, bool>) (p => p.Code == "documentation_for_additional_support"));
            string str4 = property4 != null ? property4.Name : (string) null;
            forEnrolmentFormDocumentsTitle.Text = str4;
            // Each ItemsSource is a deferred Where query, so it filters student.Documents when the
            // control enumerates it, not here. The Type values match exactly, and a document with
            // any other type appears in no group.
            this.IcApplicationFormExamDocuments.ItemsSource = (IEnumerable) student.Documents.Where<Document>((Func<Document, bool>) (d => d.Type == "exam"));
            this.IcApplicationFormOtherDocumentsExams.ItemsSource = (IEnumerable) student.Documents.Where<Document>((Func<Document, bool>) (d => d.Type == "others"));
            this.IcEnrolmentFormExamDocuments.ItemsSource = (IEnumerable) student.Documents.Where<Document>((Func<Document, bool>) (d => d.Type == "enrolment_exam"));
            this.IcEnrolmentFormOtherDocumentsExams.ItemsSource = (IEnumerable) student.Documents.Where<Document>((Func<Document, bool>) (d => d.Type == "enrolment_others"));
            // GridLength is a struct, so this one value is copied into all four title columns,
            // making each 320 wide.
            GridLength gridLength = new GridLength(320.0);
            this.CdApplicationFormExamDocumentsTitle.Width = gridLength;
            this.CdApplicationFormOtherDocumentsTitle.Width = gridLength;
            this.CdEnrolmentFormExamDocumentsTitle.Width = gridLength;
            this.CdEnrolmentFormOtherDocumentsTitle.Width = gridLength;
        }

        private void TxblUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock Value is OnPreviewMouseLeftButtonDown.");
            try
            {
                // The clicked block's DataContext must be a Document; blocks without one, or whose
                // Url is blank, do nothing.
                if (!(sender is TextBlock textBlock) || !(textBlock.DataContext is Document document) || document.Url.IsNullOrWhiteSpace())
                    return;
                // Relative addresses and other schemes such as file or mailto are ignored, so only
                // web links reach Process.Start. Any exception it throws is logged rather than
                // rethrown.
                if (!Uri.TryCreate(document.Url, UriKind.Absolute, out Uri? uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    return;
                Process.Start(uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open url", ex, SharedEnums.LogLevel.Error);
            }
        }
    }
}
