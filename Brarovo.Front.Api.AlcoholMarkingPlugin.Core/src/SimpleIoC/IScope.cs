using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC
{
    /// <summary>
    /// A resolution scope that serves services and, when disposed, disposes the per-scope instances
    /// it created.
    /// </summary>
    public interface IScope : IServiceProvider, IDisposable
    {
    }
}
