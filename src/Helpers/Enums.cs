/*
 * Declares the app's enums and extension methods that convert between them and display values.
 * Several enums carry Description attributes, and the extensions compare those texts with incoming
 * strings. They also map colour-coding strings to StudentColorCodings, brushes or names, and
 * normalise colours to #RRGGBB hex. Other helpers build API URLs from the prefix and suffix held
 * in Session, read embedded WPF resources, and tidy string lists and gender text.
 */
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Common.Helpers;
using Humanizer;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AdmissionsPlus.Helpers
{
    public class Enums
    {
        /// <summary>
        /// Member order gives Low=0, Medium=1 and High=2; the background converter treats anything
        /// other than High or Medium as Low.
        /// </summary>
        public enum ClassCapacityStatus
        {
            Low,
            Medium,
            High
        }

        /// <summary>
        /// These Description texts are what IsSameStatus compares against, so editing one changes
        /// which status strings match.
        /// </summary>
        public enum EnrolmentStatus
        {
            [Description("None")]
            None,
            [Description("All")]
            All,
            [Description("Pending")]
            Pending,
            [Description("Details To Be Checked")]
            DetailsToBeChecked,
            [Description("Ready To Enrol")]
            ReadyToEnrol,
            [Description("Enrolled")]
            Enrolled,
            [Description("Enrolment Waiting List")]
            EnrolmentWaiting,
            [Description("Enrolment Declined")]
            EnrolmentDeclined
        }

        public enum ProofOfGrade
        {
            [Description("Attachment")]
            Attachment,
            [Description("School Exam Slip")]
            SchoolExamSlip,
            [Description("School Database")]
            SchoolDatabase,
            [Description("Exam Certificate")]
            ExamCertificate
        }

        public enum ServerConnectionStrength
        {
            Poor,
            Fair,
            Excellent,
            Disconnected
        }

        /// <summary>
        /// These Description values are the same literals that ToAppColorCoding and ToColor(string)
        /// search for, so keep them in step.
        /// </summary>
        public enum StudentColorCodings
        {
            [Description("#FFFFFF")]
            White,
            [Description("#93c47d5e")]
            Green,
            [Description("#ffd9665e")]
            Amber,
            [Description("#ff00005b")]
            Red
        }

        public enum StudentCourseStatus
        {
            [Description("none")]
            None,
            [Description("interested")]
            Interested,
            [Description("enrolable")]
            Enrolable,
            [Description("enrolled")]
            Enrolled,
            [Description("reserve")]
            Reserve,
            [Description("offer")]
            OfferList,
            [Description("selected_to_enrol")]
            SelectedToEnrol,
            [Description("waiting list")]
            WaitingList,
            [Description("waiting_to_enrol")]
            WaitingToEnrol,
            [Description("declined")]
            Declined
        }

        /// <summary>
        /// None is 0, the fallback UploadDataStatusToVisibilityConverter uses for non-enum values,
        /// and the Description texts are what its parameter is compared with.
        /// </summary>
        public enum UploadDataStatus
        {
            [Description("None")]
            None,
            [Description("Uploading")]
            Uploading,
            [Description("Success")]
            Success,
            [Description("Failed")]
            Failed
        }

        public enum UploadStudentStatus
        {
            None,
            New,
            Updated
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Returns uppercase "#RRGGBB", or null for null or empty input, unknown formats or any
        /// parse failure; for example "rgb(255,0,128)" becomes "#FF0080".
        /// </summary>
        public static string ToHex(this string colorString)
        {
            if (string.IsNullOrEmpty(colorString))
            {
                return null;
            }

            try
            {
                System.Drawing.Color color;

                // Handle hex format
                if (colorString.StartsWith("#"))
                {
                    // An invalid hex string makes FromHtml throw, and the catch below turns that
                    // into null.
                    color = System.Drawing.ColorTranslator.FromHtml(colorString);
                }
                else
                {
                    // Handle rgba or rgb format
                    if (colorString.StartsWith("rgba("))
                    {
                        return RgbaToHex(colorString);
                    }
                    else if (colorString.StartsWith("rgb("))
                    {
                        return RgbToHex(colorString);
                    }
                    // Anything without a "#", "rgba(" or "rgb(" prefix, such as a colour name,
                    // returns null; the prefix checks are case-sensitive.
                    return null;
                }

                return ColorToHex(color);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private static string ColorToHex(System.Drawing.Color color)
        {
            // X2 writes each channel as two uppercase hex digits, so 10 becomes "0A"; alpha is
            // never written.
            return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        private static string RgbaToHex(string rgbaString)
        {
            // After the prefix and ")" are stripped, splitting on commas leaves the fields.
            // TryParse accepts spaces around each number, so "rgba(1, 2, 3, 0.5)" parses.
            var parts = rgbaString
                .Replace("rgba(", "")
                .Replace(")", "")
                .Split(',');

            if (parts.Length == 4 &&
                int.TryParse(parts[0], out int r) &&
                int.TryParse(parts[1], out int g) &&
                int.TryParse(parts[2], out int b) &&
                float.TryParse(parts[3], out float a))
            {
                // The alpha fraction is scaled to 0–255, so 0.5 gives 127. FromArgb throws for any
                // channel outside 0–255, and ToHex catches that and returns null.
                return ColorToHex(System.Drawing.Color.FromArgb((int)(a * 255), r, g, b));
            }

            return null;
        }

        private static string RgbToHex(string rgbString)
        {
            // Same parsing as RgbaToHex, but exactly three integer fields are required or null is
            // returned.
            var parts = rgbString
                .Replace("rgb(", "")
                .Replace(")", "")
                .Split(',');

            if (parts.Length == 3 &&
                int.TryParse(parts[0], out int r) &&
                int.TryParse(parts[1], out int g) &&
                int.TryParse(parts[2], out int b))
            {
                return ColorToHex(System.Drawing.Color.FromArgb(r, g, b));
            }

            return null;
        }

        public static System.IO.UnmanagedMemoryStream GetResourceStream(this string resName)
        {
            try
            {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                // Targets the WPF compiled resource table named after the executing assembly plus
                // ".g.resources".
                var resourceName = asm.GetName().Name + ".g.resources";
                var stream = asm.GetManifestResourceStream(resourceName);
                if (stream == null)
                {
                    return null;
                }

                // Takes the first entry whose key equals resName after ToLowerTrim on both. With
                // no match, First throws; a value that is not an UnmanagedMemoryStream fails the
                // cast. Both end in the catch, which logs and returns null.
                var result = (System.IO.UnmanagedMemoryStream)new System.Resources.ResourceReader(stream).OfType<System.Collections.DictionaryEntry>().First(x => (x.Key as string).ToLowerTrim() == resName.ToLowerTrim()).Value;
                return result;
            }
            catch (System.Exception ex)
            {
                Log.All($"Cannot find resource {resName}", ex);
                return null;
            }
        }

        /// <summary>
        /// Null yields a new empty list; otherwise a new list without null, empty or whitespace
        /// entries is returned and the input list is left as it was.
        /// </summary>
        public static List<string> CleanList(this List<string> list)
        {
            if (list == null)
            {
                return new List<string>();
            }

            return list.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        }

        public static string ToApiUrl(this string subDomainUrl)
        {
            return $"{Session.ApiUrlPrefix}{subDomainUrl}{Session.ApiUrlSuffix}";
        }

        public static string ToEnrolmentApiUrl(this string subDomainUrl)
        {
            return $"{Session.ApiUrlPrefix}{subDomainUrl}.school-enrolment.example/";
        }

        public static string ToSchoolDomain(this string schoolUrl)
        {
            // Feeds the current Session prefix, then the suffix, then "/" to the string Remove
            // extension, so the result depends on those Session values at call time.
            var subDomain = schoolUrl.Remove(Session.ApiUrlPrefix).Remove(Session.ApiUrlSuffix).Remove("/");
            return subDomain;
        }

        public static System.Windows.Controls.TextBlock CreateWaterMarkContent(this string waterMarkText)
        {
            return new System.Windows.Controls.TextBlock
            {
                Style = Common.Shared.SharedConstants.STYLE_WATERMARK_TEXT_BLOCK,
                Text = waterMarkText
            };
        }

        public static bool IsNull(this Models.Databases.DbContext dbContext)
        {
            return dbContext == null;
        }

        public static bool IsSameStatus(this Enums.EnrolmentStatus enrolmentStatus, string status)
        {
            // Compares the enum's Description text with the given string, both passed through
            // ToLowerTrimSpaces.
            return enrolmentStatus.GetDescription().ToLowerTrimSpaces() == status.ToLowerTrimSpaces();
        }

        /// <summary>
        /// Green, Amber and Red map to named shared brushes, Amber to the yellow one; White and any
        /// undefined value fall through to the white brush.
        /// </summary>
        public static System.Windows.Media.SolidColorBrush ToColor(this Enums.StudentColorCodings studentColor)
        {
            if (studentColor == Enums.StudentColorCodings.Green)
            {
                return Common.Shared.SharedConstants.COLOR_GREEN;
            }

            if (studentColor == Enums.StudentColorCodings.Amber)
            {
                return Common.Shared.SharedConstants.COLOR_YELLOW;
            }

            if (studentColor == Enums.StudentColorCodings.Red)
            {
                return Common.Shared.SharedConstants.COLOR_RED;
            }

            return Common.Shared.SharedConstants.COLOR_WHITE;
        }

        public static Enums.StudentColorCodings ToAppColorCoding(this string colorCoding)
        {
            if (colorCoding.IsNullOrEmpty())
            {
                return Enums.StudentColorCodings.White;
            }

            // Matching uses Contains after ToLowerTrim, so the hex may sit inside a longer string.
            // Checks run Green, Amber, Red and the first hit wins; no hit gives White.
            if (colorCoding.ToLowerTrim().Contains("#93c47d5e".ToLowerTrim()))
            {
                return Enums.StudentColorCodings.Green;
            }

            if (colorCoding.ToLowerTrim().Contains("#ffd9665e".ToLowerTrim()))
            {
                return Enums.StudentColorCodings.Amber;
            }

            if (colorCoding.ToLowerTrim().Contains("#ff00005b".ToLowerTrim()))
            {
                return Enums.StudentColorCodings.Red;
            }

            return Enums.StudentColorCodings.White;
        }

        public static string ToGender(this string gender)
        {
            if (gender.IsNullOrWhiteSpace())
            {
                return null;
            }

            // Only "male" or "female" after ToLowerTrim are accepted; any other text returns null.
            if (gender.ToLowerTrim() != "Male".ToLowerTrim() && gender.ToLowerTrim() != "Female".ToLowerTrim())
            {
                return null;
            }

            // The output is always "Male" or "Female", whatever the input casing.
            return gender.ToLowerTrim() == "Male".ToLowerTrim() ? "Male".Titleize() : "Female".Titleize();
        }

        /// <summary>
        /// Same matching order and rules as ToAppColorCoding, but returns the colour name as text,
        /// "White" for empty or unmatched input.
        /// </summary>
        public static string ToColor(this string colorCoding)
        {
            if (colorCoding.IsNullOrEmpty())
            {
                return $"White";
            }

            if (colorCoding.ToLowerTrim().Contains("#93c47d5e".ToLowerTrim()))
            {
                return $"Green";
            }

            if (colorCoding.ToLowerTrim().Contains("#ffd9665e".ToLowerTrim()))
            {
                return $"Amber";
            }

            if (colorCoding.ToLowerTrim().Contains("#ff00005b".ToLowerTrim()))
            {
                return $"Red";
            }

            return $"White";
        }
    }
}
