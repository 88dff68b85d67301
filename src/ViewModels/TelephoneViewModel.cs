/*
 * Holds a student's or guardian's telephone list for editing and checks each entry. The student
 * constructor also builds the selectable telephone types from the section's "phone_type" property
 * options and then validates every loaded number. The guardian constructor sets only the list, so
 * TelephoneTypes stays null on that path. ValidateTelephone sets an entry's validity flags and
 * display label, and AddNewTelephone and RemoveTelephone change the shared Telephones collection.
 */
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using Common.Extensions;
using System.Collections.ObjectModel;
using System.Linq;

namespace AdmissionsPlus.ViewModels
{
    public class TelephoneViewModel : Common.ViewModels.BaseViewModel
    {
        public ObservableCollection<TelephoneType> TelephoneTypes { get; set; }

        private ObservableCollection<Telephone> _telephones;

        public ObservableCollection<Telephone> Telephones
        {
            get { return _telephones; }
            set
            {
                _telephones = value;
                // Raising the change lets a bound view pick up a list that has been replaced as a
                // whole.
                OnPropertyChanged("Telephones");
            }
        }

        public TelephoneViewModel(Student student, Section section)
        {
            // Set student telephones
            this.Telephones = student.Telephones ?? new ObservableCollection<Telephone>();

            // Set telephone types
            var telephoneTypeProperty = section.PropertyComponents.FirstOrDefault(pc => pc.Property.Code == "phone_type");
            if (telephoneTypeProperty != null)
            {
                // When the section has no "phone_type" component, TelephoneTypes stays null and
                // ValidateTelephone skips the label lookup through the null-conditional.
                TelephoneTypes = telephoneTypeProperty.PropertyOptions.Select(po => new TelephoneType
                {
                    Label = po.Label,
                    Value = po.Value,
                    IsActive = po.IsActive
                }).ToObservableCollection();
            }

            // Validate telephones
            foreach (var telephone in Telephones)
            {
                ValidateTelephone(telephone);
            }
        }

        public TelephoneViewModel(Guardian guardian, Section section)
        {
            // Set guardian telephones
            this.Telephones = guardian.Telephones ?? new ObservableCollection<Telephone>();
        }

        public void ValidateTelephone(Telephone currentTelephone)
        {
            currentTelephone.IsTypeValid = currentTelephone.Type.IsNotNullOrWhiteSpace();
            // Only a length of exactly 11 characters passes, so a 10-character number is flagged
            // invalid.
            currentTelephone.IsNumberValid = currentTelephone.Number.IsNotNullOrEmpty() && currentTelephone.Number.Length == 11;

            // Matching ignores case and surrounding spaces, so a stored type " Mobile" finds the
            // option "mobile".
            var type = TelephoneTypes?.FirstOrDefault(t => t.Value.ToLowerTrim() == currentTelephone.Type.ToLowerTrim());
            if (type != null)
            {
                // The stored option value is kept; its label is shown.
                currentTelephone.DisplayType = type.Label;
            }
        }

        public Telephone AddNewTelephone()
        {
            // A new entry gets the current type list, which is null on the guardian path, and
            // opens in edit mode. Validating it straight away sets its flags before it is
            // returned.
            var telephone = new Telephone() { Types = TelephoneTypes, IsEditingEnabled = true };
            Telephones.Add(telephone);
            ValidateTelephone(telephone);
            return telephone;
        }

        public void RemoveTelephone(Telephone telephone)
        {
            // Matching is by AppId, not by reference, so passing a copy of an entry removes the
            // one held in the list.
            var currentTelephone = Telephones.FirstOrDefault(g => g.AppId == telephone.AppId);
            Telephones.Remove(currentTelephone);
        }
    }
}
