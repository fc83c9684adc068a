using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FenreNia.Integration.OperationResult;
using FenreNia.Sign.CloudSign.VchasnoCap.Data.Session;
using NLog;

namespace FenreNia.Sign.CloudSign.VchasnoCap
{
    /// <summary>
    /// Вчасно cloud signing with the key's PIN: authorization opens a session with the key id and
    /// PIN, and signing goes through it without confirmation in the app.
    /// </summary>
    public class VchasnoApiClientWithSession : VchasnoApiClient, ICloudSignClientWithAuth
    {
        protected readonly string Pin;
        private VchasnoCapSession _session;

        public VchasnoApiClientWithSession(string clientId, string pin, ILogger logger = null)
            : base(clientId, logger)
        {
            Pin = pin;
        }

        /// <summary>
        /// A failed session (a wrong PIN) fails with the service's message.
        /// </summary>
        public async Task<OperationResultInfo> AuthorizeAsync(CancellationToken cancellationToken = default)
        {
            var sessionRequest = new VchasnoCapSessionRequest { clientId = ClientId, pin = Pin, description = CloudSignConstants.DefaultDataDescription };
            OperationResultScalar<VchasnoCapSession> created = await ApiClient.PostAsync<VchasnoCapSession>("sessions", sessionRequest);
            if (!created.IsSuccessful)
            {
                return OperationResultInfo.CreateError(created);
            }

            OperationResultScalar<VchasnoCapSession> session = await WaitForSessionAsync(created.Value, VchasnoCapSessionStatus.ready, cancellationToken);
            if (!session.IsSuccessful)
            {
                return OperationResultInfo.CreateError(session);
            }

            _session = session.Value;
            return OperationResultInfo.CreateSuccessful();
        }

        private protected override async Task<OperationResultScalar<List<string>>> SignHashesAsync(List<string> hashes, string description, CancellationToken cancellationToken)
        {
            if (_session == null)
            {
                return OperationResultScalar<List<string>>.CreateError("Вчасно: Сесію не відкрито");
            }

            var signRequest = new VchasnoCapSessionRequest { description = description, hashes = hashes };
            OperationResultScalar<VchasnoCapSession> signed = await ApiClient.PostAsync<VchasnoCapSession>($"sessions/{_session.id}/sign", signRequest);
            if (!signed.IsSuccessful)
            {
                return OperationResultScalar<List<string>>.CreateError(signed);
            }

            OperationResultScalar<VchasnoCapSession> provided = CheckStatus(signed.Value, VchasnoCapSessionStatus.provided);
            if (!provided.IsSuccessful)
            {
                return OperationResultScalar<List<string>>.CreateError(provided);
            }

            return OperationResultScalar<List<string>>.CreateSuccessful(provided.Value.signatures);
        }
    }
}
