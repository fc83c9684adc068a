using FenreNia.Utils;
using System.Text;

namespace FenreNia.Sign.Data
{
    public static class SignedContentResponseUtil
    {
        public static string ToLogString(this SignedContentResponse response, bool showSignedData)
        {
            var sb = new StringBuilder();
            sb.Append("IsSuccess: ").Append(response.IsSuccess);

            if (StringUtil.NotNullOrEmpty(response.StatusMessage))
            {
                sb.Append("; StatusMessage: ").Append(response.StatusMessage);
            }

            sb.Append("; Signed data length: ").Append(response.SignedData?.Length ?? 0);

            if (showSignedData && response.SignedData != null)
            {
                sb.Append("; Signed data: ").Append(response.SignedData.ToBase64());
            }

            return sb.ToString();
        }
    }
}
