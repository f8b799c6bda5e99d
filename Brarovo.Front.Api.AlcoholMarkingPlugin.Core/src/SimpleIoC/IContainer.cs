/*
 * IoC container contract: each registration takes either a factory or an implementation type and
 * returns an IRegisteredType for choosing its lifetime.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC
{
    public interface IContainer: IServiceProvider, IScope, IDisposable
    {
        IRegisteredType Register(Type @interface, Func<object> factory);

        IRegisteredType Register(Type @interface, Type implementation);

        IScope CreateScope();
    }
}
