using Common.ViewModels;

namespace AdmissionsPlus.ViewModels
{
    /// <summary>
    /// The data context of the Settings page. Its General and Others sections hold no settings yet, so it carries
    /// only the error state every view model has.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
    }
}
