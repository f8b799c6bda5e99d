/*
 * Chooses between the two service base addresses passed to IHttpCallService calls.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums
{
	internal enum BaseAddress
	{
		V3, 
		V4
	}
}
