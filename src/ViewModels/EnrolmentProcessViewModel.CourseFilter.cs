/*
 * Filters one of eight course collections by title, marking each course hidden or shown instead of
 * removing it. The type label picks the collection, and only that collection's flags change; the
 * others keep the flags earlier calls gave them.
 */
using Common.ViewModels;
using System;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentProcessViewModel : BaseViewModel
    {
        /// <summary>
        /// Labels must match exactly, including case and spacing; any other type string matches no
        /// case and changes nothing.
        /// </summary>
        public void FilterCourses(string filterText, string type)
        {
            // A null filter becomes empty, and every string contains the empty string, so an empty
            // filter shows every course in the chosen collection.
            filterText = filterText ?? string.Empty;
            switch (type)
            {
                case "Application form":
                {
                    foreach (var c in ApplicationFormCourses)
                    {
                        // Both sides are lowercased with the current culture, and a null title
                        // counts as empty. For filter "BIO" and title "Biology", "biology"
                        // contains "bio", so IsHidden becomes false.
                        c.IsHidden = !(c.Title ?? string.Empty).ToLower().Contains(filterText.ToLower());
                    }

                    break;
                }
                case "Enrolment form":
                {
                    foreach (var c in EnrolmentFormCourses)
                    {
                        c.IsHidden = !(c.Title ?? string.Empty).ToLower().Contains(filterText.ToLower());
                    }

                    break;
                }
                case "Reserve":
                {
                    foreach (var c in ReserveCourses)
                    {
                        c.IsHidden = !(c.Title ?? string.Empty).ToLower().Contains(filterText.ToLower());
                    }

                    break;
                }
                case "Offer list":
                {
                    foreach (var c in OfferListCourses)
                    {
                        c.IsHidden = !(c.Title ?? string.Empty).ToLower().Contains(filterText.ToLower());
                    }

                    break;
                }
                case "Confirm":
                {
                    foreach (var c in ConfirmCourses)
                    {
                        c.IsHidden = !(c.Title ?? string.Empty).ToLower().Contains(filterText.ToLower());
                    }

                    break;
                }
                case "All Offer list":
                {
                    foreach (var c in AllOfferListCourses)
                    {
                        c.IsHidden = !(c.Title ?? string.Empty).ToLower().Contains(filterText.ToLower());
                    }

                    break;
                }
                case "Eligible":
                {
                    foreach (var c in EligibleCourses)
                    {
                        c.IsHidden = !(c.Title ?? string.Empty).ToLower().Contains(filterText.ToLower());
                    }

                    break;
                }
                // Every case applies the same test to its own collection, so another collection
                // needs its own case with this body.
                case "Waiting list":
                {
                    foreach (var c in WaitingListCourses)
                    {
                        c.IsHidden = !(c.Title ?? string.Empty).ToLower().Contains(filterText.ToLower());
                    }

                    break;
                }
            }
        }
    }
}
