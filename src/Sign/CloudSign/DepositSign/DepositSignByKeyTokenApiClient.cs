/*
 * Signs documents through a remote HTTP signing service using a key token and a password. The
 * constructor builds an ApiClient authenticated with the token and loads an embedded RSA public
 * key. The single-request SignAsync checks the mode, base64-encodes the content, encrypts the
 * stored password, posts both to the sign/file endpoint and turns the reply or its error body into
 * a SignedContentResponse. The batch overload calls the single one in turn. EncryptPassword uses
 * RSA, or, when a second-factor code is given, an OpenSSL-compatible salted AES encryption built
 * from DeriveKeyAndIV and EncryptStringToBytesAes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FenreNia.Integration.ApiClient;
using FenreNia.Integration.OperationResult;
using FenreNia.Properties;
using FenreNia.Sign.CloudSign.DepositSign.Data;
using FenreNia.Sign.Data;
using FenreNia.Utils;
using NLog;
using static System.Buffer;

namespace FenreNia.Sign.CloudSign.DepositSign
{
    public class DepositSignByKeyTokenApiClient: ICloudSignClient
    {
        /// <summary>
        /// Holds only a public key (modulus and exponent), loaded in the constructor, so this
        /// instance can encrypt the password but not decrypt it.
        /// </summary>
        private readonly RSACryptoServiceProvider _rsaCryptoServiceProvider;
        
        /// <summary>
        /// Default base address, used only when the FENRENIA_DEPOSITSIGN_URL environment variable
        /// is unset.
        /// </summary>
        private const string API_URL = "https://depositsign.com/api/v1/TelreRo/";
        
        protected readonly ApiClient ApiClient;
        protected readonly string KeyToken;
        protected readonly string Password;
        protected readonly ILogger Logger;

        public DepositSignByKeyTokenApiClient(string keyToken, string password, ILogger logger = null)
        {
            _rsaCryptoServiceProvider = new RSACryptoServiceProvider();
            _rsaCryptoServiceProvider.FromXmlString("<RSAKeyValue><Modulus>gwAoWRp36Y9UrBiyDwmh2i+8m6qTIL6YaMFK6Bqe1md1wOzt7nGh3yMUBTjDQClKKCJHm6afrSzuopkTs8VU5mX8kqTTXXwcdxNwVPVc1wgQRCsgq5jcR9wFsLkHqItWdWWSxQyNNgI0GEfDXe07rQxkuxbmJTJiCh2FtvjRh0k=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
            
            Logger = logger ?? LogManager.GetLogger("Integration.DepositSign.KeyToken");
            KeyToken = keyToken;
            Password = password;
            // The environment variable is read once here, so changing it later does not affect an
            // existing instance.
            ApiClient = new ApiClient(Environment.GetEnvironmentVariable("FENRENIA_DEPOSITSIGN_URL") ?? API_URL, Logger);
            ApiClient.SetTokenAuthentication(keyToken);
        }
        
        public Task<SignedContentResponse> SignAsync(
            SignContentRequest request,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // Cancellation before any work returns an error result in a completed task instead
                // of throwing.
                if (cancellationToken.IsCancellationRequested)
                {
                    return Task.FromResult(
                        SignedContentResponse.FromError(OperationResultInfo.CreateError(Resources.ErrorMessage_OperationCancelledByUser)));
                }
                
                // Encoded once and captured by the local SignAsync below, which sends it
                // unchanged.
                var fileDataBase64String = request.ContentToSign.ToBase64();
                // Only SignOnly and Full are handled; any other mode returns an error without
                // contacting the service.
                if (request.Mode != SignMode.SignOnly && request.Mode != SignMode.Full )
                {
                    return Task.FromResult(
                        SignedContentResponse.FromError(OperationResultInfo.CreateError($"Sign mode {request.Mode} is not implemented")));
                }
                
                // Full sends AppendData as true, SignOnly as false.
                var appendData = request.Mode == SignMode.Full;
                
                // No second-factor code is passed, so EncryptPassword takes the RSA path.
                return SignAsync(Password);

                async Task<SignedContentResponse> SignAsync(string password, string twoFactorCode = null)
                {
                    // The parameter is replaced by its encrypted base64 form, which is what the
                    // request carries.
                    password = EncryptPassword(password, twoFactorCode);
                    var signRequest = new DepositSingSignByTokenRequest
                    {
                        Password = password,
                        SignType = 16,
                        FileData = fileDataBase64String,
                        AppendData = appendData
                    };

                    var apiResult = await ApiClient.PostAsync<DepositSingSignByTokenResponse>("sign/file", signRequest);

                    // Checked after the response arrives, so a signature the service already
                    // produced is dropped if cancellation was requested meanwhile.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return SignedContentResponse.FromError(OperationResultInfo.CreateError(Resources.ErrorMessage_OperationCancelledByUser));     
                    }
                    
                    if (apiResult.IsSuccessful)
                    {
                        return new SignedContentResponse
                        {
                            IsSuccess = true,
                            SignedData = apiResult.Value.SignedData.FromBase64()
                        };
                    }

                    // The error body is taken from the first StatusDetails entry; a missing list
                    // gives null and skips to the generic error below.
                    var errorResponseString = apiResult.StatusDetails?.FirstOrDefault();

                    if (errorResponseString.NotNullOrEmpty())
                    {
                        DepositSingSignByTokenErrorResponse errorResponse = null;
                        
                        // A body that is not the expected JSON is only logged, and the code falls
                        // back to FromError(apiResult).
                        try
                        {
                            errorResponse = JsonSerializer.Deserialize<DepositSingSignByTokenErrorResponse>(errorResponseString);
                        }
                        catch (Exception exp)
                        {
                            Logger.Warn(exp,"Не вдалося десеріалізувати відповідь про помилку");
                        }
                        
                        if (errorResponse != null)
                        {
                            // This detail code is mapped to a fixed Ukrainian message saying
                            // two-factor authentication is not supported and should be turned off
                            // in the mobile app.
                            if (errorResponse.DetailCode == "TwoFactorRequired")
                            {
                                return new SignedContentResponse { IsSuccess = false, StatusMessage = "Двофакторна автентифікація на поточний момент не підтримується. Вимкніть її у мобільному додатку." };
                            }
                            
                            // The service's own message is passed through when present; otherwise
                            // the generic result error is used.
                            if (errorResponse.Message.NotNullOrEmpty())
                            {
                                return new SignedContentResponse { IsSuccess = false, StatusMessage = errorResponse.Message };
                            }
                        }
                    }
                    
                    return SignedContentResponse.FromError(apiResult);
                }
            }
            catch (Exception ex)
            {
                return Task.FromResult(SignedContentResponse.FromError(OperationResultInfo.CreateError(ex)));
            }
        }

        /// <summary>
        /// Requests run one after another, so the result array has the same length and order as the
        /// input; once cancelled, each remaining request gets a cancellation response without a
        /// call.
        /// </summary>
        public async Task<SignedContentResponse[]> SignAsync(
            SignContentRequest[] requests,
            CancellationToken cancellationToken = default)
        {
            var results = new List<SignedContentResponse>();

            foreach (var request in requests)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    results.Add(new SignedContentResponse
                    {
                        IsSuccess = false,
                        StatusMessage = Resources.ErrorMessage_OperationCancelledByUser
                    });

                    continue;
                }

                var result = await SignAsync(request, cancellationToken);
                results.Add(result);
            }

            return results.ToArray();
        }

        /// <summary>
        /// Without a code the password is RSA-encrypted with PKCS#1 v1.5 padding and
        /// base64-encoded; with a code it is AES-encrypted using the code as passphrase.
        /// </summary>
        private string EncryptPassword(string password, string twoFactorCode = null)
        {
            if (twoFactorCode.NotNullOrEmpty())
            {
                return OpenSSLEncrypt(password, twoFactorCode);
            }
            
            return Convert.ToBase64String(
                _rsaCryptoServiceProvider.Encrypt(
                    Encoding.UTF8.GetBytes(password),
                    RSAEncryptionPadding.Pkcs1));
        }

        /// <summary>
        /// Produces OpenSSL's salted format: the ASCII marker "Salted__", the 8-byte salt, then the
        /// AES-256-CBC ciphertext, all base64-encoded.
        /// </summary>
        private string OpenSSLEncrypt(string plainText, string passphrase)
        {
            byte[] key;
            byte[] iv;

            var salt = new byte[8];
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                // A fresh random salt per call makes equal inputs give different outputs;
                // GetNonZeroBytes leaves no zero bytes in it.
                rngCsp.GetNonZeroBytes(salt);
            }
            
            DeriveKeyAndIV(passphrase, salt, out key, out iv);
            
            var ciphertext = EncryptStringToBytesAes(plainText, key, iv);

            // For a 10-byte UTF-8 plaintext the ciphertext is 16 bytes, so the buffer is 8 + 8 +
            // 16 = 32 bytes, or 44 base64 characters.
            var combinedData = new byte[salt.Length + ciphertext.Length + 8];
            BlockCopy(Encoding.ASCII.GetBytes("Salted__"), 0, combinedData, 0, 8);
            BlockCopy(salt, 0, combinedData, 8, salt.Length);
            BlockCopy(ciphertext, 0, combinedData, salt.Length + 8, ciphertext.Length);
            
            return Convert.ToBase64String(combinedData);
        }

        /// <summary>
        /// Follows OpenSSL's MD5-based key derivation: each round hashes the previous digest, the
        /// passphrase and the salt until at least 48 bytes exist.
        /// </summary>
        private void DeriveKeyAndIV(string passphrase, byte[] salt, out byte[] key, out byte[] iv)
        {
            var bytes = new List<byte>(48);
            var password = Encoding.UTF8.GetBytes(passphrase);
            var result = new byte[0];

            using (var md5 = MD5.Create())
            {
                while (true)
                {
                    // The first round has an empty result, so it hashes only passphrase plus salt.
                    var preHash = new byte[result.Length + password.Length + salt.Length];

                    BlockCopy(result, 0, preHash, 0, result.Length);
                    BlockCopy(password, 0, preHash, result.Length, password.Length);
                    BlockCopy(salt, 0, preHash, result.Length + password.Length, salt.Length);

                    result = md5.ComputeHash(preHash);
                    bytes.AddRange(result);
                    
                    // Each MD5 digest adds 16 bytes, so exactly three rounds run and the count
                    // ends at 48.
                    if (bytes.Count >= 48) 
                        break;
                }
            }

            key = new byte[32];
            iv = new byte[16];
            // Digests D1 and D2 form the 32-byte key and D3 becomes the 16-byte IV.
            bytes.CopyTo(0, key, 0, 32);
            bytes.CopyTo(32, iv, 0, 16);
        }
        
        private byte[] EncryptStringToBytesAes(string plainText, byte[] key, byte[] iv)
        {
            // An empty string is rejected the same way as null, so an empty passphrase-encrypted
            // password throws here.
            if (plainText == null || plainText.Length <= 0) throw new ArgumentNullException("plainText");

            if (key == null || key.Length == 0) throw new ArgumentNullException("key");

            if (iv == null || iv.Length == 0) throw new ArgumentNullException("iv");

            RijndaelManaged aesAlg = null;
            try
            {
                // Padding is left at its default PKCS7, so the ciphertext is rounded up to the
                // next 16-byte block, with a full extra block when already aligned.
                aesAlg = new RijndaelManaged
                {
                    Mode = CipherMode.CBC,
                    KeySize = 256,
                    BlockSize = 128,
                    Key = key,
                    IV = iv
                };

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    // Disposing the writer and crypto stream flushes the final padded block into
                    // msEncrypt; ToArray must come after this block or the output would be short.
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }

                    return msEncrypt.ToArray();
                }
            }
            finally
            {
                // Clears key material held by the algorithm object even when encryption throws.
                aesAlg?.Clear();
            }
        }
    }
}
