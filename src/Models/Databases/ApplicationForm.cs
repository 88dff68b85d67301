using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// An A+ application form; the selected one is the form the app works on.
    /// </summary>
    public class ApplicationForm : BaseEntity
    {
        /// <summary>The form's id on the live-sync server.</summary>
        public string LiveSyncApplicationFormId { get; set; }

        /// <summary>The form's name.</summary>
        public string Name { get; set; }

        /// <summary>The form's type.</summary>
        public string FormType { get; set; }

        private List<string> _admissionYears = new List<string>();
        /// <summary>The admission years the form is for.</summary>
        [NotMapped]
        public List<string> AdmissionYears
        {
            get => this._admissionYears;
            set => this._admissionYears = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of AdmissionYears.</summary>
        public string AdmissionYearsData
        {
            get => JsonConvert.SerializeObject(this._admissionYears);
            set => this._admissionYears = ToList(value);
        }

        /// <summary>Whether the form is archived; archived forms are not listed.</summary>
        public bool IsArchived { get; set; }

        /// <summary>The form's place in the list.</summary>
        public int? Position { get; set; }

        /// <summary>When the form was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the form last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>Whether this is the form the app works on.</summary>
        public bool IsSelected { get; set; }

        /// <summary>The number of the form's students, counted for display.</summary>
        [NotMapped]
        public int TotalStudents { get; set; }

        /// <summary>Whether the form is listed first.</summary>
        [NotMapped]
        public bool IsDefault { get; set; }
    }
}
