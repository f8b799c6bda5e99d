/*
 * Database entity holding a decimal Value keyed by Id.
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
