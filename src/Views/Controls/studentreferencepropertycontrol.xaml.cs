/*
 * Displays a student's referee details as eight fixed read-only rows, or only GrdNoData when the
 * student has no Reference. Each time the control is loaded, the handler empties the panel, resets
 * the shared row counter and calls LoadData. LoadData turns each value into a StudentProperty and
 * wraps it in a titled control, and CreatePropertyControl numbers each row from that counter. The
 * counter must be reset before every rebuild so that numbering starts again at zero.
 */
using System.Collections.Generic;
using System.Windows;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Views.Controls;
using Common.Extensions;

namespace AdmissionsPlus.Views.Controls
{
    /// <summary>
    /// This class is used for student reference
    /// </summary>
    public partial class StudentReferencePropertyControl
    {
        /// <summary>
        /// Read only by LoadData, through null-conditional access, so a null student is treated the
        /// same as a student without a Reference.
        /// </summary>
        private readonly Student _student;
        /// <summary>
        /// Next row index, handed out and incremented by CreatePropertyControl; one full load uses
        /// indices 0 to 7.
        /// </summary>
        private int _currentPropertyIndex;


        /// <summary>
        /// Row titles, which appear in the order LoadData adds the rows.
        /// </summary>
        private const string REFEREE_NAME_TITLE = "Referee Name";
        private const string REFEREE_EMAIL_TITLE = "Referee Email";
        private const string REFEREE_TELEPHONE_TITLE = "Referee Phone";
        private const string REFEREE_RELATION_TITLE = "Relation";
        private const string STATUS_TITLE = "Status";
        private const string CUSTOM_STATUS_TITLE = "Custom Reference Status";
        private const string GRADES_ARE_CONFIRMED_TITLE = "Grades are confirmed";
        private const string REFERENCE_PAPER_TITLE = "Reference paper";

        /// <summary>
        /// The student is only stored here; rows are built on Loaded from whatever values it holds
        /// at that moment.
        /// </summary>
        public StudentReferencePropertyControl(Student student)
        {
            InitializeComponent();

            // Three columns, with the title column fixed at 320 device-independent units whatever
            // the title length.
            ColumnSize = 3;
            CdPropertyTitle.Width = new GridLength(320);

            _student = student;
        }

        private void StudentReferencePropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Clearing the panel and resetting the counter together keep a second Loaded event
            // from appending a duplicate set of rows numbered from 8.
            SpnProperties.Children.Clear();
            _currentPropertyIndex = 0;
            LoadData();
        }

        private void LoadData()
        {
            // Only a missing Reference leads to the no-data case, although the Status and Grades
            // rows read ReferenceRecord instead.
            if (_student?.Reference == null)
            {
                // No rows are added here, so the panel stays empty after the clear in the Loaded
                // handler.
                GrdNoData.Show();
            }
            else
            {
                // Name
                var nameProp = CreateStudentProperty(_student?.Reference?.Name);
                // CreatePropertyControl post-increments the counter, so creation order fixes the
                // indices: the name row gets 0 and the email row gets 1.
                var nameControl = CreatePropertyControl(REFEREE_NAME_TITLE, nameProp);

                // Email
                var emailProp = CreateStudentProperty(_student?.Reference?.Email);
                var emailControl = CreatePropertyControl(REFEREE_EMAIL_TITLE, emailProp);

                // Phone
                var telephoneProp = CreateStudentProperty(_student?.Reference?.Telephone);
                var telephoneControl = CreatePropertyControl(REFEREE_TELEPHONE_TITLE, telephoneProp);

                // Relation
                var relations = CreateStudentProperty(_student?.Reference?.RefereeRelationship);
                var relationControl = CreatePropertyControl(REFEREE_RELATION_TITLE, relations);

                // Status
                var status = CreateStudentProperty((_student?.ReferenceRecord?.IsCompleted).GetValueOrDefault() ? "Completed" : "Incomplete");
                var statusControl = CreatePropertyControl(STATUS_TITLE, status);

                // Custom Status
                var customStatus = CreateStudentProperty(_student?.CustomReferenceStatus);
                var customStatusControl = CreatePropertyControl(CUSTOM_STATUS_TITLE, customStatus);

                // Reference paper
                var referencePaper = CreateStudentProperty(_student?.ReferencePaperAttachment);
                var referencePaperControl = CreatePropertyControl(REFERENCE_PAPER_TITLE, referencePaper);

                // Grades are confired
                var gradesConfirmed = CreateStudentProperty((_student?.ReferenceRecord?.IsGradesConfirmed).GetValueOrDefault() ? "Yes" : "No");
                var gradesConfirmedControl = CreatePropertyControl(GRADES_ARE_CONFIRMED_TITLE, gradesConfirmed);

                // Rows are added in the same order they were created, so each row's index matches
                // its position, running from 0 for name to 7 for grades confirmed.
                SpnProperties.Children.Add(nameControl);
                SpnProperties.Children.Add(emailControl);
                SpnProperties.Children.Add(telephoneControl);
                SpnProperties.Children.Add(relationControl);
                SpnProperties.Children.Add(statusControl);
                SpnProperties.Children.Add(customStatusControl);
                SpnProperties.Children.Add(referencePaperControl);
                SpnProperties.Children.Add(gradesConfirmedControl);
            }
        }


        /// <summary>
        /// Create Text Property Control for reference properties
        /// </summary>
        /// <param name="title"></param>
        /// <param name="studentProperty"></param>
        /// <returns></returns>
        private UIElement CreatePropertyControl(string title, StudentProperty studentProperty) => new TextPropertyControl(new Property { Name = title },
                                                                                                                                  new List<StudentProperty> { studentProperty },
                                                                                                                                  _currentPropertyIndex++,
                                                                                                                                  "Reference");

        /// <summary>
        /// Create Student Property
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private StudentProperty CreateStudentProperty(string value) => new StudentProperty()
        {
            ValueData = value,
            Model = "Reference",
        };
    }
}
