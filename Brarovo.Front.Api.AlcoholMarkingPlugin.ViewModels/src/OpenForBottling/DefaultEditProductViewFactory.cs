/*
 * Creates the dialog view models used when editing products for bottling: a message with an OK
 * button, a chooser over strong-alcohol products and a numeric keypad. Each method builds a new
 * view model from its arguments and returns it, and the factory holds no state between calls.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling
{
    /// <summary>
    /// Фабрика для создания экземпляров представлений для редактирования крепкого алкоголя.
    /// </summary>
    internal sealed class DefaultEditProductViewFactory : IEditProductViewFactory
    {
        /// <inheritdoc />
        public IOkMessageViewModel CreateOkMessage(string title, string message, Action closeAction)
        {
            // The fourth constructor argument is fixed to false for every message this factory
            // creates.
            return new OkMessageViewModel(title, message, closeAction, false);
        }

        /// <inheritdoc />
        public IChooserViewModel CreateChooser(
            string title,
            IReadOnlyCollection<IStrongAlcoholProductForBottling> items,
            Func<IStrongAlcoholProductForBottling, string> namingFunc,
            IStrongAlcoholProductForBottling selectedItem,
            Action<IStrongAlcoholProductForBottling> closeAction)
        {
            // The chooser is typed to IStrongAlcoholProductForBottling, so closeAction receives an
            // item of that type.
            return new ChooserViewModel<IStrongAlcoholProductForBottling>(
                title,
                items,
                namingFunc,
                selectedItem,
                closeAction);
        }

        /// <inheritdoc />
        public INumpadViewModel CreateNumpad(
            Action<decimal?> closeAction,
            bool allowDecimalPlaces,
            decimal defaultValue,
            decimal? min,
            decimal? max,
            string title,
            string message)
        {
            // The argument order here differs from this method's own: title and message are passed
            // before min and max, with null between them. Reordering either signature therefore
            // needs care at this call.
            return new NumpadViewModel(
                closeAction,
                allowDecimalPlaces,
                defaultValue,
                title,
                message,
                null,
                min,
                max);
        }
    }
}
