using AdmissionsPlus.Models.App;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A phone number of a student or guardian.
    /// </summary>
    public class Telephone : BaseEntity
    {
        /// <summary>The number's id on the live-sync server.</summary>
        public string LiveSyncTelephoneId { get; set; }

        /// <summary>The student's id on the live-sync server.</summary>
        public string LiveSyncStudentId { get; set; }

        /// <summary>The student's A+ id.</summary>
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>The student's AppId.</summary>
        public string StudentId { get; set; }

        private string _number;
        /// <summary>The number.</summary>
        public string Number
        {
            get => this._number;
            set => this.SetValue(ref this._number, value);
        }

        private string _type;
        /// <summary>The type code, such as "M" or "H".</summary>
        public string Type
        {
            get => this._type;
            set => this.SetValue(ref this._type, value);
        }

        /// <summary>The type's text, such as "Mobile".</summary>
        public string DisplayType { get; set; }

        private bool? _isPrimary;
        /// <summary>Whether this is the primary number.</summary>
        public bool? IsPrimary
        {
            get => this._isPrimary;
            set => this.SetValue(ref this._isPrimary, value);
        }

        private bool? _isMain;
        /// <summary>Whether this is the main number.</summary>
        public bool? IsMain
        {
            get => this._isMain;
            set => this.SetValue(ref this._isMain, value);
        }

        /// <summary>When the number was created.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the number last changed.</summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>The live-sync id.</summary>
        public string LiveSyncId { get; set; }

        /// <summary>The contact's name.</summary>
        public string ContactName { get; set; }

        /// <summary>The country code.</summary>
        public string PhoneCountryCode { get; set; }

        /// <summary>The area code.</summary>
        public string PhoneAreaCode { get; set; }

        /// <summary>The number without codes.</summary>
        public string PhoneNumber { get; set; }

        /// <summary>The category.</summary>
        public string Category { get; set; }

        /// <summary>The kind.</summary>
        public string Kind { get; set; }

        /// <summary>Whether this is a mobile number.</summary>
        public bool? IsMobile { get; set; }

        /// <summary>The types that can be chosen.</summary>
        [NotMapped]
        public ObservableCollection<TelephoneType> Types { get; set; }

        /// <summary>Whether the number can be edited.</summary>
        [NotMapped]
        public bool IsEditingEnabled { get; set; }

        /// <summary>Whether the type is valid.</summary>
        [NotMapped]
        public bool IsTypeValid { get; set; }

        /// <summary>Whether the number is valid.</summary>
        [NotMapped]
        public bool IsNumberValid { get; set; }
    }
}
