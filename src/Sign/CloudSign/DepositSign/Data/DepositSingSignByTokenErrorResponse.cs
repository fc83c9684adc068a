/*
 * Carries the detail code and message of a failed sign-by-token call.
 */
namespace FenreNia.Sign.CloudSign.DepositSign.Data
{
    public class DepositSingSignByTokenErrorResponse
    {
        public string DetailCode { get; set; } 

        public string Message { get; set; }
    }
}
