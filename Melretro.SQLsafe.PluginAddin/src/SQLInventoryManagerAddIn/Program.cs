/*
 * Entry point that builds the add-in as the only service and starts it through its console runner.
 */
using System.ServiceProcess;
using Melretro.SQLsafe.PluginAddin;
namespace SQLInventoryManagerAddIn
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            // The cast below needs index 0 to hold a SqlSafeAddIn.
            ServicesToRun = new ServiceBase[]
            {
                new SqlSafeAddIn()
            };
            ((SqlSafeAddIn)ServicesToRun[0]).RunFromConsole();
        }
    }
}
