using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A staff user of the school; the selected one is the signed-in user.
    /// </summary>
    public class Staff : BaseEntity
    {
        /// <summary>The staff user's id on the live-sync server.</summary>
        public string LiveSyncStaffId { get; set; }

        /// <summary>The email address the user signs in with.</summary>
        public string Email { get; set; }

        /// <summary>The first name.</summary>
        public string FirstName { get; set; }

        /// <summary>The last name.</summary>
        public string LastName { get; set; }

        /// <summary>The first and last name.</summary>
        [NotMapped]
        public string FullName => this.FirstName + " " + this.LastName;

        private List<string> _jobRoles = new List<string>();
        /// <summary>The job roles.</summary>
        [NotMapped]
        public List<string> JobRoles
        {
            get => this._jobRoles;
            set => this._jobRoles = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of JobRoles.</summary>
        public string JobRolesData
        {
            get => JsonConvert.SerializeObject(this._jobRoles);
            set => this._jobRoles = ToList(value);
        }

        /// <summary>Whether the user is a key contact.</summary>
        public bool? KeyContact { get; set; }

        /// <summary>The user's role, which the enrolment embargo checks.</summary>
        public string Role { get; set; }

        /// <summary>When the user was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the user last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>Whether this is the signed-in user.</summary>
        public bool IsSelected { get; set; }

        private bool _isHidden;
        /// <summary>Whether the user is filtered out of the list.</summary>
        [NotMapped]
        public bool IsHidden
        {
            get => this._isHidden;
            set => this.SetValue(ref this._isHidden, value);
        }

        /// <summary>Whether the user is active; only active users are listed.</summary>
        public bool Activate { get; set; } = true;
    }
}
