/*
 * Serializable pair of an id and a decimal value. Implementing IAmountEntityItem lets it be passed
 * wherever that interface is accepted.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class AmountDto : IAmountEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public decimal Value { get; set; }
    }
}
