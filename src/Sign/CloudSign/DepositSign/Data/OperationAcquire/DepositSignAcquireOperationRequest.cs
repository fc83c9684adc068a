namespace FenreNia.Sign.CloudSign.DepositSign.Data.OperationAcquire
{
	/// <summary>
	/// Запрос на захват операции.
	/// </summary>
	public sealed class DepositSignAcquireOperationRequest
	{
		/// <summary>
		/// Идентификатор клиента.
		/// </summary>
		public string clientId { get; set; }
	}
}
