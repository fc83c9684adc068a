// Stand-in for the .NET wrapper of the IIT crypto library ("ІІТ Користувач ЦСК"), which no package
// registry serves. It holds only the members that TelreRo Signer calls, doing the work on
// BouncyCastle (StandInCrypto.cs): PKCS#12 key files with their password, CMS signatures with the
// signer's certificate, certificate fields, SHA-256 hashing and the client session with a signing
// server. The network settings (TSP, OCSP, CMP, LDAP, proxy) are accepted and not used.
// The crypto module "криптомод. ІІТ Гряда-301" is a device: here it is a plain stand-in that reads
// the key of a login from ApplicationData/Gryada-301/<login>.pfx (on Linux ~/.config/Gryada-301).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EUSignCP;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;

namespace FenreNia.Sign
{
    public static class IEUSignCP
    {
        public const int EU_ERROR_NONE = 0;
        public const int EU_ERROR_UNKNOWN = 1;
        public const int EU_ERROR_NOT_INITIALIZED = 2;
        public const int EU_ERROR_BAD_PARAMETER = 3;
        public const int EU_ERROR_KEY_MEDIA_NOT_FOUND = 4;
        public const int EU_ERROR_BAD_PRIVATE_KEY = 5;
        public const int EU_ERROR_NO_PRIVATE_KEY = 6;
        public const int EU_ERROR_NO_MORE_ITEMS = 7;
        public const int EU_ERROR_CERT_NOT_FOUND = 8;
        public const int EU_ERROR_BAD_SIGNATURE = 9;
        public const int EU_ERROR_BAD_DATA = 10;
        public const int EU_ERROR_SESSION = 11;

        private static readonly Dictionary<int, string> ErrorDescriptions = new Dictionary<int, string>
        {
            { EU_ERROR_NONE, "Помилка відсутня" },
            { EU_ERROR_UNKNOWN, "Невідома помилка" },
            { EU_ERROR_NOT_INITIALIZED, "Бібліотеку не ініціалізовано" },
            { EU_ERROR_BAD_PARAMETER, "Невірний параметр" },
            { EU_ERROR_KEY_MEDIA_NOT_FOUND, "Носій ключа не знайдено" },
            { EU_ERROR_BAD_PRIVATE_KEY, "Невірний пароль або пошкоджений особистий ключ" },
            { EU_ERROR_NO_PRIVATE_KEY, "Особистий ключ не зчитано" },
            { EU_ERROR_NO_MORE_ITEMS, "Більше немає елементів" },
            { EU_ERROR_CERT_NOT_FOUND, "Сертифікат не знайдено" },
            { EU_ERROR_BAD_SIGNATURE, "Підпис не вірний" },
            { EU_ERROR_BAD_DATA, "Невірний формат даних" },
            { EU_ERROR_SESSION, "Сесію не встановлено або її час вичерпано" },
        };

        private static readonly string[] KeyMediaTypes = { "криптомод. ІІТ Гряда-301" };
        private const int CryptoModuleTypeIndex = 0;

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, X509Certificate> Certificates = new Dictionary<string, X509Certificate>();
        private static readonly Dictionary<IntPtr, (byte[] Key, DateTime ExpiresUtc)> Sessions = new Dictionary<IntPtr, (byte[], DateTime)>();
        private static long _lastSession;
        private static bool _initialized;
        private static AsymmetricKeyParameter _privateKey;
        private static X509Certificate _keyCertificate;
        private static (bool Use, bool BeforeStatus, string Address, string Port) _ocspSettings;
        private static (bool Get, string Address, string Port) _tspSettings;

        #region Structures

        public struct EU_KEY_MEDIA
        {
            public int typeIndex;
            public int devIndex;
            public string password;

            public EU_KEY_MEDIA(int typeIndex, int devIndex, string password)
            {
                this.typeIndex = typeIndex;
                this.devIndex = devIndex;
                this.password = password;
            }
        }

        public struct EU_CERT_OWNER_INFO
        {
            public bool filled;
            public string issuer;
            public string serial;
        }

        public struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDay;
        }

        public struct EU_CERT_INFO_EX
        {
            public bool filled;
            public string issuer;
            public string serial;
            public string subject;
            public string subjCN;
            public string subjTitle;
            public string subjOrgUnit;
            public string subjOrg;
            public SYSTEMTIME certEndTime;
            public string OCSPAccessInfo;
            public string TSPAccessInfo;
        }

        public struct EU_SIGN_INFO
        {
        }

        #endregion

        #region Library and settings

