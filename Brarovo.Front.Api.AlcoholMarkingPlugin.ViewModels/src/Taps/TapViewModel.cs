/*
 * Plain data record for one tap and its linked document. Every property is init-only, so values
 * are set in an object initializer and are fixed afterwards.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Taps
{
    public sealed class TapViewModel : ImmutableObject, ITapViewModel
    {
        public Guid Id { get; init; }
        public string Name { get; init; }
        public string ProductName { get; init; }
        public string CommodityMark { get; init; }
        public DateTime? DateTime { get; init; }
        public DateTime? Expiration { get; init; }
        public DateTime? RequestDateTime { get; init; }
        public string DocumentStatus { get; init; }
        public string DocumentDescription { get; init; }
    }
}
