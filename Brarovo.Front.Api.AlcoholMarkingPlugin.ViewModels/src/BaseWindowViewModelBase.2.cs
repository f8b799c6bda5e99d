using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
    /// <summary>
    /// Базовый класс для всех окон
    /// </summary>
    public abstract class BaseWindowViewModelBase : BindableBase, IBaseWindowViewModelBase
    {
        /// <summary>
        /// Действие , которое закрывает окно
        /// </summary>
        protected Action CloseBaseWindowAction;
       
        /// <summary>
        /// Установка действия , которое закрывает окно
        /// </summary>
        /// <param name="closeWindowAction"> Действие , которое закрывает окно</param>
        public void SetCloseBaseWindowAction(Action closeWindowAction)
        {
            // Replaces any earlier action; the value is kept as given, so a null here leaves
            // nothing to invoke.
            this.CloseBaseWindowAction = closeWindowAction;
        }

        /// <summary>
        /// Empty hook for derived window models to override; the base does nothing on load.
        /// </summary>
        public virtual void OnWindowLoaded()
        {
            
        }
    }
}
