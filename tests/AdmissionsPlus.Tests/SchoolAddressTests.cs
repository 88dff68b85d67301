using AdmissionsPlus.Helpers;
using Xunit;

namespace AdmissionsPlus.Tests
{
    /// <summary>
    /// The school's address kept between sign-ins. Start (App) and sign-out (MainWindow) are WPF, which can't load on
    /// Linux; both set the address suffix through Session before the saved school URL is read back, so the URL is
    /// followed from there.
    /// </summary>
    public sealed class SchoolAddressTests
    {
        [Fact]
        public void A_school_url_saved_after_start_reads_back_to_its_school_after_sign_out()
        {
            var (prefix, suffix) = (Session.ApiUrlPrefix, Session.ApiUrlSuffix);
            try
            {
                Session.ApiUrlPrefix = "https://";
                Session.SetApiUrlSuffix(null);
                // What the connection settings dialog saves as the credential URL at sign-in.
                var saved = "myschool".ToApiUrl();
                Session.SetApiUrlSuffix(false);

                Assert.Equal(("https://myschool.enrolment.example/", "myschool"), (saved, saved.ToSchoolDomain()));
            }
            finally
            {
                (Session.ApiUrlPrefix, Session.ApiUrlSuffix) = (prefix, suffix);
            }
        }
    }
}
