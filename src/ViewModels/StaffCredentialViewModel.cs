/*
 * Signs a staff member in by posting the trimmed username and password to the school API's "login"
 * endpoint and, on success, keeps the returned token in UserToken. A call fails, returning false
 * with ErrorMessage set and an error logged, when the request status is not SUCCESS, when no body
 * comes back, or when the body's Status reads FAIL.
 */
using System.Threading.Tasks;
using Common;
using Common.Extensions;
using Common.ViewModels;

namespace AdmissionsPlus.ViewModels
{
    public class StaffCredentialViewModel : BaseViewModel
    {
        public string UserToken;

        public async Task<bool> SignIn(string username, string password)
        {
            ErrorMessage = string.Empty;
            
            // The proxy is configured before the request so the login post uses the current proxy
            // settings.
            ApiExtensions.ConfigureProxy(App.AppSettings.GetProxy(), true);

            var credentials = new { username = username.Trim(), password = password.Trim() };
            // The post runs inside Task.Run on a thread-pool thread, so the calling context only
            // awaits it.
            var (authentication, status, _, exception) = await Task.Run(() =>
                Helpers.Session.SchoolApiUrl.Post<Models.App.Authentication>("login", credentials));

            if (status != Common.Shared.SharedEnums.ApiStatus.SUCCESS || authentication == null)
            {
                ErrorMessage = $"Cannot sign in with status: {status}";
                Log.Event($"{ErrorMessage} & response: {authentication}", Common.Shared.SharedEnums.LogLevel.ERROR);
                return false;
            }

            // Both sides are lowercased and trimmed, so a server status such as "Fail" or " FAIL "
            // also counts as a failure.
            if (authentication.Status.ToLowerTrim() ==
                Common.Shared.SharedEnums.AuthenticationStatus.FAIL.ToString().ToLowerTrim())
            {
                ErrorMessage = authentication.Message ?? "Cannot sign in. Please try again!";
                Log.Event($"Authentication failed with message: {ErrorMessage}",
                    Common.Shared.SharedEnums.LogLevel.ERROR);
                return false;
            }

            // UserToken changes only on success; a failed attempt leaves any earlier token in
            // place.
            UserToken = authentication.UserToken;
            return true;
        }
    }
}
