/*
 * Enumerates five kinds of policy task request, numbered zero to four in declared order.
 */
namespace Melretro.SQLsafe.Services.RestService.Web
{
    public enum PolicyTaskRequest
    {
        UserPrompt, AgentUpgrade, FileAccess, SqlAuth, WindowsIdentity
    }
}
