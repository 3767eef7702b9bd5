/*
 * Entry point. It hooks assembly resolution, turns Ctrl+C into cancellation of a shared token and
 * blocks on ExecuteCommands for the exit code. The resolver handles only requested names
 * containing "Resources" and loads a Sqlite assembly from a ResourceLoader folder. Other names get
 * null, and failures are logged and also return null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using ManicTime.Client.Win.Migrator.Logging;

internal partial class MigratorProgram
{
    static int Main(string[] args)
    {
        AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

        var cancellationTokenSource = new CancellationTokenSource();

        Console.CancelKeyPress += (s, a) =>
        {
            // Setting Cancel stops the process from being terminated, so running work can see the
            // cancelled token and finish.
            a.Cancel = true;
            cancellationTokenSource.Cancel();
        };

        // Result blocks the main thread until the task ends. An exception from the task surfaces
        // wrapped in an AggregateException.
        var result = ExecuteCommands(args, cancellationTokenSource.Token).Result;

        return result;
    }

    static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
        try
        {
            if (args.Name.Contains("Resources"))
            {
                return FindAssemblyByPath();
            }

            return null;
        }
        catch (Exception e)
        {
            var assembly = args.RequestingAssembly;

            var path = assembly == null
                ? null
                : assembly.Location;
            LogService.LogError(string.Format("AssemblyResolve {0} {1} {2}", args.Name, path, e));

            return null;
        }
    }

    private static Assembly FindAssemblyByPath()
    {
        // The folder is found next to the executable's folder, whatever the current working
        // directory.
        var directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "ManicTime.Client.Win.ResourceLoader");
        var fileName = "Sqlite.dll";
        // The file looked for is win-Sqlite.dll in that folder.
        var dll = new FileInfo(Path.Combine(directory, "win-" + fileName));

        if (!dll.Exists)
        {
            // The message is the full path. The resolver's catch logs it along with the requested
            // name and returns null.
            throw new InvalidOperationException(dll.FullName);
        }

        if (IsBlocked(dll.FullName))
        {
            Unblock(dll.FullName);
        }

        return Assembly.LoadFrom(dll.FullName);
    }
}
