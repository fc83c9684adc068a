using System;
using System.Collections.Generic;
using System.Linq;
using FenreNia.Integration.OperationResult;
using FenreNia.Sign;
using FenreNia.Sign.CloudSign.DepositSign.Data.Sign;
using FenreNia.Sign.CloudSign.DepositSign.Util;
using FenreNia.Sign.Data;
using FenreNia.Utils.SignUtil;
using Xunit;

namespace TelreRoSigner.Tests
{
    public class RulesTests
    {
        [Fact]
        public void CaListFallsBackToEmbeddedFileAndEndsWithTestCa()
        {
            List<CaInfo> caInfos = CaInfoProvider.GetCaInfosAsync().Result;

            Assert.True(caInfos.Count > 1);
            Assert.Contains(caInfos, ca => ca.CodeEDRPOU == CaInfoProvider.GetEDRPOUFromCode("Diia"));
            Assert.Equal("Тестовий ЦЗО", caInfos.Last().DisplayName);
            Assert.Null(CaInfoProvider.GetEDRPOUFromCode("diia"));
        }

        [Fact]
        public void ErrorHelpersCopyMessageAndDetails()
        {
            var source = OperationResultScalar<int>.CreateError("Відмова", new List<string> { "деталь" });

            OperationResultInfo copied = OperationResultInfo.CreateError(source);
            Assert.Equal(OperationStatus.Error, copied.Status);
            Assert.Equal("Відмова", copied.StatusMessage);
            Assert.Equal(new[] { "деталь" }, copied.StatusDetails);
            Assert.Null(OperationResultInfo.CreateError<OperationResultInfo>(null));

            Assert.False(OperationResultScalar<string>.CreateError(OperationResultInfo.CreateSuccessful()).IsSuccessful);
            Assert.True(OperationResultInfo.From(OperationResultScalar<int>.CreateSuccessful(5)).IsSuccessful);
            Assert.Equal("Відмова", OperationResultInfo.From(source).StatusMessage);

            var fromException = OperationResultInfo.CreateError(new InvalidOperationException("Denied"), "Load failed");
            Assert.Equal("Load failed\r\nDenied", fromException.StatusMessage);
            Assert.Equal("OperationResultInfo, Status = Error, StatusMessage = 'Load failed\r\nDenied'", fromException.ToString());
        }

        [Fact]
        public void SignedContentResponseFromErrorRejectsSuccess()
        {
            Assert.Throws<InvalidOperationException>(() => SignedContentResponse.FromError(OperationResultInfo.CreateSuccessful()));
            Assert.Throws<ArgumentNullException>(() => SignedContentResponse.FromError(null));

            SignedContentResponse failed = SignedContentResponse.FromError(OperationResultInfo.CreateError("Помилка"));
            Assert.False(failed.IsSuccess);
            Assert.Equal("Помилка", failed.StatusMessage);

            SignedContentResponse signed = SignedContentResponse.From(OperationResultScalar<byte[]>.CreateSuccessful(new byte[] { 1, 2 }));
            Assert.True(signed.IsSuccess);
            Assert.Equal(new byte[] { 1, 2 }, signed.SignedData);
        }

        [Fact]
        public void AuthDataLogNeverShowsPassword()
        {
            var authData = new SignProviderAuthData
            {
                MediaTypeInfo = MediaTypeHelper.FileMedia,
                KeyFilePath = "/keys/key.pfx",
                Login = " ",
                Password = "секрет123"
            };

            Assert.Equal("MediaType: Файл; KeyFilePath: /keys/key.pfx; Password: +", authData.ToString());
            Assert.Equal("MediaType: [null]", new SignProviderAuthData().ToString());
        }

        [Fact]
        public void DepositSignErrorMessagePrefersServiceTextThenCode()
        {
            Assert.Equal("", new DepositSignSignResponse { errorCode = 0, errorMessage = "ignored" }.GetErrorMessage());
            Assert.Equal("Ошибка в структуре", new DepositSignSignResponse { errorCode = 4, errorMessage = "Ошибка в структуре" }.GetErrorMessage());
            Assert.Equal("authentication", new DepositSignSignResponse { errorCode = 3 }.GetErrorMessage());
            Assert.Throws<ArgumentNullException>(() => DepositSignResponseUtil.GetErrorMessage(null));
        }
    }
}
