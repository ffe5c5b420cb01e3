namespace Melretro.SQLsafe.Application.ManagementConsole.LogShippingWizardModel
{
    /// <summary>
    /// How a log shipping secondary database is initialized. Sent as its number; the code names no member, and the numbers are the management service's.
    /// </summary>
    public enum InitializationType
    {
    }
}
