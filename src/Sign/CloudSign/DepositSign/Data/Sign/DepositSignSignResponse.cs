using FenreNia.Sign.CloudSign.DepositSign.Data.Common;

namespace FenreNia.Sign.CloudSign.DepositSign.Data.Sign
{
    /// <summary>
    /// errorCode
    /// Integer
    /// Код ошибки. По умолчанию 0. Типы ошибок:
    /// 1 - bad request;
    /// 2 - message not found;
    /// 3 - authentication;
    /// 4 - internal service error;
    /// 5 - decrypt/encrypt;
    /// 6 - authorization;
    /// 7 - bad certificate.
    ///
    /// errorMessage
    /// String
    /// Текстовое пояснения кода ошибки.
    ///
    /// status
    /// Integer
    /// Статус операции. 
    /// 1 - обработка операции в ЦКП «Трастверс»;
    /// 2 - операция успешна;
    /// 3 - операция отклонена;
    /// 4 - ошибка сервера.
    /// </summary>
    class DepositSignSignResponse : DepositSignResponseBase
    {
    }
}
