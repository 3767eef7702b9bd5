/*
 * Collects assemblies and ready-made objects, then builds an Autofac container from them once and
 * wraps it in a service locator. Each instance is registered as every service type given for it.
 * Repeated calls for the same instance add types to one registration. The container itself and a
 * singleton SqliteDatabaseProvider are registered alongside, and each added assembly contributes
 * its Autofac modules. A second Configure call throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Ioc;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public class ApplicationConfigurator
    {
        private readonly List<Assembly> assemblies = new List<Assembly>();

        /// <summary>
        /// The instance object is the key, so calls for the same instance merge their service types
        /// into one list. Key equality follows the instance's own Equals and GetHashCode.
        /// </summary>
        private readonly Dictionary<object, List<Type>> instances = new Dictionary<object, List<Type>>();

        private bool built;

        public ApplicationConfigurator WithAssembly(Assembly assembly)
        {
            // Adding the same assembly twice throws rather than loading its modules twice.
            if (assemblies.Contains(assembly))
            {
                throw new InvalidOperationException("Assembly " + assembly + " already registered");
            }

            assemblies.Add(assembly);

            return this;
        }

        public ApplicationConfigurator WithInstance(object instance)
        {
            // Registers under the runtime type, not the declared type of the argument. A null
            // instance throws NullReferenceException here, before the overload's null check is
            // reached.
            return WithInstance(instance, instance.GetType());
        }

        public ApplicationConfigurator WithInstance<TService>(object instance)
        {
            return WithInstance(instance, typeof(TService));
        }

        public ApplicationConfigurator WithInstance(object instance, params Type[] serviceTypes)
        {
            if (instance == null)
            {
                throw new ArgumentException("instance cannot be null");
            }

            var success = instances.TryGetValue(instance, out var types);

            if (!success)
            {
                types = new List<Type>();
                instances.Add(instance, types);
            }

            types.AddRange(serviceTypes);

            return this;
        }

        public IServiceLocator Configure()
        {
            if (built)
            {
                throw new InvalidOperationException("Already configured");
            }

            // The variable is declared before the builder so the lambda below captures it. It
            // stays null until Build assigns it, so IContainer resolves to the built container
            // only after Configure has set it. ExternallyOwned stops the container from disposing
            // itself.
            IContainer container = null;

            var builder = new ContainerBuilder();

            EnumerableHelper.Each(instances, kv =>
                builder.RegisterInstance(kv.Key)
                    .As(kv.Value.ToArray()));

            builder.Register(c => container)
                .As<IContainer>()
                .SingleInstance()
                .ExternallyOwned();

            builder.RegisterType<SqliteDatabaseProvider>()
                .AsSelf()
                .As<ISqliteDatabaseProvider>()
                .SingleInstance();

            // Modules are registered after the explicit registrations. In Autofac a later
            // registration of the same service becomes the default.
            LoadAssemblies(builder);

            container = builder.Build();

            // The flag is set only after Build returns, so a build that throws leaves Configure
            // callable again.
            built = true;

            return new ContainerServiceLocator(container);
        }

        private void LoadAssemblies(ContainerBuilder builder)
        {
            foreach (var assembly in assemblies)
            {
                builder.RegisterAssemblyModules(assembly);
            }
        }
    }
}
