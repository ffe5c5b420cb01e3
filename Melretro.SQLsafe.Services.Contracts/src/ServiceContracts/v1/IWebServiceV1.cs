using System.ServiceModel;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    /// <summary>
    /// The whole v1 REST surface in one contract: every v1 service contract except IGeneral and
    /// IProduct, which IWebServiceV2 names on its own.
    /// </summary>
    [ServiceContract]
    public interface IWebServiceV1 : IActionService, IAlertService, IBackupActions, IBackupAgentService,
        IBackupJobService, IDatabasesService, IEnvironmentService, IFileSystemService, IFilterService,
        IInstanceService, ILicensingService, IPolicyService, IRestoreActions, ISettingsService,
        ISqlServerAgentService, IUsersTimeoutService, IVirtualDatabaseService
    {
    }
}
