/*
 * A bindable inventory product whose id, name and bottle list raise change notifications, and
 * whose total volume is computed from the bottles each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data
{
	public class InventariseProduct : BindableBase, IInventariseProduct
	{
		private Guid id;

		private string name;

		private List<IInventariseBottleVolume> bottleVolumes;

		public Guid Id
		{
			get
			{
				return id;
			}
			set
			{
				if (id != value)
				{
					id = value;
					RaisePropertyChanged("Id");
				}
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				if (!(name == value))
				{
					name = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Null bottle volumes count as 0 and a null list gives 0; for example, volumes 500, null
		/// and 700 give 1200.
		/// </summary>
		public int TotalVolume => BottleVolumes?.Sum((IInventariseBottleVolume x) => x.Volume ?? 0) ?? 0;

		public List<IInventariseBottleVolume> BottleVolumes
		{
			get
			{
				return bottleVolumes;
			}
			set
			{
				if (bottleVolumes != value)
				{
					bottleVolumes = value;
					RaisePropertyChanged("BottleVolumes");
					// TotalVolume has no setter, so it is re-notified here when the list is
					// replaced; adding to or removing from the same list instance raises nothing.
					RaisePropertyChanged("TotalVolume");
				}
			}
		}
	}
}
