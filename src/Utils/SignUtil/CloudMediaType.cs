/*
 * Cloud signing media types, with negative values starting at -100.
 */
namespace FenreNia.Utils.SignUtil
{
    public enum CloudMediaType
    {
        VchasnoCap = -100,
        DepositSign_KeyToken = -99,
        DepositSign_SignServer = -98
    }
}
