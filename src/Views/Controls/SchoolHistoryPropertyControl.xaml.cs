/*
 * Lists a student's school history records in a list box bound to student.SchoolHistories, and
 * sets ColumnSize to 3.
 */
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.Lite.Synchronize;
using Common.Extensions;
using Common.Shared;
using Humanizer;

namespace AdmissionsPlus.Views.Controls
{
    public partial class SchoolHistoryPropertyControl
    {
        public SchoolHistoryPropertyControl(Student student)
        {
            this.InitializeComponent();
            this.ColumnSize = 3;
            this.LsbSchoolHistories.ItemsSource = student.SchoolHistories;
        }
    }
}
