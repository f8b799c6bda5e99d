/*
 * Declares draught-beer operations that use a view manager for user interaction: connecting a keg
 * to a tap, and choosing one tap from a given list.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.UI;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces
{
    public interface IDraughtBeerOperations
    {
        void ConnectingKegToTap(IViewManager viewManager);
        ITapKegEntityItem ChooseTap(IViewManager viewManager, IList<ITapKegEntityItem> taps, string title = null);
    }
}
