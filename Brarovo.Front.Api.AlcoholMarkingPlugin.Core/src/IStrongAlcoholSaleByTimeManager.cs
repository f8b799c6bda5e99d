namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    /// <summary>
    /// Таймер работы крепкого алкоголя в определенное время
    /// </summary>
    public interface IStrongAlcoholSaleByTimeManager
    {
        /// <summary>
        /// Запуск задачи
        /// </summary>
        void StartCheckStrongAlcoholSaleTimeTask();

        /// <summary>
        /// Отмена задачи
        /// </summary>
        void CancelCheckStrongAlcoholSaleTimeTask();
    }
}
