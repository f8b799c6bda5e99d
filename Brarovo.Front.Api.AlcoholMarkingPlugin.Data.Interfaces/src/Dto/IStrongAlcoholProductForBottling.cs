/*
 * Read-only product data for bottling: the product's identifier, name and volume.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto
{
    public interface IStrongAlcoholProductForBottling
    {
        Guid ProductId { get; }

        string Name { get; }

        int Volume { get; }
    }
}
