using System.Diagnostics;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Shared.Logging
{
    /// <summary>
    /// Wraps a running step in a named scope that traces its start and its end.
    /// </summary>
    public static class CommandLoggingScope
    {
        public static async Task<T> Perform<T>(string name, Task<T> task)
        {
            Debug.WriteLine("Begin " + name);
            var result = await task.ConfigureAwait(false);
            Debug.WriteLine("End " + name);
            return result;
        }

        /// <summary>
        /// A step without a result of its own counts as a successful start once it has run.
        /// </summary>
        public static async Task<StartupServiceStartResult> Perform(string name, Task task)
        {
            Debug.WriteLine("Begin " + name);
            await task.ConfigureAwait(false);
            Debug.WriteLine("End " + name);
            return StartupServiceStartResult.Success;
        }
    }
}
