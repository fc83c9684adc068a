// Part of the IEUSignCP stand-in (see IEUSignCP.cs): the BouncyCastle work behind it, also used by
// the cloud stand-in server of stubs/CloudSign to sign and to open sessions.
using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using CmsAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using CmsContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;

namespace EUSignCP
{
    public static class StandInCrypto
    {
        private static readonly SecureRandom Random = new SecureRandom();
        private static readonly AlgorithmIdentifier Sha256 = new AlgorithmIdentifier(NistObjectIdentifiers.IdSha256, DerNull.Instance);

        /// <summary>
        /// The first key entry of a PKCS#12 file; a wrong password throws IOException.
        /// </summary>
        public static (AsymmetricKeyParameter Key, X509Certificate Certificate) ReadPkcs12(byte[] pfx, string password)
        {
            var store = new Pkcs12StoreBuilder().Build();
            store.Load(new MemoryStream(pfx), (password ?? "").ToCharArray());
            string alias = store.Aliases.First(store.IsKeyEntry);
            return (store.GetKey(alias).Key, store.GetCertificate(alias).Certificate);
        }

        public static byte[] Hash(byte[] data)
        {
            return DigestUtilities.CalculateDigest("SHA-256", data);
        }

        /// <summary>
        /// A CMS signature over the given SHA-256 digest: detached when content is null, else with
        /// the content inside.
        /// </summary>
        public static byte[] Sign(byte[] digest, byte[] content, AsymmetricKeyParameter key, X509Certificate certificate, bool includeCertificate = true)
        {
            var signedAttributes = new DerSet(
                new CmsAttribute(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data)),
                new CmsAttribute(CmsAttributes.SigningTime, new DerSet(new Org.BouncyCastle.Asn1.Cms.Time(DateTime.UtcNow))),
                new CmsAttribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(digest))));

            bool isEc = key is ECPrivateKeyParameters;
            ISigner signer = SignerUtilities.GetSigner(isEc ? "SHA-256withECDSA" : "SHA-256withRSA");
            signer.Init(true, key);
            byte[] encodedAttributes = signedAttributes.GetEncoded(Asn1Encodable.Der);
            signer.BlockUpdate(encodedAttributes, 0, encodedAttributes.Length);

            var signerInfo = new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(certificate.IssuerDN, certificate.SerialNumber)),
                Sha256,
                signedAttributes,
                isEc ? new AlgorithmIdentifier(X9ObjectIdentifiers.ECDsaWithSha256) : new AlgorithmIdentifier(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                new DerOctetString(signer.GenerateSignature()),
                null);

            return Encode(new SignedData(
                new DerSet(Sha256),
                new CmsContentInfo(CmsObjectIdentifiers.Data, content == null ? null : new DerOctetString(content)),
                includeCertificate ? new DerSet(certificate.CertificateStructure) : null,
                null,
                new DerSet(signerInfo)));
        }

        /// <summary>
        /// Puts the content into a detached signature; throws unless the result verifies.
        /// </summary>
        public static byte[] Attach(byte[] signature, byte[] content)
        {
            var signedData = SignedData.GetInstance(CmsContentInfo.GetInstance(Asn1Object.FromByteArray(signature)).Content);
            byte[] attached = Encode(new SignedData(
                signedData.DigestAlgorithms,
                new CmsContentInfo(CmsObjectIdentifiers.Data, new DerOctetString(content)),
                signedData.Certificates,
                signedData.CRLs,
                signedData.SignerInfos));
            Verify(attached);
            return attached;
        }

        /// <summary>
        /// Checks an attached signature against the signer certificate it carries and returns its
        /// content; throws when it does not verify.
        /// </summary>
        public static byte[] Verify(byte[] signedData)
        {
            var cms = new CmsSignedData(signedData);
            byte[] content = Asn1OctetString.GetInstance(SignedData.GetInstance(cms.ContentInfo.Content).EncapContentInfo.Content)?.GetOctets() ?? throw new CmsException("no content");
            X509Certificate signer = GetSigner(cms, 0);
            if (signer == null || !cms.GetSignerInfos().GetSigners().First().Verify(signer))
            {
                throw new CmsException("signature does not verify");
            }

            return content;
        }

        public static X509Certificate GetSigner(CmsSignedData cms, int index)
        {
            SignerInformation signerInformation = cms.GetSignerInfos().GetSigners().ElementAt(index);
            return cms.GetCertificates().EnumerateMatches(signerInformation.SignerID).FirstOrDefault();
        }

        /// <summary>
        /// Seals data to an RSA certificate's public key (OAEP).
        /// </summary>
        public static byte[] Seal(X509Certificate certificate, byte[] data)
        {
            var engine = new OaepEncoding(new RsaEngine());
            engine.Init(true, new ParametersWithRandom(certificate.GetPublicKey(), Random));
            return engine.ProcessBlock(data, 0, data.Length);
        }

        public static byte[] Open(AsymmetricKeyParameter privateKey, byte[] sealedData)
        {
            var engine = new OaepEncoding(new RsaEngine());
            engine.Init(false, privateKey);
            return engine.ProcessBlock(sealedData, 0, sealedData.Length);
        }

        public static byte[] NewKey()
        {
            return SecureRandom.GetNextBytes(Random, 32);
        }

        /// <summary>
        /// AES-256-CBC with a random IV written before the ciphertext.
        /// </summary>
        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            byte[] iv = SecureRandom.GetNextBytes(Random, 16);
            IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CBC/PKCS7Padding");
            cipher.Init(true, new ParametersWithIV(new KeyParameter(key), iv));
            return iv.Concat(cipher.DoFinal(data)).ToArray();
        }

        public static byte[] Decrypt(byte[] key, byte[] data)
        {
            IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CBC/PKCS7Padding");
            cipher.Init(false, new ParametersWithIV(new KeyParameter(key), data, 0, 16));
            return cipher.DoFinal(data, 16, data.Length - 16);
        }

        private static byte[] Encode(SignedData signedData)
        {
            return new CmsContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetEncoded(Asn1Encodable.Der);
        }
    }
}
