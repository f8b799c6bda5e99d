/*
 * Holds one editable inventory row, a bottle name and its volume, and raises change notification
 * only when a value really changes.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data
{
	public class InventariseBottleVolume : BindableBase, IInventariseBottleVolume
	{
		private string bottleName;

		private int? volume;

		/// <summary>
		/// The product the bottle belongs to; Guid.Empty for a row not yet tied to a product.
		/// </summary>
		public Guid ProductId { get; set; }

		public string BottleName
		{
			get
			{
				return bottleName;
			}
			set
			{
				if (!(bottleName == value))
				{
					bottleName = value;
					RaisePropertyChanged("BottleName");
				}
			}
		}

		public int? Volume
		{
			get
			{
				return volume;
			}
			set
			{
				int? num = volume;
				int? num2 = value;
				// Null and 0 count as different: changing null to 0 raises the notification,
				// because HasValue differs even though both defaults are 0.
				if (!(num.GetValueOrDefault() == num2.GetValueOrDefault() & num.HasValue == num2.HasValue))
				{
					volume = value;
					RaisePropertyChanged("Volume");
				}
			}
		}
	}
}
