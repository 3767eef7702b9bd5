using System;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Threading
{
    /// <summary>
    /// Runs a step of the migration on a worker task.
    /// </summary>
    public static class TaskUtils
    {
        public static Task<T> Run<T>(Func<Task<T>> function, CancellationToken cancellationToken)
        {
            return Task.Run(function, cancellationToken);
        }
    }
}
