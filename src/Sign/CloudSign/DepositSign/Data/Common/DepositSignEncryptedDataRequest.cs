namespace FenreNia.Sign.CloudSign.DepositSign.Data.Common
{
	/// <summary>
	/// Запрос с зашифрованными данными.
	/// </summary>
	internal sealed class DepositSignEncryptedDataRequest
	{
		/// <summary>
		/// Данные авторизации.
		/// </summary>
		public string authData { get; set; }
		/// <summary>
		/// Зашифрованные данные.
		/// </summary>
		public string encryptedData { get; set; }
	}
}
