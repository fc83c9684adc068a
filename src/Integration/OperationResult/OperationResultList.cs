/*
 * A result that carries a list of TDto values, with a success factory and error factories that
 * forward to the base helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenreNia.Integration.OperationResult
{
    public class OperationResultList<TDto> : OperationResultBase
    {
        public List<TDto> Value { get; set; }

        public static OperationResultList<TDto> CreateSuccessful(IEnumerable<TDto> value)
        {
            // A List argument is stored as the same instance, any other sequence is copied with
            // ToList, and null becomes an empty list. So a successful result never has a null
            // Value.
            var list = value as List<TDto> ?? value?.ToList() ?? new List<TDto>();
            return new OperationResultList<TDto>() { Status = OperationStatus.Success, Value = list };
        }

        public static OperationResultList<TDto> CreateError(string message, List<string> details = null)
        {
            return CreateError<OperationResultList<TDto>>(message, details);
        }

        public static OperationResultList<TDto> CreateError<T>(T result)
            where T : OperationResultBase
        {
            // On every error path Value is left null, because only the status, message and details
            // are set.
            return CreateError<OperationResultList<TDto>, T>(result);
        }

        public static OperationResultList<TDto> CreateError(Exception e, string additionalMessage = null)
        {
            return CreateError<OperationResultList<TDto>>(e, additionalMessage);
        }
    }
}
