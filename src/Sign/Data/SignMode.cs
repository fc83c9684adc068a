/*
 * Two signing modes, Full and SignOnly, numbered zero and one.
 */
namespace FenreNia.Sign.Data
{
    public enum SignMode
    {
        Full = 0,
        SignOnly = 1
    }
}
