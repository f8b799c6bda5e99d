using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    /// <summary>
    /// Contract for view models hosted in a BaseWindow. The hosting window must supply its close
    /// action before the view model closes itself, and it calls OnWindowLoaded once it has loaded.
    /// </summary>
    public interface IBaseWindowViewModelBase
    {
        /// <summary>
        /// Установка действия на закрытие <see cref="ViewModels.BaseWindow"/> окна.
        /// <para>По умолчанию у каждого ViewModel существует такое действие, тем не менее эта функция используется для корректного закрытия окна.
        /// Если ViewModel запросить у контейнера (LunchFactory.GetModel()) то создастся ссылка на сам ViewModel,
        /// но не на ViewModels.BaseWindow, который будет null и ViewModel.Close, например, не сработает.</para>
        /// </summary>
        /// <param name="closeWindowAction">Action для закрытия окна. Будет undefined behaviour или exception, если в closeWindowAction не задать корректный переход.</param>
        void SetCloseBaseWindowAction(Action closeWindowAction);

        /// <summary>
        /// Действие, выполняющееся при загрузке окна
        /// </summary>
        void OnWindowLoaded();
    }
}
