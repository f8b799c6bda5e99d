/*
 * An inventory product with id, name, its list of bottle volumes, and a TotalVolume that is
 * read-only here.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data
{
    public interface IInventariseProduct
    {
        Guid Id { get; set; }
        string Name { get; set; }
        List<IInventariseBottleVolume> BottleVolumes { get; set; }
        int TotalVolume { get; }
    }
}
