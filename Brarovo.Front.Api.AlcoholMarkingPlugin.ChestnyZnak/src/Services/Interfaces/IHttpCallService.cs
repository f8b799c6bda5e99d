using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces
{
    /// <summary>
    /// Работа с HTTP запросами.
    /// </summary>
    public interface IHttpCallService
    {
        /// <summary>
        /// Выполняет запрос GET к API ЧЗ.
        /// </summary>
        /// <typeparam name="TResult">Тип результата.</typeparam>
        /// <param name="url">Путь.</param>
        /// <param name="baseAddress">Базовый URL-адрес ЧЗ.</param>
        /// <param name="inn">ИНН.</param>
        /// <param name="certificate">Сертификат.</param>
        /// <param name="logContent">Выводить ли содержимое в лог. Если false, содержимое будет заменено на REDACTED. Полезно, когда запрос содержит чувствительные данные.</param>
        /// <returns>Результат.</returns>
        Task<TResult> GetAsync<TResult>(
            string url,
            BaseAddress baseAddress,
            string inn,
            CertificateConfigModel certificate,
            bool logContent = true);

        /// <summary>
        /// Выполняет запрос POST к API ЧЗ.
        /// </summary>
        /// <typeparam name="TResult">Тип результата.</typeparam>
        /// <typeparam name="TObjectToSerialize">Тип тела запроса.</typeparam>
        /// <param name="objectToSerialize">Тело запроса.</param>
        /// <param name="url">Путь.</param>
        /// <param name="baseAddress">Базовый URL-адрес ЧЗ.</param>
        /// <param name="inn">ИНН.</param>
        /// <param name="certificate">Сертификат.</param>
        /// <param name="logContent">Выводить ли содержимое в лог. Если false, содержимое будет заменено на REDACTED. Полезно, когда запрос содержит чувствительные данные.</param>
        /// <returns>Результат.</returns>
        Task<TResult> PostAsync<TResult, TObjectToSerialize>(
            TObjectToSerialize objectToSerialize,
            string url,
            BaseAddress baseAddress,
            string inn,
            CertificateConfigModel certificate,
            bool logContent = true);
    }
}
