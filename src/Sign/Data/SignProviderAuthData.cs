/*
 * Carries the credentials used to load a private key, and renders them for logging.
 */
using FenreNia.Utils;
using FenreNia.Utils.SignUtil;
using System.Text;

namespace FenreNia.Sign.Data
{
	public class SignProviderAuthData
	{
		public MediaTypeInfo MediaTypeInfo { get; set; }
		public string KeyFilePath { get; set; }
		public string ClientId { get; set; }
		public string Login { get; set; }
		public string Password { get; set; }

		/// <summary>
		/// Blank or whitespace fields are skipped, and a missing media type shows as [null]. The
		/// password value is never written; a "+" marker only shows that one is set.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("MediaType: ").Append(MediaTypeInfo?.Name ?? "[null]");

			if (StringUtil.NotNullOrWhiteSpace(KeyFilePath))
			{
				sb.Append("; KeyFilePath: ").Append(KeyFilePath);
			}

			if (StringUtil.NotNullOrWhiteSpace(ClientId))
			{
				sb.Append("; ClientId: ").Append(ClientId);
			}

			if (StringUtil.NotNullOrWhiteSpace(Login))
			{
				sb.Append("; Login: ").Append(Login);
			}

			if (StringUtil.NotNullOrWhiteSpace(Password))
			{
				sb.Append("; Password: +");
			}

			return sb.ToString();
		}
	}
}
