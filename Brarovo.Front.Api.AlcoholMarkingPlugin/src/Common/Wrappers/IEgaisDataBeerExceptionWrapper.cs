/*
 * Wraps an EgaisDataBeerException; ProductsData pairs each product Guid with a nullable decimal,
 * so an entry may carry no value.
 */
using Brarovo.Front.Api.Exceptions;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    public interface IEgaisDataBeerExceptionWrapper
    {
        EgaisDataBeerException Original { get; }

        List<ValueTuple<Guid, decimal?>> ProductsData { get; set; }
    }
}
