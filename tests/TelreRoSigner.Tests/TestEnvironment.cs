using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CloudSign;
using FenreNia.Sign;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Xunit;

// The signing library holds one key for the whole process, as the real one does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelreRoSigner.Tests
{
    /// <summary>
    /// Starts the cloud stand-in server on a free loopback port and points the clients at it.
    /// </summary>
    public sealed class CloudServerFixture : IDisposable
    {
        private readonly CloudSignServer _server;

        public CloudServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string directory = AppDomain.CurrentDomain.BaseDirectory;
            _server = new CloudSignServer(port, Path.Combine(directory, "accounts.json"), Path.Combine(directory, "update"));
            Environment.SetEnvironmentVariable("FENRENIA_DEPOSITSIGN_URL", $"http://127.0.0.1:{port}/depositsign/");
            Environment.SetEnvironmentVariable("FENRENIA_DEPOSITSIGN_SIGN_SERVER_URL", $"http://127.0.0.1:{port}/depositsign/sign-server/");
            Environment.SetEnvironmentVariable("FENRENIA_VCHASNO_URL", $"http://127.0.0.1:{port}/vchasno/");
            IEUSignCP.Initialize();
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }

    internal static class TestKeys
    {
        /// <summary>
        /// Writes a PKCS#12 key file whose certificate names the given person.
        /// </summary>
        public static string MakeKeyFile(string path, string commonName, string password)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, CloudSignServer.ToPkcs12(CloudSignServer.MakeKey(commonName, "Директор", "Відділ", "ТОВ «Тест»"), password));
            return path;
        }

        /// <summary>
        /// Verifies a CMS signature (against detachedContent when it carries none) and returns
        /// its content (as UTF-8 text) and the signer's common name.
        /// </summary>
        public static (string Content, string SignerCN) ReadSignature(byte[] signature, byte[] detachedContent = null)
        {
            var cms = detachedContent == null ? new CmsSignedData(signature) : new CmsSignedData(new CmsProcessableByteArray(detachedContent), signature);
            SignerInformation signer = cms.GetSignerInfos().GetSigners().Single();
            X509Certificate certificate = cms.GetCertificates().EnumerateMatches(signer.SignerID).Single();
            Assert.True(signer.Verify(certificate));

            var content = new MemoryStream();
            cms.SignedContent.Write(content);
            return (Encoding.UTF8.GetString(content.ToArray()), certificate.SubjectDN.GetValueList(X509Name.CN).Single());
        }
    }
}
