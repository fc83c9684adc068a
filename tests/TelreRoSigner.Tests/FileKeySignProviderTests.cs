using System;
using System.IO;
using System.Text;
using FenreNia.Sign;
using FenreNia.Sign.Data;
using FenreNia.Sign.FileKeySign;
using FenreNia.Utils.SignUtil;
using Xunit;

namespace TelreRoSigner.Tests
{
    public class FileKeySignProviderTests : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "keys-" + Guid.NewGuid().ToString("N"));
        private readonly FileKeySignProvider _provider = new FileKeySignProvider();
        private readonly string _keyFile;

        public FileKeySignProviderTests()
        {
            IEUSignCP.Initialize();
            _keyFile = TestKeys.MakeKeyFile(Path.Combine(_directory, "key.pfx"), "Іваненко Іван", "пароль-1");
        }

        public void Dispose()
        {
            _provider.Reset();
            Directory.Delete(_directory, true);
        }

        private void AuthorizeWithFile(string password)
        {
            _provider.AuthorizeAsync(new SignProviderAuthData { MediaTypeInfo = MediaTypeHelper.FileMedia, KeyFilePath = _keyFile, Password = password }).Wait();
        }

        private SignedContentResponse Sign(byte[] content, SignMode mode)
        {
            return _provider.SignAsync(new[] { new SignContentRequest { ContentToSign = content, Mode = mode } }).Result[0];
        }

        [Fact]
        public void AuthorizeThenSignAttachedAndDetached()
        {
            AuthorizeWithFile("пароль-1");

            Assert.True(_provider.IsAuthorized);
            Assert.Equal("Іваненко Іван", _provider.CertificateInfo.SubjectCN);
            Assert.Equal("Директор", _provider.CertificateInfo.SubjectTitle);
            Assert.Equal("Відділ", _provider.CertificateInfo.SubjectOrgUnit);
            Assert.Equal("ТОВ «Тест»", _provider.CertificateInfo.SubjectOrg);
            Assert.Equal(TimeSpan.Zero, _provider.CertificateInfo.ValidUntil.Value.TimeOfDay);
            Assert.Equal(DateTime.Now.AddYears(1).Date, _provider.CertificateInfo.ValidUntil.Value.Date, TimeSpan.FromDays(1));
            Assert.Equal("Іваненко Іван\r\nДиректор\r\nВідділ\r\nТОВ «Тест»".Replace("\r\n", Environment.NewLine), _provider.CertificateInfo.ToText());

            byte[] content = Encoding.UTF8.GetBytes("документ");
            SignedContentResponse attached = Sign(content, SignMode.Full);
            Assert.True(attached.IsSuccess, attached.StatusMessage);
            Assert.Equal(("документ", "Іваненко Іван"), TestKeys.ReadSignature(attached.SignedData));

            SignedContentResponse detached = Sign(content, SignMode.SignOnly);
            Assert.True(detached.IsSuccess, detached.StatusMessage);
            Assert.Equal("Іваненко Іван", TestKeys.ReadSignature(detached.SignedData, content).SignerCN);
            Assert.Throws<Org.BouncyCastle.Cms.CmsException>(() => TestKeys.ReadSignature(detached.SignedData, Encoding.UTF8.GetBytes("інший")));
        }

        [Fact]
        public void CryptoModuleReadsTheKeyOfTheLogin()
        {
            string login = "test-" + Guid.NewGuid().ToString("N");
            string moduleKey = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Gryada-301", login + ".pfx");
            TestKeys.MakeKeyFile(moduleKey, "Модуль Тест", "пін-2");
            try
            {
                var media = MediaTypeHelper.SupportedEUSignMediaTypes[0];
                _provider.AuthorizeAsync(new SignProviderAuthData { MediaTypeInfo = media, Login = login, Password = "пін-2" }).Wait();

                Assert.True(_provider.IsAuthorized, _provider.AuthorizationStatus);
                Assert.Equal("Модуль Тест", _provider.CertificateInfo.SubjectCN);
            }
            finally
            {
                File.Delete(moduleKey);
            }
        }

        [Fact]
        public void WrongPasswordLeavesItUnauthorizedWithLibraryMessage()
        {
            AuthorizeWithFile("не той");

            Assert.False(_provider.IsAuthorized);
            Assert.Equal(IEUSignCP.GetErrorDesc(IEUSignCP.EU_ERROR_BAD_PRIVATE_KEY), _provider.AuthorizationStatus);
            Assert.Null(_provider.CertificateInfo);
        }

        [Fact]
        public void SigningBeforeAuthorizingOrAfterResetFails()
        {
            SignedContentResponse before = Sign(new byte[] { 1 }, SignMode.Full);
            Assert.False(before.IsSuccess);
            Assert.Equal("---", before.StatusMessage);

            AuthorizeWithFile("пароль-1");
            _provider.Reset();

            Assert.False(_provider.IsAuthorized);
            Assert.False(Sign(new byte[] { 1 }, SignMode.Full).IsSuccess);
            Assert.False(IEUSignCP.IsPrivateKeyReaded());
        }

        [Fact]
        public void ConfigureCaTakesCertificateTspAndKeepsOcspOff()
        {
            var ca = new CaInfo
            {
                IssuerCNs = new[] { "Тестовий ЦЗО" },
                TspAddress = "http://ca/tsp/",
                TspAddressPort = "80",
                OcspAccessPointAddress = "http://ca/ocsp/",
                OcspAccessPointPort = "81",
                CmpAddress = "http://ca/cmp/"
            };
            var certificate = new CertificateInfo { TSPAccessInfo = "http://cert/tsp/", OCSPAccessInfo = "http://cert/ocsp/" };

            SettingsHelper.ConfigureCaFromCertificate(ca, certificate);
            IEUSignCP.GetOCSPSettings(out bool useOcsp, out _, out string ocspAddress, out string ocspPort);
            Assert.True(useOcsp);
            Assert.Equal(("http://cert/ocsp/", "81"), (ocspAddress, ocspPort));

            SettingsHelper.ConfigureCaFromCertificate(ca, certificate, disableUsingOcspServer: true);
            IEUSignCP.GetOCSPSettings(out useOcsp, out _, out _, out _);
            IEUSignCP.GetTSPSettings(out _, out string tspAddress, out string tspPort);
            Assert.False(useOcsp);
            Assert.Equal(("http://cert/tsp/", "80"), (tspAddress, tspPort));

            Assert.Throws<InvalidOperationException>(() => SettingsHelper.ConfigureCa(new CaInfo { IssuerCNs = new string[0] }));
        }
    }
}
