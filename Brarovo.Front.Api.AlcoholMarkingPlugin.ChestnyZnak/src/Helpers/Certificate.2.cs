using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers
{
	/// <summary>
	/// Display data for a certificate in the user's personal store, built from its subject fields.
	/// </summary>
	public class Certificate
	{
		/// <summary>
		/// Полное имя субъекта сертификата
		/// </summary>
		public string FullSubjectName { get; }
		/// <summary>
		/// Название сертификата
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Владелец сертификата
		/// </summary>
		public string FullNameOwner { get; }

		/// <summary>
		/// Срок окончания сертификата
		/// </summary>
		public DateTime ExpirationDate { get; }

		/// <summary>
		/// FullSubjectName is the full distinguished name, and it is what GetSignerCert looks
		/// certificates up by.
		/// </summary>
		public Certificate(string name, string fullNameOwner, DateTime expirationDate, string fullSubjectName)
		{
			Name = name;
			FullNameOwner = fullNameOwner;
			ExpirationDate = expirationDate;
			FullSubjectName = fullSubjectName;
		}
	}
}
