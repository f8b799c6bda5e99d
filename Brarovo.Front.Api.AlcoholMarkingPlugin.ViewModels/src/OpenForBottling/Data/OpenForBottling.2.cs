/*
 * Holds one product's data for the open-for-bottling view as a bindable object. Each property
 * stores its value in a private field and raises a change notice only when the new value differs,
 * so setting the same value again does not refresh the view. The constructor sends every argument
 * through these setters.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling.Data;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling.Data
{
    public class OpenForBottling : BindableBase, IOpenForBottling
    {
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
                // Strings compare by value, so assigning an equal string held in a different
                // instance raises nothing.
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
                // This compares list references, so adding or removing stamps in the same list
                // raises no notice; only assigning a different list does.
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

        /// <summary>
        /// The field is a long, but the constructor takes an int, so a value from the constructor
        /// stays within int range. Only a later set through this property can store a larger one.
        /// </summary>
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
        /// Every assignment goes through a setter, so each argument that differs from its field's
        /// default raises PropertyChanged. This happens during construction, before any listener
        /// can be attached.
        /// </summary>
        public OpenForBottling(Guid productId, string productName, List<string> exciseStamps, string ean, int volume, int volumeInOpenedOrders, int availableVolume, int scannedMarksCount)
        {
            ProductId = productId;
            ProductName = productName;
            ExciseStamps = exciseStamps;
            Ean = ean;
            Volume = volume;
            VolumeInOpenedOrders = volumeInOpenedOrders;
            AvailableVolume = availableVolume;
            ScannedMarksCount = scannedMarksCount;
        }

        private Guid productId;
        private string productName;
        private List<string> exciseStamps;
        private string ean;
        private int volume;
        private int volumeInOpenedOrders;
        private long availableVolume;
        private int scannedMarksCount;
    }
}