        public static int Initialize()
        {
            _initialized = true;
            return EU_ERROR_NONE;
        }

        public static bool IsInitialized()
        {
            return _initialized;
        }

        public static string GetErrorDesc(int error)
        {
            return ErrorDescriptions.TryGetValue(error, out string description) ? description : ErrorDescriptions[EU_ERROR_UNKNOWN];
        }

        public static int SetSettingsFilePath(string path) => Checked();

        public static int SetRuntimeParameter(string name, object value) => Checked();

        public static int SetFileStoreSettings(string path, bool checkCRLs, bool autoRefresh, bool ownCRLsOnly,
            bool fullAndDeltaCRLs, bool autoDownloadCRLs, bool saveLoadedCerts, int expireTime) => Checked();

        public static int SetModeSettings(bool offlineMode) => Checked();

        public static int SetOCSPAccessInfoModeSettings(bool enabled) => Checked();

        public static int SetProxySettings(bool useProxy, bool anonymous, string address, string port, string user,
            string password, bool savePassword) => Checked();

        public static int SetLDAPSettings(bool useLDAP, string address, string port, bool anonymous, string user, string password) => Checked();

        public static int SetCMPSettings(bool useCMP, string address, string port, string commonName) => Checked();

        public static int SetTSPSettings(bool getStamps, string address, string port)
        {
            _tspSettings = (getStamps, address, port);
            return Checked();
        }

        public static int GetTSPSettings(out bool getStamps, out string address, out string port)
        {
            (getStamps, address, port) = _tspSettings;
            return Checked();
        }

        public static int SetOCSPSettings(bool useOCSP, bool beforeStatus, string address, string port)
        {
            _ocspSettings = (useOCSP, beforeStatus, address, port);
            return Checked();
        }

        public static int GetOCSPSettings(out bool useOCSP, out bool beforeStatus, out string address, out string port)
        {
            (useOCSP, beforeStatus, address, port) = _ocspSettings;
            return Checked();
        }

        /// <summary>
        /// Adds the certificates of a PKCS#7 bundle to the store.
        /// </summary>
        public static int SaveCertificates(byte[] certificates)
        {
            return Run(() =>
            {
                foreach (X509Certificate certificate in new CmsSignedData(certificates).GetCertificates().EnumerateMatches(null))
                {
                    Store(certificate);
                }

                return EU_ERROR_NONE;
            }, EU_ERROR_BAD_DATA);
        }

        #endregion

        #region Private key

        public static int EnumKeyMediaTypes(int typeIndex, out string typeDescription)
        {
            typeDescription = typeIndex >= 0 && typeIndex < KeyMediaTypes.Length ? KeyMediaTypes[typeIndex] : null;
            return typeDescription == null ? EU_ERROR_NO_MORE_ITEMS : EU_ERROR_NONE;
        }

        public static int ReadPrivateKeyFile(string path, string password, out EU_CERT_OWNER_INFO ownerInfo)
        {
            ownerInfo = default;
            if (!_initialized)
                return EU_ERROR_NOT_INITIALIZED;
            if (!File.Exists(path))
                return EU_ERROR_KEY_MEDIA_NOT_FOUND;

            (AsymmetricKeyParameter Key, X509Certificate Certificate) key;
            try
            {
                key = StandInCrypto.ReadPkcs12(File.ReadAllBytes(path), password);
            }
            catch (Exception)
            {
                return EU_ERROR_BAD_PRIVATE_KEY;
            }

            lock (Sync)
            {
                _privateKey = key.Key;
                _keyCertificate = key.Certificate;
                Store(key.Certificate);
            }

            ownerInfo = new EU_CERT_OWNER_INFO { filled = true, issuer = key.Certificate.IssuerDN.ToString(), serial = Serial(key.Certificate) };
            return EU_ERROR_NONE;
        }

        /// <summary>
        /// The crypto module stand-in: the password is "##login##password".
        /// </summary>
        public static int ReadPrivateKey(EU_KEY_MEDIA keyMedia, out EU_CERT_OWNER_INFO ownerInfo)
        {
            ownerInfo = default;
            if (keyMedia.typeIndex != CryptoModuleTypeIndex || keyMedia.devIndex != 0)
                return EU_ERROR_KEY_MEDIA_NOT_FOUND;

            string[] parts = (keyMedia.password ?? "").Split(new[] { "##" }, StringSplitOptions.None);
            if (parts.Length != 3 || parts[0].Length != 0 || parts[1].Length == 0)
                return EU_ERROR_BAD_PARAMETER;

            string keyFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Gryada-301", parts[1] + ".pfx");
            return ReadPrivateKeyFile(keyFile, parts[2], out ownerInfo);
        }

