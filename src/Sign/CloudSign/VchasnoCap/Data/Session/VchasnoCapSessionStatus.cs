/*
 * States that a VchasnoCap signing session can be in.
 */
namespace FenreNia.Sign.CloudSign.VchasnoCap.Data.Session
{
    internal enum VchasnoCapSessionStatus
    {
        init,
        ready,
        failed,
        provided,
        canceled,
        expired
    }
}
