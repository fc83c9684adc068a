namespace FenreNia.Sign.CloudSign.DepositSign.Data.OperationStatus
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
    /// Идентификатор операции, полученный в ходе выполнения acquire - operation - id.
    /// </summary>
    class DepositSignOperationStatusRequest
    {
        /// <summary>
        /// These match the values used for acquire and sign. The same id is polled every second
        /// until done, cancelled or timed out.
        /// </summary>
        public string clientId { get; set; }
        public string operationId { get; set; }
    }
}
