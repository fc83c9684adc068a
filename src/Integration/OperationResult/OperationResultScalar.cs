/*
 * A result that carries one TDto value next to the status. Its factories forward to the base
 * helpers with this type as the one to build.
 */
using FenreNia.Sign;
using System;
using System.Collections.Generic;

namespace FenreNia.Integration.OperationResult
{
    public class OperationResultScalar<TDto> : OperationResultBase
    {
        public TDto Value { get; set; }


        public static OperationResultScalar<TDto> CreateSuccessful(TDto value)
        {
            // The value is stored as given, so a success may still hold null or default(TDto).
            return new OperationResultScalar<TDto>() { Status = OperationStatus.Success, Value = value };
        }

        public static OperationResultScalar<TDto> CreateError(string message, List<string> details = null)
        {
            return CreateError<OperationResultScalar<TDto>>(message, details);
        }

        public static OperationResultScalar<TDto> CreateError<T>(T result)
            where T : OperationResultBase
        {
            // Error instances leave Value at default(TDto). Only the status, message and details
            // come from the source result.
            return CreateError<OperationResultScalar<TDto>, T>(result);
        }

        public static OperationResultScalar<TDto> CreateError(Exception e, string additionalMessage = null)
        {
            return CreateError<OperationResultScalar<TDto>>(e, additionalMessage);
        }

        public static OperationResultScalar<TDto> CreateEUSignError(int e, List<string> details = null)
        {
            // Builds an error whose message is the description IEUSignCP.GetErrorDesc gives for
            // code e, with the optional details attached.
            return CreateError<OperationResultScalar<TDto>>(IEUSignCP.GetErrorDesc(e), details);
        }
    }
}
