namespace FenreNia.Sign.CloudSign.DepositSign.Data.Sign
{
    /// <summary>
    /// Параметры запроса:
    /// 
    /// clientId
    /// String
    /// Номер телефона пользователя DepositSign в международном формате(например: +38 (0XX) XXX-XX-XX).
    /// 
    /// operationId
    /// String
    /// Идентификатор операции, полученный в ходе выполнения acquire-operation-id.
    /// 
    /// signatureAlgorithmName
    /// String
    /// Запрашиваемый алгоритм подписи, опциональный. В настоящее время единственно возможный и используемый: "DSTU4145".
    /// 
    /// signatureFormat
    /// String
    /// Требуемый формат подписи, опциональный. В настоящее время единственно возможный и используемый: "PKCS7".
    /// 
    /// time
    /// String
    /// Текущее время в международном ISO 8601 формате(пример: 2021 - 05 - 10 14:12:24).
    /// 
    /// originatorDescription
    /// String
    /// Описание отправителя операции, например: "Exampledoc/DocumentSigningService". Это поле опционально, однако возможно определить, с какого сервиса была сделана
    /// операция и связаться со службой поддержки в случае сбоев при подписании, поэтому рекомендуется его использовать
    /// </summary>
    abstract class DepositSignSignRequestBase
    {
        public string clientId { get; set; }
        /// <summary>
        /// CreateBaseRequest leaves this empty; it is set only after acquire-operation-id succeeds.
        /// </summary>
        public string operationId { get; set; }
        /// <summary>
        /// The server expects text in "yyyy-MM-dd HH:mm:ss" form, filled from local time, not a
        /// DateTime value.
        /// </summary>
        public string time { get; set; }
        public string originatorDescription { get; set; }
        /// <summary>
        /// The algorithm and format default to the only values the server accepts, so callers never
        /// set them.
        /// </summary>
        public string signatureAlgorithmName { get; set; } = "DSTU4145";
        public string signatureFormat { get; set; } = "PKCS7";
    }
}
