/*
 * Common surface for signing back ends: authorize with SignProviderAuthData, expose status and
 * certificate, sign one request or a batch, plus a Reset call.
 */
using FenreNia.Sign.Data;
using System.Threading;
using System.Threading.Tasks;

namespace FenreNia.Sign
{
    public interface ISignProvider
    {
        /// <summary>
        /// Lets callers check authorization before calling SignAsync.
        /// </summary>
        bool IsAuthorized { get; }
        string AuthorizationStatus { get; }

        Task AuthorizeAsync(
            SignProviderAuthData authData, 
            CancellationToken token = default);

        CertificateInfo CertificateInfo { get; }

        Task<SignedContentResponse> SignAsync(
            SignContentRequest request,
            CancellationToken token = default);

        Task<SignedContentResponse[]> SignAsync(
            SignContentRequest[] requests,
            CancellationToken token = default);

        void Reset();
    }
}
