using FenreNia.Integration.OperationResult;
using FenreNia.Utils;
using System.Text;

namespace FenreNia.Sign.Data
{
    public static class SignContentRequestUtil
    {
        public static string ToLogString(this SignContentRequest request, bool showContent)
        {
            var sb = new StringBuilder();
            sb.Append("Description: ").Append(request.Description ?? "[null]")
              .Append("; Mode: ").Append(request.Mode)
              .Append("; Content length: ").Append(request.ContentToSign?.Length ?? 0);

            if (showContent && request.ContentToSign != null)
            {
                sb.Append("; Content: ").Append(request.ContentToSign.ToBase64());
            }

            return sb.ToString();
        }

        /// <summary>
        /// The library's hash of the content, as the cloud services sign it.
        /// </summary>
        public static OperationResultScalar<string> GetDataHashBase64String(SignContentRequest request)
        {
            if (request.ContentToSign == null || request.ContentToSign.Length == 0)
            {
                return OperationResultScalar<string>.CreateError("Немає даних для підпису");
            }

            int result = IEUSignCP.HashData(request.ContentToSign, out byte[] hash);
            if (result != IEUSignCP.EU_ERROR_NONE)
            {
                return OperationResultScalar<string>.CreateEUSignError(result);
            }

            return OperationResultScalar<string>.CreateSuccessful(hash.ToBase64());
        }

        /// <summary>
        /// Puts the request's content into a signature made over its hash, giving an attached
        /// signature with the same signer and signed attributes.
        /// </summary>
        public static OperationResultScalar<byte[]> ReplaceHashWithDataInSignature(SignContentRequest request, string signatureBase64)
        {
            OperationResultScalar<byte[]> signature = DecodeBase64(signatureBase64);
            if (!signature.IsSuccessful)
            {
                return signature;
            }

            int result = IEUSignCP.CreateSignedData(request.ContentToSign, signature.Value, out byte[] signedData);
            if (result != IEUSignCP.EU_ERROR_NONE)
            {
                return OperationResultScalar<byte[]>.CreateEUSignError(result);
            }

            return OperationResultScalar<byte[]>.CreateSuccessful(signedData);
        }

        public static OperationResultScalar<byte[]> DecodeBase64(string base64)
        {
            int result = IEUSignCP.BASE64Decode(base64, out byte[] data);
            if (result != IEUSignCP.EU_ERROR_NONE)
            {
                return OperationResultScalar<byte[]>.CreateEUSignError(result);
            }

            return OperationResultScalar<byte[]>.CreateSuccessful(data);
        }
    }
}
