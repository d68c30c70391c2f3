// Stand-in for Prism's container (Prism.Ioc, Prism.DryIoc, Prism.Container.Extensions), which is not served.
// Written from the program's callers: registrations by type, RegisterServices bridging an IServiceCollection,
// constructor injection, unregistered concrete classes resolved as new instances, and "scoped" kept as one
// shared instance, since nothing opens a scope.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Prism.Ioc
{
    /// <summary>
    /// Keeps registrations as service descriptors and builds classes through the public constructor
    /// with the most resolvable parameters. Unlike a real container, CreateScope returns the
    /// container itself, so a scoped service is one instance shared everywhere and disposing a
    /// scope disposes nothing. A real scope gets its own scoped instances and disposes them when it
    /// ends.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterScoped(Type from, Type to);
        IContainerRegistry RegisterServices(Action<IServiceCollection> registerServices);
    }

    public class ContainerResolutionException : Exception
    {
        public ContainerResolutionException(Type type, Exception inner = null)
            : base($"{type} could not be resolved.", inner) { }
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
            => registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterScoped<T>(this IContainerRegistry registry)
            => registry.RegisterScoped(typeof(T), typeof(T));

        public static IContainerRegistry RegisterScoped<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterScoped(typeof(TFrom), typeof(TTo));
    }

    /// <summary>
    /// The container: keeps its registrations as service descriptors, so that what an
    /// <see cref="IServiceCollection"/> registers (factories, instances, open generics) resolves beside them.
    /// </summary>
    public class Container : IContainerProvider, IContainerRegistry, IServiceProvider, IServiceScopeFactory, IServiceScope, IServiceProviderIsService
    {
        private readonly List<ServiceDescriptor> _descriptors = new();
        private readonly Dictionary<(ServiceDescriptor, Type), object> _instances = new();
        private readonly object _lock = new();

        public IContainerRegistry Register(Type from, Type to) => Add(new ServiceDescriptor(from, to, ServiceLifetime.Transient));

        public IContainerRegistry RegisterSingleton(Type from, Type to) => Add(new ServiceDescriptor(from, to, ServiceLifetime.Singleton));

        public IContainerRegistry RegisterScoped(Type from, Type to) => Add(new ServiceDescriptor(from, to, ServiceLifetime.Scoped));

        public IContainerRegistry RegisterInstance(Type type, object instance) => Add(new ServiceDescriptor(type, instance));

        public IContainerRegistry RegisterServices(Action<IServiceCollection> registerServices)
        {
            var services = new ServiceCollection();
            registerServices(services);
            lock (_lock) _descriptors.AddRange(services.Where(d => !d.IsKeyedService));
            return this;
        }

        private IContainerRegistry Add(ServiceDescriptor descriptor)
        {
            lock (_lock) _descriptors.Add(descriptor);
            return this;
        }

        public object Resolve(Type type)
        {
            try
            {
                return Create(type, true) ?? throw new ContainerResolutionException(type);
            }
            catch (ContainerResolutionException) { throw; }
            catch (Exception ex)
            {
                throw new ContainerResolutionException(type, ex is TargetInvocationException { InnerException: not null } ? ex.InnerException : ex);
            }
        }

        public object GetService(Type serviceType) => Create(serviceType, false);

        public bool IsService(Type serviceType) => IsSelf(serviceType) || Find(serviceType) != null
            || serviceType.IsGenericType && serviceType.GetGenericTypeDefinition() == typeof(IEnumerable<>);

        public IServiceScope CreateScope() => this;

        public IServiceProvider ServiceProvider => this;

        public void Dispose() { }

        private static bool IsSelf(Type type) => type == typeof(IServiceProvider) || type == typeof(IContainerProvider)
            || type == typeof(IContainerRegistry) || type == typeof(IServiceScopeFactory)
            || type == typeof(IServiceProviderIsService);

        private ServiceDescriptor Find(Type type)
        {
            lock (_lock)
            {
                var found = _descriptors.LastOrDefault(d => d.ServiceType == type);
                if (found == null && type.IsGenericType)
                {
                    var open = type.GetGenericTypeDefinition();
                    found = _descriptors.LastOrDefault(d => d.ServiceType == open);
                }
                return found;
            }
        }

        private object Create(Type type, bool unregistered)
        {
            if (IsSelf(type))
                return this;
            lock (_lock)
            {
                var descriptor = Find(type);
                if (descriptor != null)
                    return Instance(descriptor, type);
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    var item = type.GenericTypeArguments[0];
                    var matches = _descriptors.Where(d => d.ServiceType == item
                        || item.IsGenericType && d.ServiceType == item.GetGenericTypeDefinition()).ToList();
                    var array = Array.CreateInstance(item, matches.Count);
                    for (int i = 0; i < matches.Count; i++)
                        array.SetValue(Instance(matches[i], item), i);
                    return array;
                }
                if (unregistered && type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray && !type.IsGenericTypeDefinition
                    && type.GetConstructors().Length > 0)
                    return Construct(type);
                return null;
            }
        }

        private object Instance(ServiceDescriptor descriptor, Type type)
        {
            if (descriptor.ImplementationInstance != null)
                return descriptor.ImplementationInstance;
            var key = (descriptor, descriptor.ServiceType.IsGenericTypeDefinition ? type : descriptor.ServiceType);
            if (descriptor.Lifetime != ServiceLifetime.Transient && _instances.TryGetValue(key, out var existing))
                return existing;
            object created;
            if (descriptor.ImplementationFactory != null)
                created = descriptor.ImplementationFactory(this);
            else
            {
                var implementation = descriptor.ImplementationType;
                if (implementation.IsGenericTypeDefinition)
                    implementation = implementation.MakeGenericType(type.GenericTypeArguments);
                created = Construct(implementation);
            }
            if (descriptor.Lifetime != ServiceLifetime.Transient)
                _instances[key] = created;
            return created;
        }

        /// <summary>Builds a class through its public constructor with the most parameters that can be resolved.</summary>
        private object Construct(Type type)
        {
            var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                bool ok = true;
                for (int i = 0; i < parameters.Length && ok; i++)
                {
                    var parameterType = parameters[i].ParameterType;
                    arguments[i] = Create(parameterType, true);
                    if (arguments[i] == null)
                    {
                        if (parameters[i].HasDefaultValue) arguments[i] = parameters[i].DefaultValue;
                        else ok = false;
                    }
                }
                if (ok)
                    return constructor.Invoke(arguments);
            }
            throw new ContainerResolutionException(type);
        }
    }
}
