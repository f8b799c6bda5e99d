using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers
{
    /// <summary>
    /// Информация о сертификате.
    /// </summary>
    public class Certificate
    {
        /// <summary>
        /// Подробный предмет сертификата.
        /// </summary>
        public string FullSubjectName { get; }
        /// <summary>
        /// Имя сертификата.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Полное имя владельца.
        /// </summary>
        public string FullNameOwner { get; }
        /// <summary>
        /// Дата истичения срока действия сертификата.
        /// </summary>
        public DateTime ExpirationDate { get; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Certificate"/>.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <param name="fullNameOwner">Полное имя владельца.</param>
        /// <param name="expirationDate">Дата истичения срока действия сертификата.</param>
        /// <param name="fullSubjectName">Подробный предмет.</param>
        public Certificate(string name, string fullNameOwner, DateTime expirationDate, string fullSubjectName)
        {
            // Values are stored as given, with no checks. All properties are read-only, so an
            // instance never changes after construction.
            Name = name;
            FullNameOwner = fullNameOwner;
            ExpirationDate = expirationDate;
            FullSubjectName = fullSubjectName;
        }
    }
}
