/*
 * Wraps EgaisDataBeerException as Original; ProductsData is a settable list of product id and
 * nullable volume pairs.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface IEgaisDataBeerExceptionWrapper
	{
		EgaisDataBeerException Original { get; }

		List<(Guid ProductId, decimal? Volume)> ProductsData { get; set; }
	}
}
