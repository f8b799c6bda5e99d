/*
 * Builds an amount entity item that carries the given amount as its Value, with its Id set to
 * Guid.Empty.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers
{
    public static class AlcoholMarkingPluginStorageHelper
    {
        public static IAmountEntityItem CreateDefaultAmountEntityItem(decimal amount)
        {
            return new AmountEntityItem { Id = Guid.Empty, Value = amount };
        }
    }
}
