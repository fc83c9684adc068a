/*
 * Input for one signing operation: the raw bytes, a description and a sign mode. Log output leaves
 * out the content.
 */
namespace FenreNia.Sign.Data
{
	public class SignContentRequest
	{
		public byte[] ContentToSign { get; set; }
		public string Description { get; set; }

		public SignMode Mode { get; set; }

		public override string ToString() => SignContentRequestUtil.ToLogString(this, showContent: false);
	}
}
