/*
 * Adds generic shortcuts over IContainer.Register and IScope.GetService, so callers pass type
 * arguments instead of Type objects.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC
{
    public static class ContainerExtensions
    {
        public static IRegisteredType Register<T>(this IContainer container, Type type)
        {
            return container.Register(typeof(T), type);
        }

        public static IRegisteredType Register<TInterface, TImplementation>(this IContainer container) where TImplementation : TInterface
        {
            return container.Register(typeof(TInterface), typeof(TImplementation));
        }

        public static IRegisteredType Register<T>(this IContainer container, Func<T> factory)
        {
            // The typed factory is wrapped in a new lambda, so the container's untyped factory
            // overload runs factory each time it invokes that lambda.
            return container.Register(typeof(T), () => factory());
        }

        public static IRegisteredType Register<T>(this IContainer container)
        {
            return container.Register(typeof(T), typeof(T));
        }

        public static T Resolve<T>(this IScope scope)
        {
            // This is a hard cast, so a result of another type throws InvalidCastException, and a
            // null result throws when T is a value type.
            return (T) scope.GetService(typeof(T));
        }
    }
}
