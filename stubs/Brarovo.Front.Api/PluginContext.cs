// Stand-in for the host SDK (Brarovo.Front.Api): the static context the host fills before it creates a plug-in.
using System;

namespace Brarovo.Front.Api
{
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static ILog Log { get; set; }
        public static IIntegrationService Integration { get; set; }
        public static IServiceProvider Services { get; set; }
    }

    /// <summary>
    /// A plug-in the host creates at start and disposes at stop.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface INotification<out T>
    {
        IDisposable Subscribe(Action<T> handler);
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
        string GetConfigsDirectoryPath();
        string GetApplicationVersion();
    }
}

namespace Brarovo.Front.Api.Attributes
{
    /// <summary>
    /// The licence module a plug-in belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Brarovo.Front.Api.Extensions
{
    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider services) => (T)services.GetService(typeof(T));
    }
}
