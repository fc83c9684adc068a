/*
 * Signs content with a remotely held key through a client chosen at authorization. AuthorizeAsync
 * builds a client from the media type index and runs that client's own login if it has one. It
 * then signs a fixed probe request and reads the signer certificate from the result. Only when all
 * of that succeeds is the client stored, which is what IsAuthorized checks. Both SignAsync
 * overloads forward to the stored client and register a linked cancellation source in a shared
 * dictionary while they run, and Reset drops the client and cancels every registered source.
 */
using FenreNia.Integration.OperationResult;
using FenreNia.Sign.CloudSign.DepositSign;
using FenreNia.Sign.CloudSign.VchasnoCap;
using FenreNia.Sign.Data;
using FenreNia.Utils;
using FenreNia.Utils.SignUtil;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FenreNia.Sign.CloudSign
{
    /// <summary>
    /// Provider to work with cloud keys.
    /// </summary>
    public class CloudSignProvider : ISignProvider
    {
        #region Private properties
        protected readonly ILogger Logger;
        /// <summary>
        /// Cloud sign client.
        /// </summary>
        protected ICloudSignClient CloudSignClient = null;
        /// <summary>
        /// Check is lib initialized.
        /// </summary>
        protected bool IsInitialized => IEUSignCP.IsInitialized();
        /// <summary>
        /// Map cancelable sign operations
        /// </summary>
        protected readonly ConcurrentDictionary<Guid, CancellationTokenSource> SignCancellationTokenSources = new ConcurrentDictionary<Guid, CancellationTokenSource>();
        /// <summary>
        /// Fixed probe request, shared by all instances and signed during authorization; its
        /// signature is used only to extract the signer certificate.
        /// </summary>
        private static SignContentRequest AuthRequest = new SignContentRequest()
        {
            Description = "Авторизація TelreRo Signer",
            ContentToSign = StringUtil.ToUtf8Bytes("FenreNia"),
        };
        #endregion

        #region Public properties
        /// <summary>
        /// A client is stored only at the end of a fully successful authorization, so a non-null
        /// client also means CertificateInfo has been read.
        /// </summary>
        public bool IsAuthorized => CloudSignClient != null;
        /// <summary>
        /// Get authorization status.
        /// </summary>
        public string AuthorizationStatus { get; private set; }
        /// <summary>
        /// Get key certificate info.
        /// </summary>
        public CertificateInfo CertificateInfo { get; private set; }
        #endregion

        #region Constructors
        public CloudSignProvider(ILogger logger = null)
        {
            // Falls back to a named NLog logger when none is passed in.
            Logger = logger ?? LogManager.GetLogger("Sign.CloudSignProvider");
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Authorize user.
        /// </summary>
        /// <param name="authData">Auth data.</param>
        /// <param name="token">Cancellation token for operation.</param>
        /// <returns>Task awaiter.</returns>
        /// <exception cref="ArgumentNullException">Throw if data is null.</exception>
        /// <exception cref="InvalidOperationException">Throw if data is invalid.</exception>
        /// <exception cref="NotSupportedException">Throw if use wrong device provider.</exception>
        public async Task AuthorizeAsync(SignProviderAuthData authData, CancellationToken token = default)
        {
            if (authData == null)
            {
                throw new ArgumentNullException(nameof(authData));
            }
            if (authData.MediaTypeInfo == null)
            {
                throw new InvalidOperationException($"{nameof(authData.MediaTypeInfo)} is required");
            }
            if (authData.MediaTypeInfo.IsCloud == false)
            {
                throw new NotSupportedException("Only cloud key is supported!");
            }
            try
            {
                // Without the initialized library the certificate cannot be extracted, so the call
                // ends here with a status and leaves any current authorization in place.
                if (IsInitialized == false)
                {
                    AuthorizationStatus = "Бібліотеку не ініціалізовано";
                    return;
                }
                // The previous session is dropped before the new attempt, so if the new attempt
                // then fails the provider stays unauthorized.
                if (IsAuthorized)
                {
                    Reset();
                }
                Logger.Trace($"Зчитування сертифікату для даних: {authData}");
                ICloudSignClient cloudSignClient = null;
                // TypeIndex is compared against CloudMediaType values; an index matching none of
                // the three branches leaves the client null and is reported as not implemented.
                if (authData.MediaTypeInfo.TypeIndex == (int)CloudMediaType.VchasnoCap)
                {
                    // A non-empty password selects the session-based client; otherwise the client
                    // is built from the client id alone.
                    if (authData.Password.NotNullOrEmpty())
                    {
                        cloudSignClient = new VchasnoApiClientWithSession(authData.ClientId, authData.Password);
                    }
                    else
                    {
                        cloudSignClient = new VchasnoApiClient(authData.ClientId);
                    }
                }
                else if (authData.MediaTypeInfo.TypeIndex == (int)CloudMediaType.DepositSign_SignServer)
                {
                    cloudSignClient = new DepositSignBySignServerApiClient(authData.ClientId);
                }
                else if (authData.MediaTypeInfo.TypeIndex == (int)CloudMediaType.DepositSign_KeyToken)
                {
                    cloudSignClient = new DepositSignByKeyTokenApiClient(authData.ClientId, authData.Password);
                }
                if (cloudSignClient == null)
                {
                    AuthorizationStatus = "Тип хмарного носія не реалізовано!";
                    return;
                }
                // Clients that need a separate login do it here before signing; a failed login's
                // message becomes the status and nothing is stored.
                if (cloudSignClient is ICloudSignClientWithAuth cloudSignClientWithAuth)
                {
                    OperationResultInfo operationResult = await cloudSignClientWithAuth.AuthorizeAsync(token);
                    if (operationResult.IsSuccessful == false)
                    {
                        AuthorizationStatus = operationResult.StatusMessage;
                        return;
                    }
                }
                // Signing the probe request shows the key can sign and yields signed data that
                // carries the signer certificate.
                SignedContentResponse signed = await cloudSignClient.SignAsync(AuthRequest, token);
                if (signed.IsSuccess == false)
                {
                    AuthorizationStatus = signed.StatusMessage;
                    return;
                }
                int result = IEUSignCP.GetCertificateFromSignedData(0, signed.SignedData, out var info, out byte[] _);
                // Any result other than EU_ERROR_NONE is turned into the library's error text as
                // the status.
                if (result != IEUSignCP.EU_ERROR_NONE)
                {
                    AuthorizationStatus = IEUSignCP.GetErrorDesc(result);
                    return;
                }
                // State is changed only here, after every check has passed; setting the client is
                // what makes IsAuthorized true.
                CloudSignClient = cloudSignClient;
                CertificateInfo = CertificateInfo.CreateFrom(info);
                AuthorizationStatus = "Авторизовано";
            }
            catch (Exception ex)
            {
                // Exceptions are logged but not rethrown. Their message becomes the status.
                AuthorizationStatus = ex.Message;
                Logger.Error(ex);
            }
            finally
            {
                // Runs on every exit path, including the early returns, so each outcome's status
                // is traced.
                Logger.Trace(AuthorizationStatus);
            }
        }
        /// <summary>
        /// Sign content.
        /// </summary>
        /// <param name="request">Request data to sign.</param>
        /// <param name="token">Cancellation token for operation.</param>
        /// <returns>Signed content response.</returns>
        public async Task<SignedContentResponse> SignAsync(SignContentRequest request, CancellationToken token = default)
        {
            // Each call gets its own id and a source linked to the caller's token, so either the
            // caller or Reset can cancel it.
            Guid operationGuid = Guid.NewGuid();
            CancellationTokenSource newSource = CancellationTokenSource.CreateLinkedTokenSource(token);
            SignCancellationTokenSources.TryAdd(operationGuid, newSource);
            try
            {
                // Exceptions from the client, including cancellation, are logged and turned into
                // an error response instead of being thrown.
                return await CloudSignClient.SignAsync(request, newSource.Token);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return SignedContentResponse.FromError(OperationResultInfo.CreateError(ex));
            }
            finally
            {
                // The entry is removed and the source disposed whatever the outcome, so the
                // dictionary holds only calls still running; removal after Reset has cleared the
                // dictionary just finds nothing.
                SignCancellationTokenSources.TryRemove(operationGuid, out CancellationTokenSource _);
                newSource.Dispose();
            }
        }
        /// <summary>
        /// Sign content.
        /// </summary>
        /// <param name="requests">Requests data to sign.</param>
        /// <param name="token">Cancellation token for operation.</param>
        /// <returns>Signed content responses.</returns>
        public async Task<SignedContentResponse[]> SignAsync(SignContentRequest[] requests, CancellationToken token = default)
        {
            Guid operationGuid = Guid.NewGuid();
            CancellationTokenSource newCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
            SignCancellationTokenSources.TryAdd(operationGuid, newCancellationTokenSource);
            try
            {
                // Same registration and cleanup as the single-request overload, with the whole
                // batch passed to the client in one call.
                return await CloudSignClient.SignAsync(requests, newCancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                OperationResultInfo error = OperationResultInfo.CreateError(ex);
                // On failure every request gets the same error, so the result length still matches
                // the input; for example, 3 requests give 3 error responses that share one
                // OperationResultInfo.
                return Enumerable.Range(0, requests.Length).Select(_ => SignedContentResponse.FromError(error)).ToArray();
            }
            finally
            {
                SignCancellationTokenSources.TryRemove(operationGuid, out CancellationTokenSource _);
                newCancellationTokenSource.Dispose();
            }
        }
        /// <summary>
        /// Reset key.
        /// </summary>
        public void Reset()
        {
            // When not authorized, Reset does nothing at all, including no cancellation of
            // registered sources.
            if (IsAuthorized)
            {
                try
                {
                    CloudSignClient = null;
                    CertificateInfo = null;
                    // A snapshot of the sources is taken and the dictionary cleared first, so the
                    // loop runs over a fixed list while running calls remove their own entries.
                    var tokenSource = SignCancellationTokenSources.Values.ToList();
                    SignCancellationTokenSources.Clear();
                    foreach (CancellationTokenSource source in tokenSource)
                    {
                        // Cancelling signals the linked token that was handed to each pending
                        // client call.
                        source.Cancel();
                        source.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }
        #endregion
    }
}
