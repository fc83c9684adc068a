using FenreNia.Sign.CloudSign.DepositSign.Data.Common;

namespace FenreNia.Sign.CloudSign.DepositSign.Data.Sign
{
    /// <summary>
    /// The hash is echoed back so that batch results can be matched to requests by hash, not by
    /// order.
    /// </summary>
    class DepositSignSignResult : DepositSignResponseBase
    {
        // hash
        // String
        // Хэш сообщения для создания электронной подписи, base64-encoded.
        public string hash { get; set; }

        // signature
        // String
        // Полученная подпись.
        public string signature { get; set; }
    }
}
