/*
 * Immutable carrier implementing IStrongAlcoholProductForBottling: a raw product's id, name and
 * whole-number volume, fixed at construction.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
	/// <summary>
	/// Сильнодействующий алкоголь для розлива.
	/// </summary>
	public sealed class StrongAlcoholProductForBottling : IStrongAlcoholProductForBottling
	{
		/// <summary>
		/// The raw-prefixed parameters map onto ProductId and Name, and no argument is validated.
		/// </summary>
		public StrongAlcoholProductForBottling(Guid rawProductId, string rawProductName, int volume)
		{
			ProductId = rawProductId;
			Name = rawProductName;
			Volume = volume;
		}

		public Guid ProductId { get; }
		public string Name { get; }
		public int Volume { get; }
	}
}
