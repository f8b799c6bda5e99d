/*
 * A stored amount record: a Guid key and a decimal value.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IAmountEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        decimal Value { get; set; }
    }
}
