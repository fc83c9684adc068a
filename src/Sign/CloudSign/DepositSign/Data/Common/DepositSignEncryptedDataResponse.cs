namespace FenreNia.Sign.CloudSign.DepositSign.Data.Common
{
	/// <summary>
	/// Ответ с зашифрованными данными.
	/// </summary>
	internal sealed class DepositSignEncryptedDataResponse : DepositSignResponseBase
	{
		/// <summary>
		/// Результат подписи данных.
		/// </summary>
		public string encryptedData { get; set; }
	}
}
