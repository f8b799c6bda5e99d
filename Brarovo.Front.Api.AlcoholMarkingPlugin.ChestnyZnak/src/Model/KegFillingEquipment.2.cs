/*
 * JSON body that lists keg codes under a participant INN, KPP and FIAS identifier.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
	internal sealed class KegFillingEquipment
	{
		[JsonProperty("participantInn")]
		public string ParticipantInn { get; set; }

		[JsonProperty("participantKpp")]
		public string ParticipantKpp { get; set; }

		[JsonProperty("fiasId")]
		public string FiasId { get; set; }

		[JsonProperty("codes")]
		public List<KegCode> KegCodes { get; set; }
	}
}