        public static bool IsPrivateKeyReaded()
        {
            return _privateKey != null;
        }

        public static void ResetPrivateKey()
        {
            lock (Sync)
            {
                _privateKey = null;
                _keyCertificate = null;
            }
        }

        #endregion

        #region Certificates

        public static int GetCertificateInfoEx(string issuer, string serial, out EU_CERT_INFO_EX info)
        {
            lock (Sync)
            {
                info = Certificates.TryGetValue(issuer + "|" + serial, out X509Certificate certificate) ? CertificateInfo(certificate) : default;
            }

            return info.filled ? EU_ERROR_NONE : EU_ERROR_CERT_NOT_FOUND;
        }

        public static int GetCertificateFromSignedData(int signIndex, byte[] signedData, out EU_CERT_INFO_EX info, out byte[] certificate)
        {
            EU_CERT_INFO_EX certificateInfo = default;
            byte[] encoded = null;
            int result = Run(() =>
            {
                X509Certificate signer = StandInCrypto.GetSigner(new CmsSignedData(signedData), signIndex);
                if (signer == null)
                    return EU_ERROR_CERT_NOT_FOUND;

                certificateInfo = CertificateInfo(signer);
                encoded = signer.GetEncoded();
                return EU_ERROR_NONE;
            }, EU_ERROR_BAD_DATA);

            info = certificateInfo;
            certificate = encoded;
            return result;
        }

        private static EU_CERT_INFO_EX CertificateInfo(X509Certificate certificate)
        {
            DateTime endTime = certificate.NotAfter.ToLocalTime();
            return new EU_CERT_INFO_EX
            {
                filled = true,
                issuer = certificate.IssuerDN.ToString(),
                serial = Serial(certificate),
                subject = certificate.SubjectDN.ToString(),
                subjCN = NamePart(certificate, X509Name.CN),
                subjTitle = NamePart(certificate, X509Name.T),
                subjOrgUnit = NamePart(certificate, X509Name.OU),
                subjOrg = NamePart(certificate, X509Name.O),
                certEndTime = new SYSTEMTIME { wYear = (ushort)endTime.Year, wMonth = (ushort)endTime.Month, wDay = (ushort)endTime.Day },
                OCSPAccessInfo = AccessLocation(certificate, X509Extensions.AuthorityInfoAccess, X509ObjectIdentifiers.OcspAccessMethod),
                TSPAccessInfo = AccessLocation(certificate, X509Extensions.SubjectInfoAccess, new DerObjectIdentifier("1.3.6.1.5.5.7.48.3")),
            };
        }

        private static string NamePart(X509Certificate certificate, DerObjectIdentifier part)
        {
            return certificate.SubjectDN.GetValueList(part).FirstOrDefault() ?? "";
        }

        private static string AccessLocation(X509Certificate certificate, DerObjectIdentifier extension, DerObjectIdentifier method)
        {
            Asn1OctetString value = certificate.GetExtensionValue(extension);
            if (value == null)
                return "";

            return AuthorityInformationAccess.GetInstance(Asn1Object.FromByteArray(value.GetOctets()))
                .GetAccessDescriptions()
                .Where(description => description.AccessMethod.Equals(method))
                .Select(description => description.AccessLocation.Name.ToString())
                .FirstOrDefault() ?? "";
        }

        private static string Serial(X509Certificate certificate)
        {
            return certificate.SerialNumber.ToString(16).ToUpperInvariant();
        }

        private static void Store(X509Certificate certificate)
        {
            lock (Sync)
            {
                Certificates[certificate.IssuerDN + "|" + Serial(certificate)] = certificate;
            }
        }

        #endregion

        #region Signing and hashing

        /// <summary>
        /// A detached signature of the data with the read key.
        /// </summary>
        public static int SignData(byte[] data, out byte[] sign)
        {
            return SignWithKey(data, false, true, out sign);
        }

        /// <summary>
        /// A signature with the data inside; isAttachedSAN puts the signer's certificate in.
        /// </summary>
        public static int SignDataInternal(bool isAttachedSAN, byte[] data, out byte[] signedData)
        {
            return SignWithKey(data, true, isAttachedSAN, out signedData);
        }

