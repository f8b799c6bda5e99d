/*
 * A small dependency container. Each service type maps to a RegisteredType that holds a factory
 * and a lifetime, and every resolution goes through a Scope. The container's own root scope
 * answers GetService, so per-scope instances resolved there live until the container is disposed,
 * while CreateScope gives separate scopes with their own per-scope instances. Singletons are
 * stored on the RegisteredType and are therefore shared by all scopes. Registering by
 * implementation type builds that type with its widest public constructor and resolves each
 * parameter through the root scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC
{
    /// <summary>
    /// Registrations by type. A later registration of the same type replaces the earlier one.
    /// Unregistered types resolve to null. Dispose disposes the singletons and scoped instances it
    /// made and forgets every registration, so the container can be filled again.
    /// </summary>
    public sealed class Container : IContainer
    {
        private readonly object sync = new object();
        /// <summary>
        /// Guarded by sync. Each type maps only to its latest registration.
        /// </summary>
        private readonly Dictionary<Type, RegisteredType> registrations = new Dictionary<Type, RegisteredType>();
        private readonly Scope rootScope;

        public Container()
        {
            rootScope = new Scope(this);
        }

        public IRegisteredType Register(Type @interface, Func<object> factory)
        {
            // A new registration starts as Transient, the enum's zero value, until AsSingleton or
            // PerScope is called on the returned handle.
            var registeredType = new RegisteredType(factory);
            lock (sync)
            {
                registrations[@interface] = registeredType;
            }

            return registeredType;
        }

        public IRegisteredType Register(Type @interface, Type implementation)
        {
            // The implementation is built inside the factory on each call, so its dependencies
            // only need to be registered by the time it is first resolved.
            return Register(@interface, () => Create(implementation));
        }

        public IScope CreateScope() => new Scope(this);

        public object GetService(Type serviceType) => rootScope.GetService(serviceType);

        public void Dispose()
        {
            List<RegisteredType> registered;
            lock (sync)
            {
                // The snapshot is taken under the lock, and the instances are disposed after the
                // lock is released.
                registered = registrations.Values.ToList();
                registrations.Clear();
            }

            foreach (var registeredType in registered)
            {
                registeredType.DisposeSingleton();
            }

            // The root scope object is kept and only emptied, so the container can be filled and
            // used again.
            rootScope.Dispose();
        }

        private RegisteredType Find(Type serviceType)
        {
            lock (sync)
            {
                // Returns null for an unknown type, and the scope turns that into a null result.
                return registrations.TryGetValue(serviceType, out var registeredType) ? registeredType : null;
            }
        }

        private object Create(Type implementation)
        {
            // Picks the public constructor with the most parameters. On a tie the stable sort
            // keeps the first one listed, and a type with no public constructor throws from First.
            var constructor = implementation.GetConstructors()
                .OrderByDescending(x => x.GetParameters().Length)
                .First();
            // Each parameter is resolved through the root scope. An unregistered parameter type
            // throws here instead of passing null to the constructor.
            var arguments = constructor.GetParameters()
                .Select(x => GetService(x.ParameterType) ?? throw new InvalidOperationException($"{x.ParameterType} is not registered."))
                .ToArray();
            return constructor.Invoke(arguments);
        }

        private enum Lifetime
        {
            Transient,
            Singleton,
            PerScope
        }

        private sealed class RegisteredType : IRegisteredType
        {
            private readonly Func<object> factory;
            private readonly object sync = new object();
            private object singleton;
            /// <summary>
            /// Kept apart from singleton, so a factory that returns null still runs only once.
            /// </summary>
            private bool isSingletonCreated;

            public RegisteredType(Func<object> factory)
            {
                this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            }

            public Lifetime Lifetime { get; private set; }

            public void AsSingleton() => Lifetime = Lifetime.Singleton;

            public void PerScope() => Lifetime = Lifetime.PerScope;

            /// <summary>
            /// Transient and per-scope creation call the factory directly, without the singleton
            /// lock.
            /// </summary>
            public object Create() => factory();

            public object GetSingleton()
            {
                lock (sync)
                {
                    if (!isSingletonCreated)
                    {
                        singleton = factory();
                        isSingletonCreated = true;
                    }

                    return singleton;
                }
            }

            /// <summary>
            /// Clears the slot, so a later GetSingleton builds a fresh instance.
            /// </summary>
            public void DisposeSingleton()
            {
                lock (sync)
                {
                    (singleton as IDisposable)?.Dispose();
                    singleton = null;
                    isSingletonCreated = false;
                }
            }
        }

        private sealed class Scope : IScope
        {
            private readonly Container container;
            /// <summary>
            /// Keyed by the registration object, not the service type, so after a type is
            /// registered again this scope builds a new instance for it.
            /// </summary>
            private readonly Dictionary<RegisteredType, object> instances = new Dictionary<RegisteredType, object>();

            public Scope(Container container)
            {
                this.container = container;
            }

            public object GetService(Type serviceType)
            {
                var registeredType = container.Find(serviceType);
                // Switches on the nullable lifetime: null means the type is not registered, and
                // Transient falls to default, which makes a new instance on every call.
                switch (registeredType?.Lifetime)
                {
                    case null:
                        return null;
                    case Lifetime.Singleton:
                        return registeredType.GetSingleton();
                    case Lifetime.PerScope:
                        // The factory runs inside the lock, so concurrent callers in the same
                        // scope get the same single instance.
                        lock (instances)
                        {
                            if (!instances.TryGetValue(registeredType, out var instance))
                            {
                                instance = registeredType.Create();
                                instances.Add(registeredType, instance);
                            }

                            return instance;
                        }
                    default:
                        return registeredType.Create();
                }
            }

            /// <summary>
            /// Only per-scope instances are disposed here. Singletons belong to their
            /// registrations, and transient instances are never tracked.
            /// </summary>
            public void Dispose()
            {
                List<object> created;
                lock (instances)
                {
                    created = instances.Values.ToList();
                    instances.Clear();
                }

                foreach (var instance in created)
                {
                    (instance as IDisposable)?.Dispose();
                }
            }
        }
    }
}
