/*
 * Pairs a task's final status with its result value and any error message.
 */
using System.Threading.Tasks;

namespace Melretro.SQLsafe.Services.Contracts.TasksManagement
{
    public class TaskResult<T>
    {
        public TaskStatus Status { get; set; }

        public T Result { get; set; }

        public string ErrorMessage { get; set; }
    }
}
