namespace FenreNia.Sign.CloudSign.DepositSign.Data.Common
{
	/// <summary>
	/// Базовый класс ответа сервиса DepositSign.
	/// </summary>
	internal abstract class DepositSignResponseBase
	{
		/// <summary>
		/// Код статуса http ответа сервиса.
		/// </summary>
		public int status { get; set; }
		/// <summary>
		/// Код ошибки, возвращаемой сервисом (соответствует кодам CSP).
		/// </summary>
		public int errorCode { get; set; }
		/// <summary>
		/// Описание ошибки из CSP пришло дополнительным полем с версии 1.9.0.232. Иногда полезнее кода ошибки.
		/// Например, ошибки типа "Ошибка в структуре RAW/DER-данных".
		/// </summary>
		public string errorMessage { get; set; }
	}
}
