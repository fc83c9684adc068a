namespace FenreNia.Integration.OperationResult
{
    /// <summary>
    /// Перечисление со статусами выполнения операции (результат запроса к API).
    /// </summary>
    public enum OperationStatus
    {
        /// <summary>
        /// Zero is the default, so an unset status reads as Success.
        /// </summary>
        Success = 0,
        Error = 1
    }
}
