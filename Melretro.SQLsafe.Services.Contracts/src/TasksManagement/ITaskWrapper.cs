/*
 * Exposes a single wrapped task's result as TaskResult<T>, where T must be a reference type.
 */
namespace Melretro.SQLsafe.Services.Contracts.TasksManagement
{
    public interface ITaskWrapper
    {
        TaskResult<T> GetResult<T>() where T : class;
    }
}
