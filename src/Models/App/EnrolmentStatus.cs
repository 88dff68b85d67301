using AdmissionsPlus.Helpers;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// One chip of the enrolment-status filter: a status with its student count. IsChecked and
    /// NumberOfStudents change while the page shows them, so they notify.
    /// </summary>
    public class EnrolmentStatus : Common.Models.BaseModel, INotifyPropertyChanged
    {
        private bool _isChecked;
        private int _numberOfStudents;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The status's description, e.g. "Ready To Enrol".
        /// </summary>
        public string Name { get; set; }

        public Enums.EnrolmentStatus Type { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        public int NumberOfStudents
        {
            get => _numberOfStudents;
            set
            {
                _numberOfStudents = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
