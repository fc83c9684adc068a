using FenreNia.Sign.CloudSign.DepositSign.Data.Common;

namespace FenreNia.Sign.CloudSign.DepositSign.Data.OperationAcquire
{
	/// <summary>
	/// Ответ на запрос захвата операции.
	/// </summary>
	internal sealed class DepositSignAcquireOperationResponse : DepositSignResponseBase
	{
		/// <summary>
		/// Идентификатор операции в OperationContext (не путать с операцией подписи).
		/// </summary>
		public string operationId { get; set; }
	}
}
