using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
    /// <summary>
    /// Пользовательское представление основания вывода из оборота товаров, представленного перечислением <see cref="WithdrawalReason"/>.
    /// </summary>
    public class WithdrawalReasonInfo
    {
        /// <summary>
        /// The user name is stored unchecked and may differ from withdrawalReason's own display
        /// text.
        /// </summary>
        public WithdrawalReasonInfo(WithdrawalReason withdrawalReason, string userName)
        {
            Value = withdrawalReason;
            UserName = userName;
        }

        /// <summary>
        /// Значение основания вывода из оборота
        /// </summary>
        public WithdrawalReason Value { get; }

        /// <summary>
        /// Родовое имя на рус. языке, которое выводится в пользовательском интерфейсе.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Возвращает коллекцию пользовательских представлений оснований вывода из оборота товаров на данный момент.
        /// </summary>
        public static IReadOnlyCollection<WithdrawalReasonInfo> GetWithdrawalReasonInfos()
        {
            // Only these three reasons are offered to staff, in this order; each name comes from
            // GetUserString.
            var result = new List<WithdrawalReasonInfo>
            {
                new WithdrawalReasonInfo(WithdrawalReason.VolumetricAccounting, WithdrawalReason.VolumetricAccounting.GetUserString()),
                new WithdrawalReasonInfo(WithdrawalReason.PivoNaRazlivVKeg, WithdrawalReason.PivoNaRazlivVKeg.GetUserString()),
                new WithdrawalReasonInfo(WithdrawalReason.MeatProductsInBag, WithdrawalReason.MeatProductsInBag.GetUserString())
            };

            // Each call returns a fresh list, so one caller's casts or changes never reach
            // another.
            return result;
        }
    }
}
