namespace FenreNia.Sign.CloudSign.DepositSign.Data.Common
{
	/// <summary>
	/// Ответ на запрос получения сертификата ключа подписи.
	/// </summary>
	internal sealed class DepositSignCertificatesResponse
	{
		/// <summary>
		/// Сертификаты.
		/// </summary>
		public string[] certificates { get; set; }
	}
}
