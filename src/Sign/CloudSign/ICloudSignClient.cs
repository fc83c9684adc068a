/*
 * Contract for cloud signers that sign one request or a batch, plus a variant adding an explicit
 * authorization call that reports its outcome as OperationResultInfo.
 */
using FenreNia.Integration.OperationResult;
using FenreNia.Sign.Data;
using System.Threading;
using System.Threading.Tasks;

namespace FenreNia.Sign.CloudSign
{
    public interface ICloudSignClient
    {
        Task<SignedContentResponse> SignAsync(SignContentRequest request, CancellationToken cancellationToken = default);
        Task<SignedContentResponse[]> SignAsync(SignContentRequest[] requests, CancellationToken cancellationToken = default);
    }

    public interface ICloudSignClientWithAuth : ICloudSignClient
    {
        Task<OperationResultInfo> AuthorizeAsync(CancellationToken cancellationToken = default);
    }
}
