/*
 * Loads active staff from the local database in name order, marks the one matching the session's
 * current staff as selected, and lets the list be filtered by text. Save writes the chosen staff
 * back as the selected row, then updates the session's current staff. When app tracking exists,
 * Save also copies the staff's email, name and role into the tracking fields and into the
 * session's StaffInfo string. Staffs is replaced rather than mutated on load, so each assignment
 * raises a property change.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using Common.Extensions;
using Common.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;

namespace AdmissionsPlus.ViewModels
{
    public class StaffSettingsViewModel : BaseViewModel
    {
        private ObservableCollection<Staff> _staffs;
        public ObservableCollection<Staff> Staffs
        {
            get
            {
                return _staffs;
            }
            set
            {
                _staffs = value;
                OnPropertyChanged("Staffs");
            }
        }

        public StaffSettingsViewModel()
        {
            Staffs = new ObservableCollection<Staff>();
           
            using (var dbContext = new DbContext(null))
            {
                Staffs = dbContext.Set<Staff>()
                    .Where(s => s.Activate)
                    .OrderBy(s => (s.FirstName + s.LastName).Trim())
                    .ToObservableCollection();
            }

            // With no current staff in the session, rows keep the IsSelected values loaded from
            // the database.
            if (Helpers.Session.CurrentStaff == null) return;

            // The break stops at the first row with a matching id, so at most one row is set here.
            foreach (var staff in Staffs.Where(staff => staff.AdmissionsPlusId == Helpers.Session.CurrentStaff.AdmissionsPlusId))
            {
                staff.IsSelected = true;
                break;
            }
        }
        public void FilterStaff(string filterText)
        {
            foreach (var staff in Staffs)
            {
                // A row is hidden only when the text appears in none of name, email or role,
                // case-insensitively after trimming. An empty filter matches every field, so it
                // shows every row.
                staff.IsHidden =
                    !staff.FullName.ToLowerTrim().Contains(filterText.ToLowerTrim()) &&
                    !staff.Email.ToLowerTrim().Contains(filterText.ToLowerTrim()) &&
                    !staff.Role.ToLowerTrim().Contains(filterText.ToLowerTrim());
            }
        }

        public void Save(Staff selectedStaff)
        {
            ErrorMessage = string.Empty;

            using (var dbContext = new DbContext(null))
            {
                var staffs = dbContext.Set<Staff>();

                // The row is looked up again by AppId in this context, so the flag changes below
                // are made on rows this context loaded.
                var staffByAppId = staffs.FirstOrDefault(af => af.AppId == selectedStaff.AppId);
                if (staffByAppId == null)
                {
                    ErrorMessage = "Unable to find the existing staff in the local database!";
                    return;
                }

                // Every stored row is cleared, inactive ones included, so after SaveChanges only
                // the chosen row is selected.
                foreach (var staff in staffs)
                {
                    staff.IsSelected = false;
                }

                staffByAppId.IsSelected = true;

                dbContext.SaveChanges();

                // The session is updated only after the database save has run.
                Helpers.Session.CurrentStaff = selectedStaff;

                // Without tracking, StaffInfo is not updated either.
                if (App.AppTracking == null) return;
                App.AppTracking.StaffEmail = selectedStaff.Email;
                App.AppTracking.StaffName = selectedStaff.FullName;
                App.AppTracking.StaffRole = selectedStaff.Role;

                Helpers.Session.StaffInfo = $"{selectedStaff.Email} - {selectedStaff.FullName} ({selectedStaff.Role})";
            }
        }
    }
}
