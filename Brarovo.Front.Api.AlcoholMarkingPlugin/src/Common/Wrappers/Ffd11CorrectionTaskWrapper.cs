using System.Collections.Generic;
using System.Runtime.Serialization;
using Brarovo.Front.Api.Data.Device.Tasks;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers {
    /// <inheritdoc />
    public sealed class Ffd11CorrectionTaskWrapper : IFfd11CorrectionTaskWrapper
    {
        private readonly Ffd11CorrectionTask _instance;

        /// <inheritdoc />
        public Ffd11CorrectionTaskWrapper()
        {
            // The task is built without a constructor, so its fields keep default values.
            _instance = (Ffd11CorrectionTask) FormatterServices.GetUninitializedObject(typeof(Ffd11CorrectionTask));
        }

        /// <inheritdoc />
        public Ffd11CorrectionTask Original => _instance;

        /// <summary>
        /// Признак является ли этот чек возвратом
        /// </summary>
        public bool IsRefund { get; set; }

        /// <summary>
        /// Информация о каждой проданной позиции
        /// </summary>
        public List<ChequeSale> Sales { get; set; }

        /// <summary>
        /// Создать класс <see cref="Ffd11CorrectionTask" /> с параметрами по умолчанию
        /// </summary>
        public static IFfd11CorrectionTaskWrapper Create(bool isRefund = false, List<ChequeSale> sales = null)
        {
            // IsRefund and Sales are stored only on the wrapper; this code does not write them
            // into Original. A null sales argument stays null.
            return new Ffd11CorrectionTaskWrapper
            {
                IsRefund = isRefund,
                Sales = sales
            };
        }
    }
}
