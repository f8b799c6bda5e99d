/*
 * Declares how product editing builds its dialogs: an OK message, a chooser over bottling products
 * and a numeric pad, each with a close callback, the chooser passing back a product and the numpad
 * a nullable decimal.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling
{
    public interface IEditProductViewFactory
    {
        IOkMessageViewModel CreateOkMessage(string title, string message, Action closeAction);

        IChooserViewModel CreateChooser(
            string title,
            IReadOnlyCollection<IStrongAlcoholProductForBottling> items,
            Func<IStrongAlcoholProductForBottling, string> namingFunc,
            IStrongAlcoholProductForBottling selectedItem,
            Action<IStrongAlcoholProductForBottling> closeAction);

        /// <summary>
        /// min and max are nullable while defaultValue is not, and the close callback's decimal?
        /// parameter allows null as a result.
        /// </summary>
        INumpadViewModel CreateNumpad(
            Action<decimal?> closeAction,
            bool allowDecimalPlaces,
            decimal defaultValue,
            decimal? min,
            decimal? max,
            string title,
            string message);
    }
}
