/*
 * Runs the one supported command: for "migrate" it registers the migrate startup services, starts
 * the startup service controller and turns its result into a process exit code. Any other command
 * is logged as an error and returns 1 without starting anything. Once a start has been attempted,
 * a stop with a 30-second timeout follows whether the start succeeded, failed or threw.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Logging;

namespace ManicTime.Client.Win.Migrator
{
    public class ApplicationController
    {
        private readonly StartupServiceController startupServiceController;
        private readonly CommandLineParserResult commandLineParserResult;
        private readonly IStartupServiceRegistry startupServiceRegistry;

        public ApplicationController(StartupServiceController startupServiceController, CommandLineParserResult commandLineParserResult, IStartupServiceRegistry startupServiceRegistry)
        {
            this.startupServiceController = startupServiceController;
            this.commandLineParserResult = commandLineParserResult;
            this.startupServiceRegistry = startupServiceRegistry;
        }

        public async Task<int> RunAsync(CancellationToken cancellationToken)
        {
            if (commandLineParserResult.Command == "migrate")
            {
                // Registration happens on the injected registry before StartAsync is called, so it
                // is in place when the controller starts.
                startupServiceRegistry.AddMigrateCommandStartupServices();
            }
            else
            {
                LogService.LogError(
                    "Specify action to perform, use 'mmm help' to get list of actions and options" + commandLineParserResult.Command);
                return 1;
            }

            try
            {
                var result = await startupServiceController.StartAsync(cancellationToken)
                    .ConfigureAwait(false);

                // Only Success maps to 0. Every other result maps to 1, the same code an unknown
                // command gets.
                return result == StartupServiceStartResult.Success ? 0 : 1;
            }
            finally
            {
                // The inner try keeps a failing stop from replacing the start's return value or an
                // exception thrown by StartAsync. Stop errors are only logged.
                try
                {
                    await startupServiceController.StopAsync(TimeSpan.FromSeconds(30), cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    LogService.LogError(ex);
                }
            }
        }
    }
}
