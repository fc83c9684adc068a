/*
 * Holds the signed data string returned by a sign-by-token call.
 */
namespace FenreNia.Sign.CloudSign.DepositSign.Data
{
    public class DepositSingSignByTokenResponse
    {
        public string SignedData { get; set; } // PKCS#7/CMS
    }
}
