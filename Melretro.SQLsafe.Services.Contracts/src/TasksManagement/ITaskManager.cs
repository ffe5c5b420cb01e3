/*
 * Stores a Task<T> under a new Guid, later returns its TaskResult<T> for reference types, and
 * deletes it by Guid.
 */
using System;
using System.Threading.Tasks;

namespace Melretro.SQLsafe.Services.Contracts.TasksManagement
{
    public interface ITaskManager
    {
        Guid AddNewTask<T>(Task<T> task);
        TaskResult<T> GetResult<T>(Guid guid) where T : class;
        void DeleteTask(Guid guid);
    }
}
