using System;
using System.Text.Json;
using FenreNia.Integration.OperationResult;
using FenreNia.Utils;

namespace FenreNia.Sign
{
    /// <summary>
    /// An encrypted session with a signing server, made from the server's certificate through the
    /// library. Its client data travels with every request; objects pass through it as JSON.
    /// </summary>
    public class EUSignCPSession
    {
        private const int ExpireTimeSeconds = 3600;

        private IntPtr _session;
        private readonly byte[] _clientData;

        private EUSignCPSession(IntPtr session, byte[] clientData)
        {
            _session = session;
            _clientData = clientData;
        }

        public static OperationResultScalar<EUSignCPSession> Create(byte[] certificate)
        {
            int result = IEUSignCP.ClientDynamicKeySessionCreate(ExpireTimeSeconds, certificate, out IntPtr session, out byte[] clientData);
            if (result != IEUSignCP.EU_ERROR_NONE)
            {
                return OperationResultScalar<EUSignCPSession>.CreateEUSignError(result);
            }

            return OperationResultScalar<EUSignCPSession>.CreateSuccessful(new EUSignCPSession(session, clientData));
        }

        public bool IsValid()
        {
            return _session != IntPtr.Zero && IEUSignCP.SessionIsInitialized(_session);
        }

        public void Destroy()
        {
            if (_session != IntPtr.Zero)
            {
                IEUSignCP.SessionDestroy(_session);
                _session = IntPtr.Zero;
            }
        }

        public OperationResultScalar<string> GetClientDataBase64()
        {
            return OperationResultScalar<string>.CreateSuccessful(_clientData.ToBase64());
        }

        public OperationResultScalar<string> EncryptObjectToBase64(object value)
        {
            try
            {
                int result = IEUSignCP.SessionEncrypt(_session, JsonSerializer.SerializeToUtf8Bytes(value, value.GetType()), out byte[] encrypted);
                if (result != IEUSignCP.EU_ERROR_NONE)
                {
                    return OperationResultScalar<string>.CreateEUSignError(result);
                }

                return OperationResultScalar<string>.CreateSuccessful(encrypted.ToBase64());
            }
            catch (Exception e)
            {
                return OperationResultScalar<string>.CreateError(e);
            }
        }

        public OperationResultScalar<T> DecryptObjectFromBase64<T>(string base64)
        {
            try
            {
                int result = IEUSignCP.SessionDecrypt(_session, base64.FromBase64(), out byte[] data);
                if (result != IEUSignCP.EU_ERROR_NONE)
                {
                    return OperationResultScalar<T>.CreateEUSignError(result);
                }

                return OperationResultScalar<T>.CreateSuccessful(JsonSerializer.Deserialize<T>(data));
            }
            catch (Exception e)
            {
                return OperationResultScalar<T>.CreateError(e);
            }
        }
    }
}
