using FenreNia.Sign.CloudSign.DepositSign.Data.Common;

namespace FenreNia.Sign.CloudSign.DepositSign.Data.OperationStatus
{
	/// <summary>
	/// Ответ на запрос подписи данных.
	/// </summary>
	internal sealed class DepositSignSingleSignOperationStatusResponse : DepositSignResponseBase
	{
		/// <summary>
		/// Сформированная подпись данных.
		/// </summary>
		public string signature { get; set; }
	}
}
