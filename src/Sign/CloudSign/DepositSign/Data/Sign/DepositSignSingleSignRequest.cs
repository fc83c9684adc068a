namespace FenreNia.Sign.CloudSign.DepositSign.Data.Sign
{
    /// <summary>
    /// operationDescription
    /// String
    /// Описание операции на естественном языке для отображения пользователю при подписи сообщения(например: "Payment by card number xxxx xxxx xxxx 9999").
    /// 
    /// hash
    /// String
    /// Хэш сообщения для создания электронной подписи. Хэш генерируется на клиентском устройстве на основании открытых данных через функцию через функцию EU_IFACE_PTR.HashData. Хэш используется в операции sign для создания электронной подписи. Хэш действителен ограниченное время, однако рекомендуется использовать его немедленно после создания.
    /// </summary>
    class DepositSignSingleSignRequest : DepositSignSignRequestBase
    {
        /// <summary>
        /// This is never null when sent, because a fixed text replaces a missing description.
        /// </summary>
        public string operationDescription { get; set; }

        /// <summary>
        /// Base64 hash from GetDataHashBase64String. If hashing fails, the single-sign path returns
        /// before this request is built.
        /// </summary>
        public string hash { get; set; }
    }
}
