/*
 * Provides the base every program test derives from, and tests the migrator's start and the order
 * of its startup services. ProgramTestBase gives each test a fresh temporary folder as the current
 * directory and redirects the console into Output. Dispose restores both, then deletes the folder
 * and any copies beside the executable. Run invokes the real entry point with the given arguments.
 * StartupServiceControllerTests uses three fake services that record into a shared log to check
 * how the controller starts, cancels and stops them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ManicTime.Client.Win.Migrator;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Shared.StartupServices;
using Xunit;

// The program works in the current folder and keeps process-wide state (MigrationResult, the
// console), so the 003 tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the program through its entry point in an empty current folder and captures what it prints.
/// </summary>
public abstract class ProgramTestBase : IDisposable
{
    /// <summary>
    /// A new GUID per instance gives each test its own folder.
    /// </summary>
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "part003-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Output = new StringWriter();
    private readonly string previousFolder = Environment.CurrentDirectory;
    private readonly TextWriter previousOut = Console.Out;

    protected ProgramTestBase()
    {
        Directory.CreateDirectory(Folder);
        Environment.CurrentDirectory = Folder;
        Console.SetOut(Output);
        // Reset because MigrationResult is static, and an earlier test may have left it true.
        MigrationResult.Completed = false;
    }

    public void Dispose()
    {
        // Undoes the constructor; the folder stops being the current directory before it is
        // deleted recursively.
        Console.SetOut(previousOut);
        Environment.CurrentDirectory = previousFolder;
        Directory.Delete(Folder, true);
        // Copies land beside the executable, outside the temporary folder, so they are removed
        // here.
        foreach (var file in Directory.GetFiles(ExeFolder, "*<TargetFileSuffix>"))
            File.Delete(file);
    }

    protected static string ExeFolder => AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>The source file name the configuration step takes when no setting names one.</summary>
    protected static string SourceFileName => typeof(MigrateConfigurationStartupService)
        .GetFields(BindingFlags.NonPublic | BindingFlags.Static)
        .Select(f => f.GetRawConstantValue() as string)
        .First(v => v != null && v.EndsWith(".sdf"));

    protected string SourcePath => Path.Combine(Folder, SourceFileName);

    /// <summary>
    /// Calls the program's entry point by reflection; its int return is the exit code.
    /// </summary>
    protected static int Run(params string[] args) =>
        (int)typeof(ApplicationController).Assembly.EntryPoint.Invoke(null, new object[] { args });

    protected static void CreateSampleSource(string path)
    {
        // Initializes the SQLite native provider before the first connection opens.
        SQLitePCL.Batteries.Init();
        using (var connection = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
        using (var command = connection.CreateCommand())
        {
            connection.Open();
            // The whole script runs as one command, creating and filling the sample tables.
            command.CommandText = File.ReadAllText(Path.Combine(ExeFolder, "data", "sample-source.sql"));
            command.ExecuteNonQuery();
        }
    }
}

public class StartTests : ProgramTestBase
{
    [Fact]
    public void UnknownCommand_PrintsUsage_AndStartsNoService()
    {
        // An unknown command prints usage and exits with 1, and the configuration step never
        // checks for a source file.
        Assert.Equal(1, Run("import"));
        Assert.Contains("Specify action to perform", Output.ToString());
        Assert.DoesNotContain("doesn't exist", Output.ToString());
    }

    [Fact]
    public void Migrate_WithoutSourceDatabase_SaysItDoesNotExist_AndCancels()
    {
        Assert.Equal(1, Run("migrate"));
        // The message quotes the full source path in the working folder.
        Assert.Contains($"File '{SourcePath}' doesn't exist.", Output.ToString());
        // Nothing is copied when the source is absent.
        Assert.Empty(Directory.GetFiles(ExeFolder, "*<TargetFileSuffix>"));
    }

    [Fact]
    public void Migrate_WithMissingPasswordFile_LogsTheError_AndExitsWith1()
    {
        // The missing password file surfaces as a logged FileNotFoundException with exit code 1.
        Assert.Equal(1, Run("migrate", "--databasePasswordFile", "absent.txt"));
        Assert.Contains("FileNotFoundException", Output.ToString());
    }

    [Fact]
    public void ResourcesAssembly_IsLookedForBesideTheExecutablesFolder_WhateverTheCurrentFolder()
    {
        // The resolver is private and static, so it is invoked directly with a null sender.
        var resolve = typeof(ApplicationController).Assembly.GetType("MigratorProgram").GetMethod("CurrentDomain_AssemblyResolve", BindingFlags.NonPublic | BindingFlags.Static);

        // It returns null when the file is absent.
        Assert.Null(resolve.Invoke(null, new object[] { null, new ResolveEventArgs("Migrator.Resources") }));
        // The file is not there, so the resolver logs the path it looked at.
        Assert.Contains(Path.GetFullPath(Path.Combine(ExeFolder, "..")), Output.ToString());
    }

    [Fact]
    public void Migrate_OnAFileThatIsNoDatabase_FailsValidation_BeforeCopying()
    {
        // Text long enough to fill a page header, so opening the file fails as not being a
        // database.
        File.WriteAllText(SourcePath, "not a database, just text long enough to fill a page header");

        Assert.Equal(1, Run("migrate"));
        // The logged SqliteException comes from validation, and the empty copy list shows
        // validation ran before the copy.
        Assert.Contains("SqliteException", Output.ToString());
        Assert.Empty(Directory.GetFiles(ExeFolder, "*<TargetFileSuffix>"));
    }
}

public class StartupServiceControllerTests
{
    /// <summary>
    /// Static so that the fake services, which the container creates, can write to it; this class
    /// has a single test.
    /// </summary>
    private static readonly List<string> Log = new List<string>();

    /// <summary>
    /// Starts fine, but its stop never completes, so the controller must time it out.
    /// </summary>
    private class Hangs : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken ct) => Task.FromResult(StartupServiceStartResult.Success);
        public Task StopAsync(CancellationToken ct) { Log.Add("Hangs.Stop"); return new TaskCompletionSource<bool>().Task; }
    }

    /// <summary>
    /// Asks for the whole startup to cancel and throws from stop, so the controller must log the
    /// failure and go on.
    /// </summary>
    private class Cancels : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken ct) => Task.FromResult(StartupServiceStartResult.StartOfWholeStartupWorkflowShouldBeCancelled);
        public Task StopAsync(CancellationToken ct) { Log.Add("Cancels.Stop"); throw new InvalidOperationException("stop failed"); }
    }

    /// <summary>
    /// Registered after Cancels, so it must never start, and its stop must never be called.
    /// </summary>
    private class NeverStarted : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken ct) { Log.Add("NeverStarted.Start"); return Task.FromResult(StartupServiceStartResult.Success); }
        public Task StopAsync(CancellationToken ct) { Log.Add("NeverStarted.Stop"); return Task.FromResult(true); }
    }

    [Fact]
    public async Task StopsAtTheFirstNonSuccess_ThenStopsTheStartedOnesInReverse_LoggingFailuresAndTimeOuts()
    {
        var builder = new ContainerBuilder();
        builder.RegisterType<Hangs>();
        builder.RegisterType<Cancels>();
        builder.RegisterType<NeverStarted>();
        var registry = new StartupServiceRegistry();
        registry.Add<Hangs>().Add<Cancels>().Add<NeverStarted>();
        // Services start in the order they were added.
        var controller = new StartupServiceController(registry, builder.Build());
        var output = new StringWriter();
        var previousOut = Console.Out;
        Console.SetOut(output);
        try
        {
            // Start stops at Cancels and returns its result.
            Assert.Equal(StartupServiceStartResult.StartOfWholeStartupWorkflowShouldBeCancelled, await controller.StartAsync(CancellationToken.None));
            // 50 ms is the stop limit given, which Hangs never meets.
            await controller.StopAsync(TimeSpan.FromMilliseconds(50), CancellationToken.None);
        }
        finally
        {
            Console.SetOut(previousOut);
        }

        // Stop runs over the started services only, in reverse order: Cancels, then Hangs; Cancels
        // counts as started even though it asked to cancel.
        Assert.Equal(new[] { "Cancels.Stop", "Hangs.Stop" }, Log);
        Assert.Contains("stop failed", output.ToString());
        Assert.Contains("Hangs did not stop", output.ToString());
    }
}
