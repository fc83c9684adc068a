namespace FenreNia.Sign.CloudSign.DepositSign.Data.Common
{
	/// <summary>
	/// Подпись данных.
	/// </summary>
	internal class DepositSignSignedData
	{
		/// <summary>
		/// The DER-encoded PKCS#7 signature (signed data) value.
		/// </summary>
		public string signedData { get; set; }
	}
}
