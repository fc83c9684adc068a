using System;

namespace FenreNia.Sign.CloudSign.DepositSign.Data.OperationRelease
{
	/// <summary>
	/// Запрос на освобождение.
	/// </summary>
	public sealed class DepositSignReleaseOperationRequest
	{
		/// <summary>
		/// Идентификатор клиента.
		/// </summary>
		public String clientId { get; set; }
		/// <summary>
		/// Идентификатор операции.
		/// </summary>
		public String operationId { get; set; }
	}
}
