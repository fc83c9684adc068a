/*
 * Signs data through the DepositSign sign server. Every call goes through PerformOperationAsync.
 * It fetches the server's two certificates once and keeps a crypto session built from the second
 * one. It encrypts the request with that session and posts it with client auth data. It then
 * decrypts the reply, verifies the signed container inside it and deserializes the unsigned JSON.
 * InternalSignAsync chains acquire-operation-id, sign, polling of sign-status until a final
 * status, deadline or cancel, and release-operation-id in a finally block. The two SignAsync
 * overloads hash the input locally, build requests with CreateBaseRequest and turn returned
 * signatures into signed content according to SignMode. The certificates and the session are kept
 * per instance and reused across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FenreNia.Integration.ApiClient;
using FenreNia.Integration.OperationResult;
using FenreNia.Properties;
using FenreNia.Sign.CloudSign.DepositSign.Data.Common;
using FenreNia.Sign.CloudSign.DepositSign.Data.OperationAcquire;
using FenreNia.Sign.CloudSign.DepositSign.Data.OperationRelease;
using FenreNia.Sign.CloudSign.DepositSign.Data.OperationStatus;
using FenreNia.Sign.CloudSign.DepositSign.Data.Sign;
using FenreNia.Sign.CloudSign.DepositSign.Util;
using FenreNia.Sign.Data;
using FenreNia.Utils;
using NLog;

namespace FenreNia.Sign.CloudSign.DepositSign
{
    /// <summary>
    /// Інтеграція з депозитсайн, через сервер підпису
    /// https://depositsign.com/specifications.html#sign-server
    /// https://depositsign.com/#demo-sign-server
    /// </summary>
    public class DepositSignBySignServerApiClient : ICloudSignClient
    {
        /// <summary>
        /// Fallback base address, used only when the FENRENIA_DEPOSITSIGN_SIGN_SERVER_URL
        /// environment variable is unset; operation names such as "sign" are passed to ApiClient
        /// with this base.
        /// </summary>
        private const string API_URL = @"https://depositsign.com/api/v1/TelreRo/sign-server/";

        /// <summary>
        /// Decoded bytes of the first server certificate. Both certificate fields stay null until
        /// EnsureCertificatesAsync succeeds, and after that they are not fetched again.
        /// </summary>
        private byte[] _keyAgreement;
        /// <summary>
        /// Decoded bytes of the second server certificate; EnsureSessionAsync builds the crypto
        /// session from these bytes.
        /// </summary>
        private byte[] _digitalSignature;

        /// <summary>
        /// Session that encrypts requests and decrypts replies. EnsureSessionAsync recreates it
        /// when it is null or no longer valid.
        /// </summary>
        private EUSignCPSession _session;

        protected readonly ApiClient ApiClient;
        /// <summary>
        /// Sent as clientId in the acquire, status and release requests and in every sign request.
        /// </summary>
        protected readonly string PhoneNumber;
        protected readonly ILogger Logger;

        /// <summary>
        /// The crypto library is initialized before anything else, so construction throws
        /// ApplicationException if it cannot start. No network call happens until the first
        /// operation.
        /// </summary>
        public DepositSignBySignServerApiClient(string phoneNumber, ILogger logger = null)
        {
            InitializeCryptoLib();

            // Without a supplied logger, a named NLog logger is used for this integration.
            Logger = logger ?? LogManager.GetLogger("Integration.DepositSign.SignServer");
            // The environment variable, when set, overrides the built-in base address.
            ApiClient = new ApiClient(Environment.GetEnvironmentVariable("FENRENIA_DEPOSITSIGN_SIGN_SERVER_URL") ?? API_URL, Logger);
            PhoneNumber = phoneNumber;
        }

        /// <summary>
        /// The library state is process-wide, so initialization is skipped when it already
        /// happened; this lets several clients be constructed.
        /// </summary>
        private void InitializeCryptoLib()
        {
            if (IEUSignCP.IsInitialized())
            {
                return;
            }

            // Any code other than EU_ERROR_NONE is a failure and is turned into an exception
            // carrying the library's own error text.
            int res = IEUSignCP.Initialize();
            if (res != IEUSignCP.EU_ERROR_NONE)
            {
                throw new ApplicationException(IEUSignCP.GetErrorDesc(res));
            }
        }

        /// <summary>
        /// Returns success at once when both certificates are already held. Otherwise it fetches
        /// them from get-certificates. A failed call, a missing array or an array with fewer than
        /// two entries returns an error and leaves the cached state as it was.
        /// </summary>
        private async Task<OperationResultInfo> EnsureCertificatesAsync()
        {
            if (_keyAgreement != null && _digitalSignature != null)
            {
                return OperationResultInfo.CreateSuccessful();
            }

            OperationResultScalar<DepositSignCertificatesResponse> response =
                await ApiClient.GetScalarAsync<DepositSignCertificatesResponse>("get-certificates");

            if (!response.IsSuccessful)
            {
                return OperationResultInfo.CreateError(response);
            }

            // Two entries are required because indexes 0 and 1 are read below; for example, a
            // reply with one certificate fails here.
            if ((response.Value.certificates == null) || (response.Value.certificates.Length < 2))
            {
                return OperationResultInfo.CreateError("DepositSign: Сервер повернув некоректну відповідь (certificates)");
            }

            // Первый сертифікат - ключа шифрования, второй - ключ подписи
            string keyAgreementBase64 = response.Value.certificates[0];
            // The cached path needs both fields to be non-null, so a run that sets only
            // _keyAgreement fetches again on the next call.
            _keyAgreement = StringUtil.FromBase64(keyAgreementBase64);

            string digitalSignatureBase64 = response.Value.certificates[1];
            _digitalSignature = StringUtil.FromBase64(digitalSignatureBase64);

            return OperationResultInfo.CreateSuccessful();
        }

        /// <summary>
        /// Certificates must be in place first, because the session is created from
        /// _digitalSignature. An existing session is reused while IsValid reports true.
        /// </summary>
        private async Task<OperationResultInfo> EnsureSessionAsync()
        {
            OperationResultInfo certificationResult = await EnsureCertificatesAsync();
            if (!certificationResult.IsSuccessful)
            {
                return certificationResult;
            }

            if ((_session == null) || (!_session.IsValid()))
            {
                // The old session is destroyed before it is replaced, so only one session is held
                // at a time.
                _session?.Destroy();

                OperationResultScalar<EUSignCPSession> sessionResult = EUSignCPSession.Create(_digitalSignature);
                if (!sessionResult.IsSuccessful)
                {
                    // The field is cleared so the next call tries to create a session again
                    // instead of using the destroyed one.
                    _session = null;
                    return OperationResultInfo.CreateError(sessionResult);
                }

                _session = sessionResult.Value;
            }

            return OperationResultInfo.CreateSuccessful();
        }

        /// <summary>
        /// Runs one encrypted round trip for the named operation and returns the decrypted,
        /// verified reply as TResponse. Any exception is caught and returned as an error result, so
        /// callers get a result rather than a throw.
        /// </summary>
        protected async Task<OperationResultScalar<TResponse>> PerformOperationAsync<TRequest, TResponse>(string operation, TRequest request)
            where TResponse : class
        {
            try
            {
                OperationResultInfo sessionResult = await EnsureSessionAsync();
                if (!sessionResult.IsSuccessful)
                {
                    return OperationResultScalar<TResponse>.CreateError(sessionResult);
                }

                // The session's client data goes into authData next to the encrypted request.
                OperationResultScalar<string> clientDataResult = _session.GetClientDataBase64();
                if (!clientDataResult.IsSuccessful)
                {
                    return OperationResultScalar<TResponse>.CreateError(clientDataResult);
                }

                // The request object is encrypted with the current session into a base64 string
                // for encryptedData.
                OperationResultScalar<string> encryptedRequestResult = _session.EncryptObjectToBase64(request);
                if (!encryptedRequestResult.IsSuccessful)
                {
                    return OperationResultScalar<TResponse>.CreateError(encryptedRequestResult);
                }

                DepositSignEncryptedDataRequest encryptedRequest = new DepositSignEncryptedDataRequest
                {
                    authData = clientDataResult.Value,
                    encryptedData = encryptedRequestResult.Value
                };

                // The HTTP call itself; transport or HTTP failures surface as an unsuccessful
                // result here.
                OperationResultScalar<DepositSignEncryptedDataResponse> encryptedResult =
                    await ApiClient.PostAsync<DepositSignEncryptedDataResponse>(operation, encryptedRequest);

                if (!encryptedResult.IsSuccessful)
                {
                    return OperationResultScalar<TResponse>.CreateError(encryptedResult);
                }

                // errorCode - код ошибки. Типы ошибок:
                // 1 - bad request;
                // 2 - message not found;
                // 3 - authentication;
                // 4 - internal service error;
                // 5 - decrypt/encrypt;
                // 6 - authorization;
                // 7 - bad certificate.

                if (encryptedResult.Value.errorCode > 0)
                {
                    // Only a positive errorCode stops here, and the encrypted payload is then not
                    // decrypted. The text is the server's message, or a message looked up from the
                    // code.
                    string errorMessage = DepositSignResponseUtil.GetErrorMessage(encryptedResult.Value);
                    return OperationResultScalar<TResponse>.CreateError($"DepositSign: {errorMessage}");
                }

                // The decrypted payload holds signedData, a base64 signed container whose embedded
                // content is the actual JSON reply.
                OperationResultScalar<DepositSignSignedData> dataResult =
                    _session.DecryptObjectFromBase64<DepositSignSignedData>(encryptedResult.Value.encryptedData);

                if (!dataResult.IsSuccessful)
                {
                    return OperationResultScalar<TResponse>.CreateError(dataResult);
                }

                // The library's own base64 decoder is used, and its error code is mapped with
                // CreateEUSignError.
                int decodeResult = IEUSignCP.BASE64Decode(dataResult.Value.signedData, out byte[] signedData);

                if (decodeResult != IEUSignCP.EU_ERROR_NONE)
                {
                    return OperationResultScalar<TResponse>.CreateEUSignError(decodeResult);
                }

                // Verifying the signed container checks its signature and returns the embedded
                // data. These unsigned bytes are what gets deserialized, so a reply that fails
                // verification is never used.
                int verifyResult = IEUSignCP.VerifyDataInternal(signedData, out byte[] unsignedData,
                    out IEUSignCP.EU_SIGN_INFO signInfo);

                if (verifyResult != IEUSignCP.EU_ERROR_NONE)
                {
                    return OperationResultScalar<TResponse>.CreateEUSignError(verifyResult);
                }

                // The reply is logged at trace level as base64, not as text.
                Logger.Trace($"Operation unsigned response: {StringUtil.ToBase64(unsignedData)}");

                // No serializer options are passed, so default System.Text.Json matching applies:
                // property names must match TResponse exactly, including case.
                return OperationResultScalar<TResponse>
                    .CreateSuccessful(JsonSerializer.Deserialize<TResponse>(unsignedData));
            }
            catch (Exception ex)
            {
                // Failures from decryption, verification or deserialization all end here as an
                // error result.
                return OperationResultScalar<TResponse>.CreateError(ex);
            }
        }

        /// <summary>
        /// Signs one content item. It hashes the content locally, runs one single-sign operation
        /// and converts the returned signature according to Mode. A null request throws, and every
        /// other failure comes back as an unsuccessful SignedContentResponse.
        /// </summary>
        public async Task<SignedContentResponse> SignAsync(SignContentRequest signRequest, CancellationToken cancellationToken = default)
        {
            if (signRequest == null)
            {
                throw new ArgumentNullException(nameof(signRequest));
            }

            // The hash is computed before any server call, so a hashing failure sends nothing.
            OperationResultScalar<string> hashBase64Result = SignContentRequestUtil.GetDataHashBase64String(signRequest);
            if (!hashBase64Result.IsSuccessful)
            {
                return SignedContentResponse.From(OperationResultScalar<byte[]>.CreateError(hashBase64Result));
            }

            DepositSignSingleSignRequest singleSignRequest = CreateBaseRequest<DepositSignSingleSignRequest>();
            // The description is shown to the user when they confirm; a default is used when the
            // caller gives none.
            singleSignRequest.operationDescription = signRequest.Description ?? CloudSignConstants.DefaultDataDescription;
            singleSignRequest.hash = hashBase64Result.Value;

            // Covers acquire, sign, status polling and release; the reply is the final status that
            // carries the signature.
            OperationResultScalar<DepositSignSingleSignOperationStatusResponse> result =
                await InternalSignAsync<DepositSignSingleSignRequest, DepositSignSingleSignOperationStatusResponse>(singleSignRequest, cancellationToken);

            if (!result.IsSuccessful)
            {
                return SignedContentResponse.From(OperationResultScalar<byte[]>.CreateError(result));
            }

            // A cancel raised after the operation succeeded still discards the signature.
            if (cancellationToken.IsCancellationRequested)
            {
                return SignedContentResponse.From(
                    OperationResultScalar<byte[]>.CreateError(Resources.ErrorMessage_OperationCancelledByUser));
            }

            string signatureBase64 = result.Value.signature;
            OperationResultScalar<byte[]> signedContentResult;
            // Full puts the original data in place of the hash inside the
            // signature. SignOnly returns the signature bytes as received. Any other mode is an
            // error.
            if (signRequest.Mode == SignMode.Full)
            {
                signedContentResult = SignContentRequestUtil.ReplaceHashWithDataInSignature(signRequest, signatureBase64);
            }
            else if (signRequest.Mode == SignMode.SignOnly)
            {
                signedContentResult = SignContentRequestUtil.DecodeBase64(signatureBase64);
            }
            else
            {
                signedContentResult = OperationResultScalar<byte[]>.CreateError($"Sign mode {signRequest.Mode} is not implemented");
            }

            return SignedContentResponse.From(signedContentResult);
        }

        /// <summary>
        /// Signs many items in one server operation. It checks the count first, and 0 or 1 items
        /// take short paths. For two or more items, equal hashes are sent once, and each returned
        /// signature is copied to every input index that produced that hash.
        /// </summary>
        public async Task<SignedContentResponse[]> SignAsync(SignContentRequest[] signRequests, CancellationToken cancellationToken = default)
        {
            if (signRequests == null)
            {
                throw new ArgumentNullException(nameof(signRequests));
            }

            // An array that is too long throws before any hashing or network call.
            if (signRequests.Length > CloudSignConstants.MultiSignMaxDatasCount)
            {
                throw new ArgumentException($"{nameof(signRequests)} maximum length is {CloudSignConstants.MultiSignMaxDatasCount} items!", nameof(signRequests));
            }

            SignedContentResponse[] results = new SignedContentResponse[signRequests.Length];

            if (signRequests.Length == 0)
            {
                return new SignedContentResponse[0];
            }

            // One item takes the single-sign path, so that path's Mode handling applies, including
            // the error for unimplemented modes.
            if (signRequests.Length == 1)
            {
                results[0] = await SignAsync(signRequests[0], cancellationToken);
                return results;
            }

            // Maps each hash to the input indexes that produced it. For example, if items 0 and 2
            // hash to H and item 1 hashes to K, the map is H: [0, 2] and K: [1], and only H and K
            // are sent.
            var hashIndexes = new Dictionary<string, List<int>>();
            var multiSignRequest = CreateBaseRequest<DepositSignMultiSignRequest>();
            for (int i = 0; i < signRequests.Length; i++)
            {
                SignContentRequest item = signRequests[i];
                OperationResultScalar<string> hashResult = SignContentRequestUtil.GetDataHashBase64String(item);
                if (hashResult.IsSuccessful)
                {
                    string hash = hashResult.Value;
                    if (!hashIndexes.ContainsKey(hash))
                    {
                        hashIndexes[hash] = new List<int>();
                    }

                    hashIndexes[hashResult.Value].Add(i);
                    // hashes and operationDescriptions grow together, giving one description per
                    // unique hash. The description comes from the first item with that hash.
                    if (!multiSignRequest.hashes.Contains(hash))
                    {
                        multiSignRequest.hashes.Add(hashResult.Value);
                        multiSignRequest.operationDescriptions.Add(item.Description ?? CloudSignConstants.DefaultDataDescription);
                    }

                    // Placeholder result for an item that is waiting on the server. It stays in
                    // place if the server returns no entry for that hash.
                    results[i] = new SignedContentResponse { IsSuccess = false, StatusMessage = "Не оброблено" };
                    continue;
                }

                // A hashing failure is stored for that index only. The index never enters
                // hashIndexes, so the later loops leave this error untouched.
                results[i] = SignedContentResponse.FromError(hashResult);
            }

            OperationResultScalar<DepositSignMultiSignOperationStatusResponse> result =
                await InternalSignAsync<DepositSignMultiSignRequest, DepositSignMultiSignOperationStatusResponse>(multiSignRequest, cancellationToken);

            if (!result.IsSuccessful)
            {
                // When the whole operation fails, every hashed index gets the same error, while
                // items whose hashing failed keep their own errors.
                foreach (int resultIndex in hashIndexes.SelectMany(b => b.Value))
                {
                    results[resultIndex] = SignedContentResponse.FromError(result);
                }

                return results;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                // A cancel after a successful operation marks all hashed items as cancelled and
                // drops any signatures received.
                foreach (int resultIndex in hashIndexes.SelectMany(b => b.Value))
                {
                    results[resultIndex] =
                        new SignedContentResponse { IsSuccess = false, StatusMessage = Resources.ErrorMessage_OperationCancelledByUser };
                }

                return results;
            }

            // Each server entry is matched by its hash string; entries whose hash was not sent are
            // ignored.
            foreach (DepositSignSignResult signResult in result.Value.signatures)
            {
                // The lookup is an exact string match, so the server must return the hash in the
                // same base64 form that was sent.
                if (hashIndexes.TryGetValue(signResult.hash, out var indexes))
                {
                    SignedContentResponse response;
                    // Each entry carries its own errorCode, so one hash can fail while the others
                    // succeed.
                    if (signResult.errorCode == 0)
                    {
                        // The first index for this hash supplies the mode and the data that
                        // replaces the hash inside the signature, as the single-sign path does.
                        var signRequest = signRequests.ElementAtOrDefault(indexes.First());
                        if (signRequest != null)
                        {
                            // Here SignOnly decodes the signature as received, and any other mode,
                            // including ones the single path rejects, gets the hash replaced with
                            // the data.
                            response = SignedContentResponse.From(signRequest.Mode == SignMode.SignOnly
                                ? SignContentRequestUtil.DecodeBase64(signResult.signature)
                                : SignContentRequestUtil.ReplaceHashWithDataInSignature(signRequest, signResult.signature));
                        }
                        else
                        {
                            response = new SignedContentResponse { IsSuccess = false, StatusMessage = "Упс. Щось пішло не так!" };
                        }
                    }
                    else
                    {
                        // The server's per-entry message becomes the status of every item with
                        // this hash.
                        response = new SignedContentResponse { IsSuccess = false, StatusMessage = signResult.errorMessage };
                    }
                                

                    // The same response object is stored at every index that shares the hash.
                    foreach (var index in indexes)
                    {
                        results[index] = response;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Fills the fields shared by single and multi sign requests. The time is local, formatted
        /// yyyy-MM-dd HH:mm:ss with no zone offset. operationId is left for InternalSignAsync to
        /// set, and the algorithm and format keep the base class defaults.
        /// </summary>
        private T CreateBaseRequest<T>() where T : DepositSignSignRequestBase, new()
        {
            return new T
            {
                clientId = PhoneNumber,
                originatorDescription = "TelreRo",
                time = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}",
            };
        }

        /// <summary>
        /// Runs the full server sequence for one sign request: acquire an id, submit the request,
        /// poll sign-status, then release the id. It returns the status reply only when status is 2
        /// and errorCode is 0. Every other outcome, including exceptions, becomes an error result.
        /// </summary>
        private async Task<OperationResultScalar<TOperationStatusResponse>> InternalSignAsync<TSignRequest, TOperationStatusResponse>(TSignRequest signRequest, CancellationToken cancellationToken = default)
            where TSignRequest : DepositSignSignRequestBase
            where TOperationStatusResponse : DepositSignResponseBase
        {
            // Declared outside the try block so the finally block can see whether an id needs
            // releasing.
            string operationId = null;
            try
            {
                var acquireRequest = new DepositSignAcquireOperationRequest { clientId = PhoneNumber };
                OperationResultScalar<DepositSignAcquireOperationResponse> acquireResult =
                    await PerformOperationAsync<DepositSignAcquireOperationRequest, DepositSignAcquireOperationResponse>("acquire-operation-id", acquireRequest);

                // Cancellation is checked before the acquire result, so a cancel wins over an
                // acquire error. An id acquired before the cancel is still released.
                if (cancellationToken.IsCancellationRequested)
                {
                    // acquireResult.Value may be null when the acquire call failed, hence the
                    // null-conditional access.
                    operationId = acquireResult.Value?.operationId;
                    return OperationResultScalar<TOperationStatusResponse>.CreateError(Resources.ErrorMessage_OperationCancelledByUser);
                }

                if (!acquireResult.IsSuccessful)
                {
                    return OperationResultScalar<TOperationStatusResponse>.CreateError(acquireResult);
                }

                // errorCode
                // Integer
                // Код ошибки. По умолчанию 0.Типы ошибок:
                // 1 – bad request;
                // 2 – message not found;
                // 3 – authentication;
                // 4 – internal service error;
                // 5 – decrypt/encrypt;
                // 6 – authorization; 
                // 7 – bad certificate.
                //
                // status
                // Integer
                // Статус операции.
                // 1 – обработка операции в ЦКП «Трастверс»; 
                // 2 – операция успешна;
                // 3 – операция отклонена;
                // 4 - ошибка сервера.

                if ((acquireResult.Value.errorCode != 0) || (acquireResult.Value.status == 4))
                {
                    // A nonzero errorCode or status 4 means no usable id, so nothing is released.
                    string acquireResponseErrorMessage = DepositSignResponseUtil.GetErrorMessage(acquireResult.Value);
                    return OperationResultScalar<TOperationStatusResponse>.CreateError($"DepositSign: {acquireResponseErrorMessage}");
                }

                // The id is stored before the sign call, so it is released even if signing fails
                // or throws.
                operationId = acquireResult.Value.operationId;
                signRequest.operationId = operationId;

                // The sign reply only confirms that the request was accepted. The signature itself
                // arrives in the status reply.
                OperationResultScalar<DepositSignSignResponse> signatureCreateResult =
                    await PerformOperationAsync<TSignRequest, DepositSignSignResponse>("sign", signRequest);

                if (cancellationToken.IsCancellationRequested)
                {
                    return OperationResultScalar<TOperationStatusResponse>.CreateError(Resources.ErrorMessage_OperationCancelledByUser);
                }

                if (!signatureCreateResult.IsSuccessful)
                {
                    return OperationResultScalar<TOperationStatusResponse>.CreateError(signatureCreateResult);
                }

                if ((signatureCreateResult.Value.errorCode != 0) || (signatureCreateResult.Value.status == 4))
                {
                    string signResponseErrorMessage = DepositSignResponseUtil.GetErrorMessage(signatureCreateResult.Value);
                    return OperationResultScalar<TOperationStatusResponse>.CreateError($"DepositSign: {signResponseErrorMessage}");
                }

                // The polling deadline is taken in UTC, so changes to the local clock do not
                // affect it.
                var signCheckEndTime = DateTime.UtcNow.AddTicks(CloudSignConstants.StatusCheckDurationTicks);

                OperationResultScalar<TOperationStatusResponse> operationResult;
                // Each round waits CheckDelayMs first, including before the first poll. Polling
                // goes on while calls succeed, status is below 2, the deadline has not passed and
                // no cancel was raised. The token is not passed to Task.Delay, so a cancel is
                // noticed only after the current wait and poll finish.
                do
                {
                    await Task.Delay(CloudSignConstants.CheckDelayMs);
                    var statusRequest = new DepositSignOperationStatusRequest { clientId = PhoneNumber, operationId = operationId };
                    operationResult =
                        await PerformOperationAsync<DepositSignOperationStatusRequest, TOperationStatusResponse>("sign-status", statusRequest);

                } while (operationResult.IsSuccessful && (operationResult.Value.status < 2) &&
                         (signCheckEndTime > DateTime.UtcNow) && !cancellationToken.IsCancellationRequested);

                // Cancellation is checked before the poll outcome, so a cancel takes priority over
                // an error from the last poll.
                if (cancellationToken.IsCancellationRequested)
                {
                    return OperationResultScalar<TOperationStatusResponse>.CreateError(Resources.ErrorMessage_OperationCancelledByUser);
                }

                if (!operationResult.IsSuccessful)
                {
                    return OperationResultScalar<TOperationStatusResponse>.CreateError(operationResult);
                }

                // The order of checks is server error first, then rejection (status 3), then any
                // status other than 2, which is treated as a timeout.
                if ((operationResult.Value.errorCode != 0) || (operationResult.Value.status == 4))
                {
                    string operationErrorMessage = DepositSignResponseUtil.GetErrorMessage(operationResult.Value);
                    return OperationResultScalar<TOperationStatusResponse>.CreateError($"DepositSign: {operationErrorMessage}");
                }

                if (operationResult.Value.status == 3)
                {
                    return OperationResultScalar<TOperationStatusResponse>.CreateError("DepositSign: Операція відхилена");
                }

                // 1 – обработка операции в ЦКП «Трастверс»
                if (operationResult.Value.status != 2)
                {
                    // Reached when the loop ended at the deadline with the status still below 2,
                    // for example when every poll returned 1 (still processing).
                    return OperationResultScalar<TOperationStatusResponse>.CreateError("DepositSign: Перевищено ліміт очікування");
                }

                return operationResult;
            }
            catch (Exception ex)
            {
                return OperationResultScalar<TOperationStatusResponse>.CreateError(ex);
            }
            finally
            {
                // Release runs once an id was acquired, whatever the outcome, including timeout,
                // cancellation, a failed call and an exception. Its result is not inspected.
                if (operationId != null)
                {
                    // Release goes through PerformOperationAsync, which returns errors as results
                    // rather than exceptions, so a failed release does not replace the result
                    // already chosen above.
                    await ReleaseOperationAsync(operationId);
                }
            }
        }

        /// <summary>
        /// Hands the operation id back to the server at the end. InternalSignAsync does not
        /// inspect the returned outcome.
        /// </summary>
        private async Task<OperationResultInfo> ReleaseOperationAsync(string operationId)
        {
            var releaseRequest = new DepositSignReleaseOperationRequest
            {
                clientId = PhoneNumber,
                operationId = operationId
            };

            // Uses the same encrypted envelope and session as every other operation.
            var releaseResult =
                await PerformOperationAsync<DepositSignReleaseOperationRequest, DepositSignReleaseOperationResponse>("release-operation-id", releaseRequest);

            return OperationResultInfo.From(releaseResult);
        }
    }
}
