using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Api;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.Enums;
using AdmissionsPlus.Models.LiveSync;
using AdmissionsPlus.Views;
using Common;
using Common.Extensions;
using Common.ViewModels;
using System.Data.SQLite;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
    }
}
