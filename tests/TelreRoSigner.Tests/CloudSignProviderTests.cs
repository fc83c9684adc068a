using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FenreNia.Properties;
using FenreNia.Sign.CloudSign;
using FenreNia.Sign.Data;
using FenreNia.Utils.SignUtil;
using Org.BouncyCastle.Cms;
using Xunit;

namespace TelreRoSigner.Tests
{
    /// <summary>
    /// CloudSignProvider as the main window creates it, against the cloud stand-in server.
    /// </summary>
    public class CloudSignProviderTests : IClassFixture<CloudServerFixture>
    {
        private const string KeyToken = "tok-0000-1111-2222";
        private const string PhoneNumber = "+380501234567";
        private const string VchasnoKeyId = "vchasno-key-0001";

        private static async Task<CloudSignProvider> AuthorizeAsync(MediaTypeInfo media, string clientId, string password, CancellationToken token = default)
        {
            var provider = new CloudSignProvider();
            await provider.AuthorizeAsync(new SignProviderAuthData { MediaTypeInfo = media, ClientId = clientId, Password = password }, token);
            return provider;
        }

        private static SignContentRequest Request(string content, SignMode mode = SignMode.Full)
        {
            return new SignContentRequest { ContentToSign = Encoding.UTF8.GetBytes(content), Mode = mode, Description = content };
        }

        /// <summary>
        /// Signs "перший" attached and "другий" detached in one batch, and checks both in order.
        /// </summary>
        private static async Task AssertSignsBatchInOrder(CloudSignProvider provider, string signerCN)
        {
            SignedContentResponse[] results = await provider.SignAsync(new[] { Request("перший"), Request("другий", SignMode.SignOnly) });

            Assert.Equal(2, results.Length);
            Assert.True(results[0].IsSuccess, results[0].StatusMessage);
            Assert.Equal(("перший", signerCN), TestKeys.ReadSignature(results[0].SignedData));
            Assert.True(results[1].IsSuccess, results[1].StatusMessage);
            Assert.Equal(signerCN, TestKeys.ReadSignature(results[1].SignedData, Encoding.UTF8.GetBytes("другий")).SignerCN);
            Assert.Null(new CmsSignedData(results[1].SignedData).SignedContent);
        }

        [Fact]
        public async Task KeyTokenAuthorizesAndSignsBatchInOrder()
        {
            CloudSignProvider provider = await AuthorizeAsync(MediaTypeHelper.DepositSign_KeyToken, KeyToken, "пароль");

            Assert.True(provider.IsAuthorized, provider.AuthorizationStatus);
            Assert.Equal("Петренко Петро Петрович", provider.CertificateInfo.SubjectCN);
            await AssertSignsBatchInOrder(provider, "Петренко Петро Петрович");
        }

        [Fact]
        public async Task KeyTokenUnknownOrCancelledFailsWithItsMessage()
        {
            CloudSignProvider unknown = await AuthorizeAsync(MediaTypeHelper.DepositSign_KeyToken, "tok-unknown-000000", "пароль");
            Assert.False(unknown.IsAuthorized);
            Assert.Equal("Токен ключа не знайдено", unknown.AuthorizationStatus);

            CloudSignProvider provider = await AuthorizeAsync(MediaTypeHelper.DepositSign_KeyToken, KeyToken, "пароль");
            SignedContentResponse[] cancelled = await provider.SignAsync(new[] { Request("а"), Request("б") }, new CancellationToken(true));
            Assert.All(cancelled, result => Assert.Equal(Resources.ErrorMessage_OperationCancelledByUser, result.StatusMessage));
        }

        [Fact]
        public async Task SignServerSignsAfterAppApproval()
        {
            CloudSignProvider provider = await AuthorizeAsync(MediaTypeHelper.DepositSign_SignServer, PhoneNumber, null);
            Assert.True(provider.IsAuthorized, provider.AuthorizationStatus);
            Assert.Equal("Коваленко Олена Іванівна", provider.CertificateInfo.SubjectCN);

            SignedContentResponse[] results = await provider.SignAsync(new[] { Request("однаковий"), Request("інший"), Request("однаковий") });
            Assert.Equal(("однаковий", "Коваленко Олена Іванівна"), TestKeys.ReadSignature(results[0].SignedData));
            Assert.Equal("інший", TestKeys.ReadSignature(results[1].SignedData).Content);
            Assert.Same(results[0], results[2]);
            await AssertSignsBatchInOrder(provider, "Коваленко Олена Іванівна");

            SignedContentResponse detached = await provider.SignAsync(Request("окремо", SignMode.SignOnly));
            Assert.True(detached.IsSuccess, detached.StatusMessage);
            Assert.Equal("Коваленко Олена Іванівна", TestKeys.ReadSignature(detached.SignedData, Encoding.UTF8.GetBytes("окремо")).SignerCN);
        }

        [Fact]
        public async Task SignServerUnknownNumberFailsWithAuthenticationText()
        {
            CloudSignProvider provider = await AuthorizeAsync(MediaTypeHelper.DepositSign_SignServer, "+380000000000", null);

            Assert.False(provider.IsAuthorized);
            Assert.Equal("DepositSign: authentication", provider.AuthorizationStatus);
        }

        [Fact]
        public async Task VchasnoWithPinSignsThroughItsSession()
        {
            CloudSignProvider provider = await AuthorizeAsync(MediaTypeHelper.VchasnoCap, VchasnoKeyId, "1234");

            Assert.True(provider.IsAuthorized, provider.AuthorizationStatus);
            Assert.Equal("Шевченко Андрій Миколайович", provider.CertificateInfo.SubjectCN);
            await AssertSignsBatchInOrder(provider, "Шевченко Андрій Миколайович");
        }

        [Fact]
        public async Task VchasnoWithoutPinWaitsForTheApp()
        {
            CloudSignProvider provider = await AuthorizeAsync(MediaTypeHelper.VchasnoCap, VchasnoKeyId, "");

            Assert.True(provider.IsAuthorized, provider.AuthorizationStatus);
            Assert.Equal("Шевченко Андрій Миколайович", provider.CertificateInfo.SubjectCN);
            await AssertSignsBatchInOrder(provider, "Шевченко Андрій Миколайович");
        }

        [Fact]
        public async Task VchasnoWrongPinOrCancelledWaitFails()
        {
            CloudSignProvider wrongPin = await AuthorizeAsync(MediaTypeHelper.VchasnoCap, VchasnoKeyId, "0000");
            Assert.False(wrongPin.IsAuthorized);
            Assert.Equal("Вчасно: Невірний ПІН код ключа", wrongPin.AuthorizationStatus);

            using (var cancellation = new CancellationTokenSource(300))
            {
                CloudSignProvider cancelled = await AuthorizeAsync(MediaTypeHelper.VchasnoCap, VchasnoKeyId, "", cancellation.Token);
                Assert.False(cancelled.IsAuthorized);
                Assert.Equal(Resources.ErrorMessage_OperationCancelledByUser, cancelled.AuthorizationStatus);
            }
        }
    }
}
