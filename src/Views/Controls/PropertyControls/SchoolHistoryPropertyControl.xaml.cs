/*
 * Lists a student's school histories across the maximum column span, with a no-data border that
 * appears when the list is empty.
 */
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using Common.Extensions;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    /// <summary>
    /// Interaction logic for SchoolHistoryPropertyControl.xaml
    /// </summary>
    public partial class SchoolHistoryPropertyControl
    {
        #region CONSTRUCTOR
        
        public SchoolHistoryPropertyControl(Student student)
        {
            InitializeComponent();

            ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;
            
            LsbSchoolHistories.ItemsSource = student.SchoolHistories;

            // The border is visible only when the collection has no items.
            BdrNoData.Visibility = student.SchoolHistories.IsEmpty().ToVisibility();
        }
        
        #endregion CONSTRUCTOR
    }
}
