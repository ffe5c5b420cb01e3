namespace Melretro.SQLsafe.Shared.Service.Filter
{
    /// <summary>
    /// One backup media set behind a virtual database mount (MountOperationConfig.MediaSets). The
    /// snapshot uses no member of it.
    /// </summary>
    public interface IMediaSetInfo
    {
    }
}
