/*
 * A bottle entry for inventory: product id, bottle name and a nullable volume that can stay unset.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data
{
    public interface IInventariseBottleVolume
    {
        Guid ProductId { get; set; }
        string BottleName { get; set; }
        int? Volume { get; set; }
    }
}
