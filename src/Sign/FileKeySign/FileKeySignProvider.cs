/*
 * Signs byte content with a private key loaded into the static signing library. The key is read
 * either from a key file or from a key medium chosen by type index. AuthorizeAsync must succeed
 * first: it drops any earlier key, reads the new one on a worker thread, and stores the
 * certificate details and a status text. Signing then goes through SignInternal on the calling
 * thread. It checks initialization and authorization and turns failures into unsuccessful
 * responses rather than exceptions. Reset drops the key and the cached certificate.
 */
using FenreNia.Integration.OperationResult;
using FenreNia.Properties;
using FenreNia.Sign.Data;
using FenreNia.Utils;
using NLog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FenreNia.Sign.FileKeySign
{
	public class FileKeySignProvider : ISignProvider
	{
		#region Fields

		protected readonly ILogger Logger;
		/// <summary>
		/// Queried from the library on every access, not cached.
		/// </summary>
		protected bool IsInitialized => IEUSignCP.IsInitialized();

		#endregion

		#region Properties

		public bool IsAuthorized { get; private set; }

		/// <summary>
		/// Text of the last authorization outcome; SignInternal returns it as the error message
		/// while not authorized.
		/// </summary>
		public string AuthorizationStatus { get; protected set; } = "---";
		public CertificateInfo CertificateInfo { get; protected set; }

		#endregion

		public FileKeySignProvider(ILogger logger = null)
		{
			Logger = logger ?? LogManager.GetLogger("Sign.FileKeySignProvider");
		}

		/// <summary>
		/// Argument problems throw. Every other failure, including cancellation, only updates
		/// AuthorizationStatus and leaves IsAuthorized false.
		/// </summary>
		public async Task AuthorizeAsync(SignProviderAuthData authData, CancellationToken token = new CancellationToken())
		{
			if (authData == null)
			{
				throw new ArgumentNullException(nameof(authData));
			}

			if (authData.MediaTypeInfo == null)
			{
				throw new InvalidOperationException($"{nameof(authData)}.{nameof(authData.MediaTypeInfo)} is required");
			}

			if (authData.MediaTypeInfo.IsCloud)
			{
				throw new NotSupportedException("Cloud key is not supported!");
			}

			try
			{
				if (!IsInitialized)
				{
					AuthorizationStatus = "Бібліотеку не ініціалізовано";
					return;
				}

				// The old key is dropped first, so a failed re-authorization leaves the provider
				// unauthorized rather than still holding the previous key.
				if (IsAuthorized)
				{
					Reset();
				}

				bool isAuthorized = false;

				Logger.Trace($"Зчитування сертифікату для даних: {authData}");

				await Task.Run(() =>
				{
					int resCode;
					IEUSignCP.EU_CERT_OWNER_INFO ownerInfo;
					if (authData.MediaTypeInfo.IsFileMedia)
					{
						resCode = IEUSignCP.ReadPrivateKeyFile(authData.KeyFilePath, authData.Password, out ownerInfo);
					}
					else
					{
						// For media with a login, login and password are packed into one string.
						// For example, login a and password b give ##a##b; otherwise the password
						// alone is passed.
						string path = authData.MediaTypeInfo.HasLogin
							? $"##{authData.Login}##{authData.Password}"
							: authData.Password;

						resCode = IEUSignCP.ReadPrivateKey(
							new IEUSignCP.EU_KEY_MEDIA(authData.MediaTypeInfo.TypeIndex, 0, path),
							out ownerInfo);
					}

					if (resCode != IEUSignCP.EU_ERROR_NONE)
					{
						string message = IEUSignCP.GetErrorDesc(resCode);
						Logger.Error(message);
						AuthorizationStatus = message;
						return;
					}

					// Cancellation is checked only between library calls and returns without
					// throwing; a library call already running is not interrupted.
					if (token.IsCancellationRequested)
					{
						AuthorizationStatus = Resources.ErrorMessage_OperationCancelledByUser;
						return;
					}

					IEUSignCP.EU_CERT_INFO_EX certInfo;
					resCode = IEUSignCP.GetCertificateInfoEx(ownerInfo.issuer, ownerInfo.serial, out certInfo);
					if (resCode != IEUSignCP.EU_ERROR_NONE)
					{
						var message = IEUSignCP.GetErrorDesc(resCode);
						Logger.Error(message);
						AuthorizationStatus = message;
						return;
					}

					if (token.IsCancellationRequested)
					{
						AuthorizationStatus = Resources.ErrorMessage_OperationCancelledByUser;
						return;
					}

					// A null result from CreateFrom (unfilled structure) counts as a failed
					// authorization.
					CertificateInfo = CertificateInfo.CreateFrom(certInfo);
					if (CertificateInfo == null)
					{
						AuthorizationStatus = "Сертифікат не зчитано";
					}

					isAuthorized = CertificateInfo != null;
				});

				if (isAuthorized)
				{
					AuthorizationStatus = "Авторизовано";
					// The final flag comes from the library's own check that a key is loaded, not
					// from the local result alone.
					IsAuthorized = IEUSignCP.IsPrivateKeyReaded();
				}
				else
				{
					IsAuthorized = false;
				}
			}
			catch (Exception e)
			{
				AuthorizationStatus = e.Message;
				Logger.Error(e);
			}
			finally
			{
				Logger.Trace(AuthorizationStatus);
			}
		}

		public Task<SignedContentResponse> SignAsync(SignContentRequest request, CancellationToken token = default)
		{
			// Runs synchronously on the calling thread and returns an already completed task.
			return Task.FromResult(SignInternal(request));
		}

		public Task<SignedContentResponse[]> SignAsync(SignContentRequest[] requests, CancellationToken token = default)
		{
			// Signs each request in order. A failure is captured in that item's own response, so
			// one bad item does not stop the rest. A null array throws.
			var result = new SignedContentResponse[requests.Length];
			for (int i = 0; i < requests.Length; i++)
			{
				result[i] = SignInternal(requests[i]);
			}

			return Task.FromResult(result);
		}

		public SignedContentResponse SignInternal(SignContentRequest request)
		{
			if (!IsInitialized)
			{
				return SignedContentResponse.From(
					OperationResultScalar<byte[]>.CreateError("Криптографічну систему не ініціалізовано"));
			}

			if (!IsAuthorized)
			{
				return SignedContentResponse.From(
					OperationResultScalar<byte[]>.CreateError(AuthorizationStatus));
			}

			try
			{
				int resCode;
				byte[] signature;
				// SignOnly and Full call different library functions, with Full passing
				// isAttachedSAN as true. Any other mode throws, and the catch below turns that
				// into an error response, as it does for a null request.
				if (request.Mode == SignMode.SignOnly)
				{
					resCode = IEUSignCP.SignData(request.ContentToSign, out signature);
				}
				else if (request.Mode == SignMode.Full)
				{
					resCode = IEUSignCP.SignDataInternal(isAttachedSAN: true, request.ContentToSign,
						out signature);
				}
				else
				{
					throw new NotImplementedException($"Sign mode {request.Mode} is not implemented");
				}

				if (resCode != IEUSignCP.EU_ERROR_NONE)
				{
					return SignedContentResponse.From(
						OperationResultScalar<byte[]>.CreateEUSignError(resCode));
				}

				return SignedContentResponse.From(OperationResultScalar<byte[]>.CreateSuccessful(signature));
			}
			catch (Exception e)
			{
				Logger.Error(e);
				return SignedContentResponse.From(OperationResultScalar<byte[]>.CreateError(e));
			}
		}

		public void Reset()
		{
			// Does nothing unless a key is loaded, and AuthorizationStatus is left unchanged.
			if (IsInitialized && IsAuthorized)
			{
				try
				{
					// State is cleared before the library call, so even if ResetPrivateKey throws,
					// the provider reports itself unauthorized.
					IsAuthorized = false;
					CertificateInfo = null;
					IEUSignCP.ResetPrivateKey();
				}
				catch (Exception e)
				{
					Logger.Error(e);
				}
			}
		}
	}
}
