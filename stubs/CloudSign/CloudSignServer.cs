// Stand-in server for the services TelreRo Signer talks to, which can't be had here: DepositSign by
// key token, DepositSign's sign server (confirmation in the phone app), Vchasno cloud signing, and
// the update server. It listens on loopback only:
//     mono CloudSign.exe <port> [update folder]
// The accounts (key tokens, phone numbers, Vchasno key ids with their PINs) are read from
// accounts.json beside it; each gets a real EC key and certificate made at start, and everything
// is signed with those keys. The stand-in for the phone app approves an operation at its second
// status check. The update folder (default: update/ beside it) serves version.info and installers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using EUSignCP;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CloudSign
{
    public sealed class CloudSignServer : IDisposable
    {
        private const int ChecksBeforeApproval = 2;
        private static readonly SecureRandom Random = new SecureRandom();

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Account> _accounts;
        private readonly string _updateFolder;
        private readonly (AsymmetricKeyParameter Key, X509Certificate Certificate) _keyAgreement;
        private readonly (AsymmetricKeyParameter Key, X509Certificate Certificate) _signature;
        private readonly ConcurrentDictionary<string, Operation> _operations = new ConcurrentDictionary<string, Operation>();
        private readonly ConcurrentDictionary<string, Operation> _sessions = new ConcurrentDictionary<string, Operation>();

        public static void Main(string[] args)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string updateFolder = args.Length > 1 ? args[1] : Path.Combine(baseDirectory, "update");
            using (var server = new CloudSignServer(int.Parse(args[0]), Path.Combine(baseDirectory, "accounts.json"), updateFolder))
            {
                Console.WriteLine($"Cloud stand-in listening on http://127.0.0.1:{args[0]}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public CloudSignServer(int port, string accountsFile, string updateFolder)
        {
            _updateFolder = updateFolder;
            _accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(accountsFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                .ToDictionary(account => account.Id);
            foreach (Account account in _accounts.Values)
            {
                account.Key = MakeKey(account.CommonName, account.Title, account.OrgUnit, account.Org);
            }

            _keyAgreement = MakeKey("Сервер підпису (шифрування)", null, null, "Cloud stand-in", rsa: true);
            _signature = MakeKey("Сервер підпису (підпис)", null, null, "Cloud stand-in", rsa: true);

            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(ListenAsync);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// A key with a self-signed certificate whose subject carries the given name parts.
        /// </summary>
        public static (AsymmetricKeyParameter Key, X509Certificate Certificate) MakeKey(string commonName, string title, string orgUnit, string org, bool rsa = false)
        {
            IAsymmetricCipherKeyPairGenerator generator = rsa ? (IAsymmetricCipherKeyPairGenerator)new RsaKeyPairGenerator() : new ECKeyPairGenerator();
            generator.Init(rsa ? new KeyGenerationParameters(Random, 2048) : new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, Random));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();

            var parts = new[] { (X509Name.CN, commonName), (X509Name.T, title), (X509Name.OU, orgUnit), (X509Name.O, org) }
                .Where(part => !string.IsNullOrEmpty(part.Item2)).ToList();
            var name = new X509Name(parts.Select(part => part.Item1).ToList(), parts.Select(part => part.Item2).ToList());

            var certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(new BigInteger(64, Random).Add(BigInteger.One));
            certificateGenerator.SetIssuerDN(name);
            certificateGenerator.SetSubjectDN(name);
            certificateGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificateGenerator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certificateGenerator.SetPublicKey(pair.Public);
            X509Certificate certificate = certificateGenerator.Generate(new Asn1SignatureFactory(rsa ? "SHA256WITHRSA" : "SHA256WITHECDSA", pair.Private, Random));
            return (pair.Private, certificate);
        }

        public static byte[] ToPkcs12((AsymmetricKeyParameter Key, X509Certificate Certificate) key, string password)
        {
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(key.Key), new[] { new X509CertificateEntry(key.Certificate) });
            using (var stream = new MemoryStream())
            {
                store.Save(stream, password.ToCharArray(), Random);
                return stream.ToArray();
            }
        }

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status;
            byte[] answer;
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/');
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JsonNode request = body.Length == 0 ? null : JsonNode.Parse(body);

                if (path.StartsWith("update/"))
                {
                    string file = Path.Combine(_updateFolder, Path.GetFileName(path));
                    (status, answer) = File.Exists(file) ? (200, File.ReadAllBytes(file)) : (404, Encoding.UTF8.GetBytes("not found"));
                }
                else
                {
                    object json;
                    (status, json) = Route(path, request, context.Request.Headers["Authorization"]);
                    answer = JsonSerializer.SerializeToUtf8Bytes(json);
                    context.Response.ContentType = "application/json";
                }
            }
            catch (Exception e)
            {
                (status, answer) = (500, Encoding.UTF8.GetBytes(e.Message));
            }

            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        private (int, object) Route(string path, JsonNode request, string authorization)
        {
            string[] parts = path.Split('/');
            switch (parts[0])
            {
                case "depositsign" when path == "depositsign/sign/file":
                    return SignFileByKeyToken(authorization, request);
                case "depositsign" when path == "depositsign/sign-server/get-certificates":
                    return (200, new { certificates = new[] { _keyAgreement.Certificate, _signature.Certificate }.Select(c => Convert.ToBase64String(c.GetEncoded())) });
                case "depositsign" when parts.Length == 3 && parts[1] == "sign-server":
                    return SignServer(parts[2], request);
                case "vchasno" when parts.Length >= 2 && parts[1] == "sessions":
                    return Vchasno(parts.Skip(2).ToArray(), request);
                default:
                    return (404, new { message = "not found" });
            }
        }

        #region DepositSign by key token

        /// <summary>
        /// The password arrives sealed with the service's own key, which the stand-in does not
        /// hold: it only checks that it is there.
        /// </summary>
        private (int, object) SignFileByKeyToken(string authorization, JsonNode request)
        {
            string token = authorization?.StartsWith("Bearer ") == true ? authorization.Substring(7) : null;
            if (token == null || !_accounts.TryGetValue(token, out Account account))
                return (401, new { DetailCode = "InvalidToken", Message = "Токен ключа не знайдено" });
            if (string.IsNullOrEmpty((string)request?["Password"]))
                return (400, new { DetailCode = "InvalidPassword", Message = "Пароль ключа не передано" });

            byte[] data = Convert.FromBase64String((string)request["FileData"]);
            bool appendData = (bool?)request["AppendData"] ?? true;
            byte[] signed = StandInCrypto.Sign(StandInCrypto.Hash(data), appendData ? data : null, account.Key.Key, account.Key.Certificate);
            return (200, new { SignedData = Convert.ToBase64String(signed) });
        }

        #endregion

        #region DepositSign sign server

        /// <summary>
        /// Each request is opened with the session key that its authData seals to the signature
        /// certificate; each answer is signed with that certificate and sealed in the session.
        /// </summary>
        private (int, object) SignServer(string operationName, JsonNode body)
        {
            byte[] sessionKey;
            JsonNode request;
            try
            {
                sessionKey = StandInCrypto.Open(_signature.Key, Convert.FromBase64String((string)body["authData"]));
                request = JsonNode.Parse(StandInCrypto.Decrypt(sessionKey, Convert.FromBase64String((string)body["encryptedData"])));
            }
            catch (Exception)
            {
                return (200, new { errorCode = 5 });
            }

            if (!_accounts.TryGetValue((string)request["clientId"] ?? "", out Account account))
                return (200, new { errorCode = 3 });

            Operation operation = null;
            string operationId = (string)request["operationId"];
            if (operationName != "acquire-operation-id" && (operationId == null || !_operations.TryGetValue(operationId, out operation)))
                return (200, new { errorCode = 2 });

            object answer;
            switch (operationName)
            {
                case "acquire-operation-id":
                    operationId = Guid.NewGuid().ToString("N");
                    _operations[operationId] = new Operation { Account = account };
                    answer = new { operationId, status = 2 };
                    break;
                case "sign":
                    operation.Hashes = request["hashes"]?.AsArray().Select(hash => (string)hash).ToList() ?? new List<string> { (string)request["hash"] };
                    operation.IsMultiSign = request["hashes"] != null;
                    answer = new { status = 1 };
                    break;
                case "sign-status" when ++operation.Checks < ChecksBeforeApproval:
                    answer = new { status = 1 };
                    break;
                case "sign-status" when operation.IsMultiSign:
                    answer = new { status = 2, signatures = operation.Hashes.Select(hash => new { hash, signature = SignHash(account, hash), errorCode = 0 }) };
                    break;
                case "sign-status":
                    answer = new { status = 2, signature = SignHash(account, operation.Hashes[0]) };
                    break;
                case "release-operation-id":
                    _operations.TryRemove(operationId, out _);
                    answer = new { status = 2 };
                    break;
                default:
                    return (404, new { message = "not found" });
            }

            byte[] answerJson = JsonSerializer.SerializeToUtf8Bytes(answer);
            byte[] signedAnswer = StandInCrypto.Sign(StandInCrypto.Hash(answerJson), answerJson, _signature.Key, _signature.Certificate);
            byte[] signedData = JsonSerializer.SerializeToUtf8Bytes(new { signedData = Convert.ToBase64String(signedAnswer) });
            return (200, new { errorCode = 0, encryptedData = Convert.ToBase64String(StandInCrypto.Encrypt(sessionKey, signedData)) });
        }

        #endregion

        #region Vchasno

        /// <summary>
        /// POST sessions opens a session with a key id and its PIN (ready after the check) or with
        /// hashes (provided once the app confirms); GET sessions/{id} reads it; POST
        /// sessions/{id}/sign signs hashes in a ready session at once.
        /// </summary>
        private (int, object) Vchasno(string[] path, JsonNode request)
        {
            List<string> hashes = request?["hashes"]?.AsArray().Select(hash => (string)hash).ToList();
            if (path.Length == 0)
            {
                var session = new Operation { Id = Guid.NewGuid().ToString("N"), Hashes = hashes, Status = "init" };
                if (!_accounts.TryGetValue((string)request["clientId"] ?? "", out session.Account))
                    (session.Status, session.Message) = ("failed", "Ключ не знайдено");
                else if (hashes == null && (string)request["pin"] != session.Account.Pin)
                    (session.Status, session.Message) = ("failed", "Невірний ПІН код ключа");
                _sessions[session.Id] = session;
                return (200, SessionView(session));
            }

            if (!_sessions.TryGetValue(path[0], out Operation found))
                return (404, new { message = "Сесію не знайдено" });

            lock (found)
            {
                if (path.Length == 1)
                {
                    if (found.Status == "init" && ++found.Checks >= ChecksBeforeApproval)
                    {
                        found.Status = found.Hashes == null ? "ready" : "provided";
                        found.Signatures = found.Hashes?.Select(hash => SignHash(found.Account, hash)).ToList();
                    }

                    return (200, SessionView(found));
                }

                if (found.Status != "ready")
                    return (409, new { id = found.Id, status = found.Status, message = "Сесія не готова" });

                return (200, new { id = found.Id, status = "provided", message = (string)null, signatures = hashes.Select(hash => SignHash(found.Account, hash)) });
            }
        }

        private static object SessionView(Operation session)
        {
            return new { id = session.Id, status = session.Status, message = session.Message, signatures = session.Signatures };
        }

        #endregion

        /// <summary>
        /// A detached signature over a base64 SHA-256 hash.
        /// </summary>
        private static string SignHash(Account account, string hashBase64)
        {
            return Convert.ToBase64String(StandInCrypto.Sign(Convert.FromBase64String(hashBase64), null, account.Key.Key, account.Key.Certificate));
        }

        private sealed class Account
        {
            public string Id { get; set; }
            public string Pin { get; set; }
            public string CommonName { get; set; }
            public string Title { get; set; }
            public string OrgUnit { get; set; }
            public string Org { get; set; }
            public (AsymmetricKeyParameter Key, X509Certificate Certificate) Key;
        }

        /// <summary>
        /// A sign-server operation or a Vchasno session.
        /// </summary>
        private sealed class Operation
        {
            public string Id;
            public Account Account;
            public List<string> Hashes;
            public bool IsMultiSign;
            public int Checks;
            public string Status;
            public string Message;
            public List<string> Signatures;
        }
    }
}
