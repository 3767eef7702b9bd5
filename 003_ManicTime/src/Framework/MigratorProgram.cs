/*
 * Runs the migrator. Arguments become a command and a settings set, the service container is built
 * with them, and the resolved ApplicationController returns the exit code. Any exception is logged
 * and gives exit code 1. Separately, on Windows it checks for and removes the Zone.Identifier
 * alternate data stream of a file through kernel32.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using ManicTime.Client.Win.Migrator.Commands;
using ManicTime.Client.Win.Migrator.Infrastructure;
using ManicTime.Client.Win.Migrator.Logging;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

internal partial class MigratorProgram
{
    /// <summary>
    /// Appended to a file path, this names that file's alternate data stream.
    /// </summary>
    private const string ZoneIdentifierStream = ":Zone.Identifier";

    /// <summary>
    /// The first argument is the command; the rest are "--key value" pairs. The only option is
    /// --databasePasswordFile, whose file text becomes the source database password.
    /// </summary>
    static async Task<int> ExecuteCommands(string[] args, CancellationToken cancellationToken)
    {
        try
        {
            // When there are no arguments, the command is an empty string.
            var commandLineParserResult = new CommandLineParserResult(args.Length > 0 ? args[0] : "");
            var settings = new DynamicSettings();
            // Pairs start at index 1, and a trailing argument without a value is ignored. For
            // example, with args [migrate, --databasePasswordFile, p.txt, extra], only index 1 is
            // read, and at i = 3 the check 4 < 4 fails, so "extra" is dropped.
            for (var i = 1; i + 1 < args.Length; i += 2)
            {
                CommandArgumentHelper.TryParse(args[i], args[i + 1], "--databasePasswordFile", path =>
                {
                    // The file is read whole, so a trailing newline in it stays part of the
                    // password.
                    settings = settings.With("<DatabasePasswordSetting>", File.ReadAllText(path));
                    return true;
                });
            }

            // One object serves as both the source and the updater of GlobalAppSettings.
            var settingsSource = new MigratorSettingsSourceSource(settings);
            var serviceLocator = new ApplicationConfigurator()
                .WithAssembly(typeof(MigratorModule).Assembly)
                .WithInstance(commandLineParserResult)
                .WithInstance(new GlobalAppSettings(settingsSource, settingsSource))
                .WithInstance<IStartupServiceRegistry>(new StartupServiceRegistry())
                .Configure();

            return await serviceLocator.Resolve<ApplicationController>().RunAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            LogService.LogError(ex);
            // Every failure, including one during parsing or while building the container, ends
            // with exit code 1.
            return 1;
        }
    }

    /// <summary>
    /// A file downloaded on Windows carries a Zone.Identifier stream; other systems have none.
    /// </summary>
    static bool IsBlocked(string path)
    {
        // GetFileAttributes returns -1 when the stream does not exist, so any other value means
        // the file is marked.
        return Environment.OSVersion.Platform == PlatformID.Win32NT && GetFileAttributes(path + ZoneIdentifierStream) != -1;
    }

    static void Unblock(string path)
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            // The result of DeleteFile is not checked, so a file without the stream is not treated
            // as an error.
            DeleteFile(path + ZoneIdentifierStream);
        }
    }

    [DllImport("kernel32", CharSet = CharSet.Unicode)]
    private static extern int GetFileAttributes(string fileName);

    [DllImport("kernel32", CharSet = CharSet.Unicode)]
    private static extern bool DeleteFile(string fileName);
}
