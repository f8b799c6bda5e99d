using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces
{
    /// <summary>
    /// Работа с авторизацией в API ЧЗ.
    /// </summary>
    public interface IAuthorizationService
    {
        /// <summary>
        /// Возвращает токен авторизации.
        /// </summary>
        /// <param name="inn">ИНН.</param>
        /// <param name="certificate">Сертификат.</param>
        /// <returns>Данные токена.</returns>
        AuthenticationToken GetAuthenticationToken(string inn, CertificateConfigModel certificate);

        /// <summary>
        /// Выполняет авторизацию в API ЧЗ.
        /// </summary>
        /// <param name="inn">ИНН.</param>
        /// <param name="certificate">Сертификат.</param>
        /// <returns>Задача.</returns>
        Task LogIn(string inn, CertificateConfigModel certificate);

        /// <summary>
        /// Удаляет из кэша базовый URL-адрес и токен.
        /// </summary>
        /// <param name="inn">ИНН.</param>
        /// <param name="certificate">Сертификат.</param>
        void DropTokenCache(string inn, CertificateConfigModel certificate);

        /// <summary>
        /// Отмечает, что токен был использован успешно.
        /// </summary>
        /// <param name="inn">ИНН.</param>
        /// <param name="certificate">Сертификат.</param>
        void MarkTokenAccepted(string inn, CertificateConfigModel certificate);
    }
}
