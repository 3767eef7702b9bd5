// Stand-in for the host program's plug-in API: plug-in attribute, service registry, service
// locator, object builder and plug-in context. The host itself is not available; this keeps what
// the plug-ins register so that an example or a test can take it back out.
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
        void RegisterInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        public string DataDirectoryPath { get; set; }
        public string CommonDataDirectoryPath { get; set; }
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }
}

namespace HostStandIn
{
    /// <summary>
    /// The host's container in its plainest form: instances registered by type, types registered
    /// to be built on first use, and anything else built through its greediest constructor.
    /// </summary>
    public class ServiceContainer : IServiceRegistry, IServiceLocator, IObjectBuilder
    {
        private readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public ServiceContainer()
        {
            RegisterInstance<IServiceRegistry>(this);
            RegisterInstance<IServiceLocator>(this);
            RegisterInstance<IObjectBuilder>(this);
        }

        public void RegisterInstance<T>(T instance) => instances[typeof(T)] = instance;

        public void RegisterInstance<T>() => factories[typeof(T)] = () => Build(typeof(T));

        public bool IsRegistered<T>() => instances.ContainsKey(typeof(T)) || factories.ContainsKey(typeof(T));

        public T GetInstance<T>() => (T)GetInstance(typeof(T));

        public T Build<T>() => (T)Build(typeof(T));

        private object GetInstance(Type type)
        {
            if (instances.TryGetValue(type, out var instance))
                return instance;
            if (factories.TryGetValue(type, out var factory))
                return instances[type] = factory();
            return Build(type);
        }

        private object Build(Type type)
        {
            if (type.IsInterface || type.IsAbstract)
                throw new InvalidOperationException("Nothing is registered for " + type.FullName);
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray());
        }
    }
}
