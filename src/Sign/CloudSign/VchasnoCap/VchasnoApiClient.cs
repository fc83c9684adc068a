using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenreNia.Integration.ApiClient;
using FenreNia.Integration.OperationResult;
using FenreNia.Properties;
using FenreNia.Sign.CloudSign.VchasnoCap.Data.Session;
using FenreNia.Sign.Data;
using NLog;

namespace FenreNia.Sign.CloudSign.VchasnoCap
{
    /// <summary>
    /// Вчасно cloud signing without a PIN: every signing opens a session for the hashes of its
    /// requests (at most MultiSignMaxDatasCount a session), which the user confirms in the app.
    /// </summary>
    public class VchasnoApiClient : ICloudSignClient
    {
        private const string API_URL = "https://cap.vchasno.ua/api/v1/";

        protected readonly ApiClient ApiClient;
        protected readonly string ClientId;
        protected readonly ILogger Logger;

        public VchasnoApiClient(string clientId, ILogger logger = null)
        {
            Logger = logger ?? LogManager.GetLogger("Integration.VchasnoCap");
            ClientId = clientId;
            ApiClient = new ApiClient(Environment.GetEnvironmentVariable("FENRENIA_VCHASNO_URL") ?? API_URL, Logger);
        }

        public async Task<SignedContentResponse> SignAsync(SignContentRequest request, CancellationToken cancellationToken = default)
        {
            return (await SignAsync(new[] { request }, cancellationToken))[0];
        }

        public async Task<SignedContentResponse[]> SignAsync(SignContentRequest[] requests, CancellationToken cancellationToken = default)
        {
            var results = new SignedContentResponse[requests.Length];
            for (int start = 0; start < requests.Length; start += CloudSignConstants.MultiSignMaxDatasCount)
            {
                SignContentRequest[] part = requests.Skip(start).Take(CloudSignConstants.MultiSignMaxDatasCount).ToArray();
                (await SignPartAsync(part, cancellationToken)).CopyTo(results, start);
            }

            return results;
        }

        /// <summary>
        /// Requests whose hashing fails keep their own error and are not sent.
        /// </summary>
        private async Task<SignedContentResponse[]> SignPartAsync(SignContentRequest[] requests, CancellationToken cancellationToken)
        {
            var results = new SignedContentResponse[requests.Length];
            var hashes = new List<string>();
            var indexes = new List<int>();
            for (int i = 0; i < requests.Length; i++)
            {
                OperationResultScalar<string> hashResult = SignContentRequestUtil.GetDataHashBase64String(requests[i]);
                if (hashResult.IsSuccessful)
                {
                    hashes.Add(hashResult.Value);
                    indexes.Add(i);
                }
                else
                {
                    results[i] = SignedContentResponse.FromError(hashResult);
                }
            }

            if (hashes.Count == 0)
            {
                return results;
            }

            string description = requests[indexes[0]].Description ?? CloudSignConstants.DefaultDataDescription;
            OperationResultScalar<List<string>> signatures = await SignHashesAsync(hashes, description, cancellationToken);
            for (int k = 0; k < indexes.Count; k++)
            {
                SignContentRequest request = requests[indexes[k]];
                if (!signatures.IsSuccessful)
                {
                    results[indexes[k]] = SignedContentResponse.FromError(signatures);
                }
                else if (request.Mode == SignMode.Full)
                {
                    results[indexes[k]] = SignedContentResponse.From(SignContentRequestUtil.ReplaceHashWithDataInSignature(request, signatures.Value[k]));
                }
                else if (request.Mode == SignMode.SignOnly)
                {
                    results[indexes[k]] = SignedContentResponse.From(SignContentRequestUtil.DecodeBase64(signatures.Value[k]));
                }
                else
                {
                    results[indexes[k]] = SignedContentResponse.FromError(OperationResultInfo.CreateError($"Sign mode {request.Mode} is not implemented"));
                }
            }

            return results;
        }

        /// <summary>
        /// Opens a session for the hashes and waits until the user confirms it in the app.
        /// </summary>
        private protected virtual async Task<OperationResultScalar<List<string>>> SignHashesAsync(List<string> hashes, string description, CancellationToken cancellationToken)
        {
            var sessionRequest = new VchasnoCapSessionRequest { clientId = ClientId, description = description, hashes = hashes };
            OperationResultScalar<VchasnoCapSession> created = await ApiClient.PostAsync<VchasnoCapSession>("sessions", sessionRequest);
            if (!created.IsSuccessful)
            {
                return OperationResultScalar<List<string>>.CreateError(created);
            }

            OperationResultScalar<VchasnoCapSession> session = await WaitForSessionAsync(created.Value, VchasnoCapSessionStatus.provided, cancellationToken);
            if (!session.IsSuccessful)
            {
                return OperationResultScalar<List<string>>.CreateError(session);
            }

            return OperationResultScalar<List<string>>.CreateSuccessful(session.Value.signatures);
        }

        /// <summary>
        /// Checks the session every CheckDelayMs while it is at init, for StatusCheckDurationTicks
        /// at most; cancellation stops the wait.
        /// </summary>
        private protected async Task<OperationResultScalar<VchasnoCapSession>> WaitForSessionAsync(VchasnoCapSession session, VchasnoCapSessionStatus awaitedStatus, CancellationToken cancellationToken)
        {
            DateTime checkEndTime = DateTime.UtcNow.AddTicks(CloudSignConstants.StatusCheckDurationTicks);
            while (session.status == VchasnoCapSessionStatus.init)
            {
                if (DateTime.UtcNow > checkEndTime)
                {
                    return OperationResultScalar<VchasnoCapSession>.CreateError("Вчасно: Перевищено ліміт очікування");
                }

                try
                {
                    await Task.Delay(CloudSignConstants.CheckDelayMs, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    return OperationResultScalar<VchasnoCapSession>.CreateError(Resources.ErrorMessage_OperationCancelledByUser);
                }

                OperationResultScalar<VchasnoCapSession> result = await ApiClient.GetScalarAsync<VchasnoCapSession>($"sessions/{session.id}");
                if (!result.IsSuccessful)
                {
                    return result;
                }

                session = result.Value;
            }

            return CheckStatus(session, awaitedStatus);
        }

        private protected static OperationResultScalar<VchasnoCapSession> CheckStatus(VchasnoCapSession session, VchasnoCapSessionStatus awaitedStatus)
        {
            if (session.status == awaitedStatus)
            {
                return OperationResultScalar<VchasnoCapSession>.CreateSuccessful(session);
            }

            switch (session.status)
            {
                case VchasnoCapSessionStatus.canceled:
                    return OperationResultScalar<VchasnoCapSession>.CreateError("Вчасно: Операцію відхилено в застосунку");
                case VchasnoCapSessionStatus.expired:
                    return OperationResultScalar<VchasnoCapSession>.CreateError("Вчасно: Час сесії вичерпано");
                default:
                    return OperationResultScalar<VchasnoCapSession>.CreateError($"Вчасно: {session.message ?? session.status.ToString()}");
            }
        }
    }
}