        private static int SignWithKey(byte[] data, bool attached, bool includeCertificate, out byte[] signature)
        {
            byte[] result = null;
            int error = Run(() =>
            {
                lock (Sync)
                {
                    if (_privateKey == null)
                        return EU_ERROR_NO_PRIVATE_KEY;

                    result = StandInCrypto.Sign(StandInCrypto.Hash(data), attached ? data : null, _privateKey, _keyCertificate, includeCertificate);
                    return EU_ERROR_NONE;
                }
            }, EU_ERROR_BAD_PARAMETER);

            signature = result;
            return error;
        }

        /// <summary>
        /// Verifies a signature with the data inside and returns the data.
        /// </summary>
        public static int VerifyDataInternal(byte[] signedData, out byte[] data, out EU_SIGN_INFO signInfo)
        {
            byte[] content = null;
            int result = Run(() =>
            {
                content = StandInCrypto.Verify(signedData);
                return EU_ERROR_NONE;
            }, EU_ERROR_BAD_SIGNATURE);

            data = content;
            signInfo = default;
            return result;
        }

        /// <summary>
        /// Puts the data into a detached signature made over its hash; fails unless it verifies.
        /// </summary>
        public static int CreateSignedData(byte[] data, byte[] sign, out byte[] signedData)
        {
            byte[] result = null;
            int error = Run(() =>
            {
                result = StandInCrypto.Attach(sign, data);
                return EU_ERROR_NONE;
            }, EU_ERROR_BAD_SIGNATURE);

            signedData = result;
            return error;
        }

        public static int HashData(byte[] data, out byte[] hash)
        {
            hash = _initialized && data != null ? StandInCrypto.Hash(data) : null;
            return hash == null ? (_initialized ? EU_ERROR_BAD_PARAMETER : EU_ERROR_NOT_INITIALIZED) : EU_ERROR_NONE;
        }

        public static int BASE64Decode(string data, out byte[] decoded)
        {
            try
            {
                decoded = Convert.FromBase64String(data);
                return EU_ERROR_NONE;
            }
            catch (Exception)
            {
                decoded = null;
                return EU_ERROR_BAD_DATA;
            }
        }

        #endregion

        #region Session

        /// <summary>
        /// A session with a server: its client data is a random key sealed to the server
        /// certificate's public key; requests and answers are encrypted with that key.
        /// </summary>
        public static int ClientDynamicKeySessionCreate(int expireTime, byte[] serverCertificate, out IntPtr session, out byte[] clientData)
        {
            IntPtr handle = IntPtr.Zero;
            byte[] data = null;
            int result = Run(() =>
            {
                byte[] key = StandInCrypto.NewKey();
                data = StandInCrypto.Seal(new X509CertificateParser().ReadCertificate(serverCertificate), key);
                lock (Sync)
                {
                    handle = new IntPtr(++_lastSession);
                    Sessions[handle] = (key, DateTime.UtcNow.AddSeconds(expireTime));
                }

                return EU_ERROR_NONE;
            }, EU_ERROR_BAD_DATA);

            session = handle;
            clientData = data;
            return result;
        }

        public static bool SessionIsInitialized(IntPtr session)
        {
            lock (Sync)
            {
                return Sessions.TryGetValue(session, out var value) && value.ExpiresUtc > DateTime.UtcNow;
            }
        }

        public static void SessionDestroy(IntPtr session)
        {
            lock (Sync)
            {
                Sessions.Remove(session);
            }
        }

        public static int SessionEncrypt(IntPtr session, byte[] data, out byte[] encryptedData)
        {
            return SessionCrypt(session, data, StandInCrypto.Encrypt, out encryptedData);
        }

        public static int SessionDecrypt(IntPtr session, byte[] encryptedData, out byte[] data)
        {
            return SessionCrypt(session, encryptedData, StandInCrypto.Decrypt, out data);
        }

        private static int SessionCrypt(IntPtr session, byte[] input, Func<byte[], byte[], byte[]> crypt, out byte[] output)
        {
            output = null;
            byte[] key;
            lock (Sync)
            {
                if (!SessionIsInitialized(session))
                    return EU_ERROR_SESSION;
                key = Sessions[session].Key;
            }

            byte[] result = null;
            int error = Run(() =>
            {
                result = crypt(key, input);
                return EU_ERROR_NONE;
            }, EU_ERROR_BAD_DATA);

            output = result;
            return error;
        }

        #endregion

        private static int Checked()
        {
            return _initialized ? EU_ERROR_NONE : EU_ERROR_NOT_INITIALIZED;
        }

        private static int Run(Func<int> action, int errorOnException)
        {
            if (!_initialized)
                return EU_ERROR_NOT_INITIALIZED;

            try
            {
                return action();
            }
            catch (Exception)
            {
                return errorOnException;
            }
        }
    }
}
