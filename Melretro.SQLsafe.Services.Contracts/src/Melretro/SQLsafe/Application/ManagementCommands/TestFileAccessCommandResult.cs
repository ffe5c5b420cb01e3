namespace Melretro.SQLsafe.Application.ManagementCommands
{
    /// <summary>
    /// Outcome of a file access test (FileAccessValidationResult). Sent as its number; the code names no member, and the numbers are the management service's.
    /// </summary>
    public enum TestFileAccessCommandResult
    {
    }
}
