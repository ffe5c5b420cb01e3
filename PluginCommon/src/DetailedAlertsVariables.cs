namespace PluginCommon
{
    /// <summary>
    /// Named by an alias in the core services' repository code; nothing in it is used.
    /// </summary>
    public static class DetailedAlertsVariables
    {
    }
}
