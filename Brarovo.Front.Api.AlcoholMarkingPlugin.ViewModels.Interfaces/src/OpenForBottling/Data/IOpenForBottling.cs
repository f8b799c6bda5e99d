/*
 * A product line opened for bottling: scanned excise stamps, EAN, volume figures, a scanned mark
 * count, and the alcohol types and volumes it requires.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling.Data
{
    public interface IOpenForBottling
    {
        Guid ProductId { get; set; }
        string ProductName { get; set; }
        List<string> ExciseStamps { get; set; }
        string Ean { get; set; }
        int Volume { get; set; }
        int VolumeInOpenedOrders { get; set; }
        /// <summary>
        /// AvailableVolume is long while the other volumes are int, so comparisons between them
        /// widen to long.
        /// </summary>
        long AvailableVolume { get; set; }
        int ScannedMarksCount { get; set; }
        List<(AlcoholProductType Type, int Volume)> RequiredAlcohols { get; set; }
    }
}
