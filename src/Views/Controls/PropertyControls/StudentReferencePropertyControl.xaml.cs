/*
 * Lists a student's reference as fixed text rows. On each Loaded event the stack panel is emptied,
 * then LoadData reads Student.Reference and Student.ReferenceRecord and passes each title and
 * value to CreatePropertyControl. That method wraps them in a synthetic PropertyComponent, asks
 * the base GeneratePropertyControl for a row control and appends it to SpnProperties. Rows appear
 * in the order the calls are written. When the student or its Reference is missing, only the
 * no-data grid is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Common;
using Common.Extensions;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using YamlDotNet.Serialization;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for StudentReferencePropertyControl.xaml
    /// </summary>
    public partial class StudentReferencePropertyControl : PropertyControl
    {
        #region Private Variables

        private readonly Student _student;
        private readonly List<PropertyComponent> _propertyComponents;

        #endregion

        #region Private Constants

        private const string REFEREE_FIRST_NAME_TITLE = "Referee First Name";
        private const string REFEREE_LAST_NAME_TITLE = "Referee Last Name";
        private const string REFEREE_NAME_TITLE = "Referee Name";
        private const string REFEREE_EMAIL_TITLE = "Referee Email";
        private const string REFEREE_TELEPHONE_TITLE = "Referee Phone";
        private const string REFEREE_RELATION_TITLE = "Relation";
        private const string STATUS_TITLE = "Status";
        private const string CUSTOM_STATUS_TITLE = "Custom Reference Status";
        private const string GRADES_ARE_CONFIRMED_TITLE = "Grades are confirmed";
        private const string REFERENCE_PAPER_TITLE = "Reference paper";

        #endregion

        #region Private Methods

        private void LoadData()
        {
            // A null student and a student without a Reference take the same path. ReferenceRecord
            // is not checked here, because the rows that use it go through null-conditionals.
            if (_student?.Reference == null)
            {
                GrdNoData.Show();

                return;
            }

            // String concatenation turns a null part into an empty one, so FirstName "A" with a
            // null LastName gives "A " with a trailing space.
            CreatePropertyControl(REFEREE_NAME_TITLE, _student.Reference.FirstName + " " + _student.Reference.LastName);

            CreatePropertyControl(REFEREE_EMAIL_TITLE, _student.Reference.Email);

            CreatePropertyControl(REFEREE_TELEPHONE_TITLE, _student.Reference.Telephone);

            CreatePropertyControl(REFEREE_RELATION_TITLE, _student.Reference.RefereeRelationship);

            // With no ReferenceRecord the null-conditional yields a null bool?, which ToBoolean
            // converts. Only a true result shows "Completed".
            CreatePropertyControl(STATUS_TITLE, (_student.ReferenceRecord?.IsCompleted).ToBoolean() ? "Completed" : "Incomplete");

            CreatePropertyControl(CUSTOM_STATUS_TITLE, _student.CustomReferenceStatus);

            CreatePropertyControl(REFERENCE_PAPER_TITLE, _student.ReferencePaperAttachment);

            CreatePropertyControl(GRADES_ARE_CONFIRMED_TITLE,  (_student.ReferenceRecord?.IsGradesConfirmed).ToBoolean().ToYesNo());
        }

        /// <summary>
        /// Every row is typed "text" and uses the title as both its custom and plain name, so the
        /// base class sees a visible field of the Reference model. The value is stored on the
        /// StudentProperty and also passed to GeneratePropertyControl directly.
        /// </summary>
        private void CreatePropertyControl(string title, object value)
        {
            PropertyComponent propertyComponent = new PropertyComponent
            {
                Property = new Property
                {
                    Type = "text"
                },
                SectionProperty = new SectionProperty
                {
                    CustomName = title,
                    Name= title,
                    IsVisibleOnProfile = true,
                    Model = "Reference"
                },
                StudentProperty = new StudentProperty
                {
                    Value = value
                }
            };

            PropertyControl propertyControl = GeneratePropertyControl(propertyComponent, value);

            // A null from GeneratePropertyControl means that no control exists for this component,
            // so no row is added.
            if (propertyControl == null)
            {
                return;
            }

            SpnProperties.Children.Add(propertyControl);
        }
        #endregion

        #region Public Constructors
        public StudentReferencePropertyControl(Student student, List<PropertyComponent> propertyComponents)
        {
            InitializeComponent();
            ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);

            _student = student;
            _propertyComponents = propertyComponents;
        }

        #endregion

        #region Event Functions
        private void StudentReferencePropertyControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded each time the control re-enters a visual tree, so clearing first
            // keeps the rows from being doubled.
            SpnProperties.Children.Clear();
            LoadData();
        }

        #endregion
    }
}
