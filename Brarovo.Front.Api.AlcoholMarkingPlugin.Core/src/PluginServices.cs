/*
 * Forwards untyped and generic service lookups to PluginContext.Services, which is read again on
 * each call.
 */
using System;
using Brarovo.Front.Api.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public class PluginServices : IPluginServices
    {
        public object GetService(Type type) => PluginContext.Services.GetService(type);

        public T GetService<T>() => PluginContext.Services.GetService<T>();
    }
}
