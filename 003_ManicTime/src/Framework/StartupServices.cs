using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ManicTime.Client.Win.Migrator.Logging;

namespace Oblatix.ManicTime.Shared.StartupServices
{
    public enum StartupServiceStartResult
    {
        Success,
        StartOfWholeStartupWorkflowShouldBeCancelled
    }

    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    public interface IStartupServiceRegistry
    {
        IStartupServiceRegistry Add<T>() where T : IStartupService;

        IReadOnlyList<Type> ServiceTypes { get; }
    }

    /// <summary>
    /// Keeps the startup service types in the order they are added.
    /// </summary>
    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<Type> serviceTypes = new List<Type>();

        public IReadOnlyList<Type> ServiceTypes => serviceTypes;

        public IStartupServiceRegistry Add<T>() where T : IStartupService
        {
            serviceTypes.Add(typeof(T));
            return this;
        }
    }

    /// <summary>
    /// Starts the registered services one by one in registration order. Each is resolved just
    /// before it starts, so it can use what an earlier service registered in the container.
    /// </summary>
    public class StartupServiceController
    {
        private readonly IStartupServiceRegistry registry;
        private readonly IContainer container;
        private readonly List<IStartupService> started = new List<IStartupService>();

        public StartupServiceController(IStartupServiceRegistry registry, IContainer container)
        {
            this.registry = registry;
            this.container = container;
        }

        /// <summary>
        /// Stops at the first service that does not return Success and returns its result.
        /// </summary>
        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            foreach (var serviceType in registry.ServiceTypes)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var service = (IStartupService)container.Resolve(serviceType);
                started.Add(service);

                var result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
                if (result != StartupServiceStartResult.Success)
                {
                    return result;
                }
            }

            return StartupServiceStartResult.Success;
        }

        /// <summary>
        /// Stops the started services in reverse order, each within the time-out. A failure or a
        /// time-out is logged and the next service is stopped all the same.
        /// </summary>
        public async Task StopAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            foreach (var service in Enumerable.Reverse(started))
            {
                try
                {
                    var stop = service.StopAsync(cancellationToken);
                    if (await Task.WhenAny(stop, Task.Delay(timeout)).ConfigureAwait(false) != stop)
                    {
                        LogService.LogError($"{service.GetType().Name} did not stop within {timeout}.");
                        continue;
                    }

                    await stop.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    LogService.LogError(ex);
                }
            }

            started.Clear();
        }
    }
}
