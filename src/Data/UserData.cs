/*
 * Plain settings bag for one signer: media type, CA, key file, passcode, cloud client and the OCSP
 * choice.
 */
using System;
using System.ComponentModel;

namespace FenreNia.Data
{
    public class UserData
	{
		public bool IsAuto { get; set; }

		public string MediaTypeCode { get; set; }

		/// <summary>
		/// Kept alongside MediaTypeCode; the attribute only warns callers at compile time.
		/// </summary>
		[Obsolete("Use MediaTypeCode instead")]
		public string MediaTypeName { get; set; }

		public string CaCode { get; set; }

		[Obsolete("Use CaCode instead")]
		public string CaName { get; set; }

		public string KeyFilePath { get; set; }

		public string Passcode { get; set; } = String.Empty;

		public string CryptoModuleLogin { get; set; }

		public string CloudClientId { get; set; }

		public string DisplayName { get; set; }

		public bool DisableUsingOcspServer { get; set; }
	}
}
