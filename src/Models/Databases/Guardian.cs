using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A parent or carer of a student, linked through AdmissionsPlusStudentId.
    /// </summary>
    public class Guardian : BaseEntity
    {
        /// <summary>The student's A+ id.</summary>
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>The legal forename.</summary>
        public string LegalForename { get; set; }

        /// <summary>The legal surname.</summary>
        public string LegalSurname { get; set; }

        /// <summary>The date of birth.</summary>
        public DateTime? Birthday { get; set; }

        /// <summary>The gender.</summary>
        public string Gender { get; set; }

        /// <summary>The email address.</summary>
        public string Email { get; set; }

        /// <summary>Whether this is an emergency contact.</summary>
        public bool? Emergency { get; set; }

        /// <summary>Whether the guardian receives parental communication.</summary>
        public bool? IsReceiveParentalCommunication { get; set; }

        /// <summary>Whether the guardian has legal parental responsibility.</summary>
        public bool? IsLegalParentalResponsibility { get; set; }

        /// <summary>Whether the guardian can sign in.</summary>
        public bool? HasLoginEnabled { get; set; }

        /// <summary>Whether the guardian receives pupil reports.</summary>
        public bool? ShouldReceivePupilReport { get; set; }

        /// <summary>Whether the guardian receives correspondence.</summary>
        public bool? ShouldReceiveCorrespondence { get; set; }

        /// <summary>Whether a court order applies.</summary>
        public bool? HaveCourtOrder { get; set; }

        /// <summary>The contact priority.</summary>
        public int? Priority { get; set; }

        /// <summary>Whether this is a main contact.</summary>
        public bool? IsMainContact { get; set; }

        /// <summary>Whether a translator is required.</summary>
        public bool? IsTranslatorRequired { get; set; }

        /// <summary>Whether the guardian may collect the student.</summary>
        public bool? IsAuthorizedToCollect { get; set; }

        /// <summary>Whether this is the primary guardian.</summary>
        public bool? IsPrimary { get; set; }

        /// <summary>The relationship to the student.</summary>
        public string Relationship { get; set; }

        /// <summary>The initial.</summary>
        public string Initial { get; set; }

        /// <summary>The occupation.</summary>
        public string Occupation { get; set; }

        /// <summary>The nationality.</summary>
        public string Nationality { get; set; }

        /// <summary>The job title.</summary>
        public string JobTitle { get; set; }

        /// <summary>The national insurance number.</summary>
        public string NiNumber { get; set; }

        /// <summary>The employer's name.</summary>
        public string CompanyName { get; set; }

        /// <summary>The first address line.</summary>
        public string Address1 { get; set; }

        /// <summary>The second address line.</summary>
        public string Address2 { get; set; }

        /// <summary>The third address line.</summary>
        public string Address3 { get; set; }

        /// <summary>The postcode.</summary>
        public string Postcode { get; set; }

        /// <summary>The street.</summary>
        public string Street { get; set; }

        /// <summary>The building name.</summary>
        public string BuildingName { get; set; }

        /// <summary>The sub-building name.</summary>
        public string SubBuildingName { get; set; }

        /// <summary>The post town.</summary>
        public string PostTown { get; set; }

        /// <summary>The county.</summary>
        public string County { get; set; }

        /// <summary>The country.</summary>
        public string Country { get; set; }

        /// <summary>The first language.</summary>
        public string ContactFirstLanguage { get; set; }

        /// <summary>The place of work.</summary>
        public string PlaceOfWork { get; set; }

        /// <summary>The salutation.</summary>
        public string ParentalSalutation { get; set; }

        /// <summary>The addressee.</summary>
        public string ParentalAddressee { get; set; }

        private List<string> _potentialSimsEmails = new List<string>();
        /// <summary>The email addresses that may match the school's records.</summary>
        [NotMapped]
        public List<string> PotentialSimsEmails
        {
            get => this._potentialSimsEmails;
            set => this._potentialSimsEmails = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of PotentialSimsEmails.</summary>
        public string PotentialSimsEmailsData
        {
            get => JsonConvert.SerializeObject(this._potentialSimsEmails);
            set => this._potentialSimsEmails = ToList(value);
        }

        /// <summary>When the record was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the record last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>The guardian's phone numbers.</summary>
        [NotMapped]
        public ObservableCollection<Telephone> Telephones { get; set; }
    }
}
