using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums
{
	/// <summary>
	/// Document kinds. Each EnumMember value is the type string sent to the registry.
	/// </summary>
	public enum DocumentType
	{
		/// <summary>
		/// Документ подключения кеги к оборудованию для розлива
		/// </summary>
		[EnumMember(Value = "CONNECT_TAP")]
		ConnectTap,

		/// <summary>
		/// Документ для постановки/вывода из ОСУ (чеки)
		/// </summary>
		[EnumMember(Value = "LK_GTIN_RECEIPT")]
		OsuDocument,

		/// <summary>
		/// Документ снятия с учета
		/// </summary>
		[EnumMember(Value = "LK_RECEIPT")]
		Withdrawal
	}
}
