using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
	[Serializable]
	[XmlRoot(ElementName = "Header", Namespace = "http://fsrar.ru/WEGAIS/ChequeV4")]
	public sealed class ChequeV4Header
	{
		/// <summary>
		/// Дата чека с временем. Строго в формате ГГГГ-ММ-ДДTЧЧ:ММ:СС.
		/// </summary>
		[XmlElement(ElementName = "Date")]
		public string Date { get; set; }

		/// <summary>
		/// Заводской номер кассы (ККМ).
		/// </summary>
		[XmlElement(ElementName = "Kassa")]
		public string Kassa { get; set; }

		/// <summary>
		/// Номер смены.
		/// </summary>
		[XmlElement(ElementName = "Shift")]
		public int Shift { get; set; }

		/// <summary>
		/// Номер чека. Идентификация чеков только по номеру чека в смене + номеру кассы.
		/// При этом CheckNumber может быть больше 9999!
		/// А так же в одной смене, по разным номерам касс могут повторяться номера чеков — это не ошибка.
		/// Если кассы в заведении нет — то Kassa всегда содержит 0 (ноль).
		/// </summary>
		[XmlElement(ElementName = "Number")]
		public int Number { get; set; }

		/// <summary>
		/// Тип чека: Продажа или Возврат.
		/// </summary>
		[XmlElement(ElementName = "Type")]
		public string Type { get; set; }
	}
}
