namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces
{
    /// <summary>
    /// Фабрика сервисов.
    /// </summary>
    public interface IServiceFactory
    {
        /// <summary>
        /// Сервис авторизации в API ЧЗ.
        /// </summary>
        IAuthorizationService AuthorizationService { get; }

        /// <summary>
        /// Сервис для работы с документами в API ЧЗ.
        /// </summary>
        IDocumentService DocumentService { get; }

        /// <summary>
        /// Сервис для выполнения запросов в API ЧЗ.
        /// </summary>
        IHttpCallService HttpCallService { get; }
    }
}
