/*
 * Holds the data for one product being opened for bottling. Each value is exposed as a property
 * that raises a change notification when it is set to a different value. The constructor sets
 * every value through these properties, so it shares their comparison rules. The required-alcohols
 * list is the one value without change notification.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling.Data
{
    public class OpenForBottling : BindableBase, IOpenForBottling
    {
        private Guid productId;
        private string productName;
        private List<string> exciseStamps;
        private string ean;
        private int volume;
        private int volumeInOpenedOrders;
        private long availableVolume;
        private int scannedMarksCount;

        public Guid ProductId
        {
            get => productId;
            set
            {
                if (productId == value)
                    return;

                productId = value;
                RaisePropertyChanged(nameof(ProductId));
            }
        }

        public string ProductName
        {
            get => productName;
            set
            {
                // Strings compare by value, so assigning an equal string from a different instance
                // raises nothing.
                if (productName == value)
                    return;

                productName = value;
                RaisePropertyChanged(nameof(ProductName));
            }
        }

        public List<string> ExciseStamps
        {
            get => exciseStamps;
            set
            {
                // Lists compare by reference here: adding or removing stamps in the same list
                // raises no notification, and only assigning another list instance does.
                if (exciseStamps == value)
                    return;

                exciseStamps = value;
                RaisePropertyChanged(nameof(ExciseStamps));
            }
        }

        public string Ean
        {
            get => ean;
            set
            {
                if (ean == value)
                    return;

                ean = value;
                RaisePropertyChanged(nameof(Ean));
            }
        }

        public int Volume
        {
            get => volume;
            set
            {
                if (volume == value)
                    return;

                volume = value;
                RaisePropertyChanged(nameof(Volume));
            }
        }

        public int VolumeInOpenedOrders
        {
            get => volumeInOpenedOrders;
            set
            {
                if (volumeInOpenedOrders == value)
                    return;

                volumeInOpenedOrders = value;
                RaisePropertyChanged(nameof(VolumeInOpenedOrders));
            }
        }

        public long AvailableVolume
        {
            get => availableVolume;
            set
            {
                if (availableVolume == value)
                    return;

                availableVolume = value;
                RaisePropertyChanged(nameof(AvailableVolume));
            }
        }

        public int ScannedMarksCount
        {
            get => scannedMarksCount;
            set
            {
                if (scannedMarksCount == value)
                    return;

                scannedMarksCount = value;
                RaisePropertyChanged(nameof(ScannedMarksCount));
            }
        }

        /// <summary>
        /// A plain auto-property: replacing the list raises no change notification, unlike the
        /// other properties.
        /// </summary>
        public List<(AlcoholProductType Type, int Volume)> RequiredAlcohols { get; set; }

        public OpenForBottling(
            Guid productId,
            string productName,
            List<string> exciseStamps,
            string ean,
            int volume,
            int volumeInOpenedOrders,
            long availableVolume,
            int scannedMarksCount,
            List<(AlcoholProductType type, int count)> requiredAlcohols)
        {
            // Fields start at their defaults, so an argument equal to the default, such as a
            // volume of 0 or Guid.Empty, hits the early return and raises no notification, while
            // other arguments do.
            ProductId = productId;
            ProductName = productName;
            ExciseStamps = exciseStamps;
            Ean = ean;
            Volume = volume;
            VolumeInOpenedOrders = volumeInOpenedOrders;
            AvailableVolume = availableVolume;
            ScannedMarksCount = scannedMarksCount;
            // The parameter's tuple elements are named type and count, while the property's are
            // Type and Volume. The element types match, so the same list is stored and its second
            // element is read as Volume.
            RequiredAlcohols = requiredAlcohols;
        }
    }
}
